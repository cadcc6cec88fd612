/*
 * Disconnect request holding only a channel id under channelId; the static formatter returns "[
 * null ]" for a null argument instead of throwing.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasDisconnectReq
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        public override string ToString()
        {
            return $"CanvasDisconnectReq{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasDisconnectReq self)
        {
            return self == null
                    ? "[ null ]"
                    : $"[ channelId= {self.ChannelId}]";
        }
    }
}
