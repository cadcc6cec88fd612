/*
 * JSON pairing of a screen position layout with a positions value, both types from M360Tx, printed
 * through a null-safe log string.
 */
using static m360.net.M360Tx;
using Newtonsoft.Json;

namespace m360.net.messaging.receiver
{
    public class ReceiverScreenPosition
    {
        public override string ToString() { return $"ReceiverScreenPosition{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverScreenPosition self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ layout= {self.Layout} · positions= {self.Positions} ]";
        }

        [JsonProperty("layout")] public ScreenPositionLayout Layout { get; set; }
        [JsonProperty("positions")] public ScreenPosition Positions { get; set; }
    }
}
