/*
 * JSON pair holding the receiver's maximum size and current screen size. Each Size prints as WxH,
 * and a null Size prints as nothing inside the interpolated string.
 */
using m360.net.messaging.data;
using Newtonsoft.Json;

namespace m360.net.messaging.receiver
{
    public class ReceiverResolution
    {
        public override string ToString() { return $"ReceiverResolution{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverResolution self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ max= {self.Max} · screen= {self.Screen} ]";
        }

        [JsonProperty("max")] public Size Max { get; set; }
        [JsonProperty("screen")] public Size Screen { get; set; }
    }
}
