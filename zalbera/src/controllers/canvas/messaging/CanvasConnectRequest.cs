/*
 * Carries one channel identifier under the JSON key channelId and gives a bracketed text form of
 * it.
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasConnectRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        public override string ToString() { return "CanvasConnectRequest" + ToPropertiesString(this); }
        /// <summary>
        /// Static and null-tolerant, so ToString and other callers can format a missing request as
        /// "[ null ]" without a null check.
        /// </summary>
        public static string ToPropertiesString(CanvasConnectRequest self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return "[ channelId= " + self.ChannelId + "]";
        }
    }
}
