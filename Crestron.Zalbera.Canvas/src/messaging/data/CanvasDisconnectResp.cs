/*
 * Reply to a disconnect request: the channel id, whether it closed cleanly, and a reason string.
 * ToString uses the same bracketed, dot-separated layout as the connect reply, with closedCleanly
 * printed as True or False.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasDisconnectResp
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("closedCleanly")]
        public bool ClosedCleanly { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        public override string ToString()
        {
            return $"CanvasDisconnectResp{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasDisconnectResp self)
        {
            return self == null
                    ? "[ null ]"
                    : $"[ channelId= {self.ChannelId} · closedCleanly= {self.ClosedCleanly} · reason= {self.Reason}]";
        }
    }
}
