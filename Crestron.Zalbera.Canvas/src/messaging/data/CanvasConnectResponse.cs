/*
 * Reply to a connect request, serialized under the lowercase keys channelId, connected and reason.
 * Example: channelId "a", connected true and reason null print as CanvasConnectResponse[
 * channelId= a · connected= True · reason= ].
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasConnectResponse
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("connected")]
        public bool Connected { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        public override string ToString()
        {
            return $"CanvasConnectResponse{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasConnectResponse self)
        {
            return self == null
                    ? "[ null ]"
                    : $"[ channelId= {self.ChannelId} · connected= {self.Connected} · reason= {self.Reason}]";
        }
    }
}
