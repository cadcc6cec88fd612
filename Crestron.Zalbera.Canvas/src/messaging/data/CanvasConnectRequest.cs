/*
 * Request body carrying only a channel id. ToString renders it as CanvasConnectRequest followed by
 * the bracketed id; the static formatter returns "[ null ]" for null.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasConnectRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        public override string ToString()
        {
            return $"CanvasConnectRequest{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasConnectRequest self)
        {
            return self == null
                ? "[ null ]"
                : $"[ channelId= {self.ChannelId}]";
        }
    }
}
