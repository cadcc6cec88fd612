/*
 * Request body with a single receiverStateId; the property keeps the lowercase spelling of its
 * JSON key. A value of r1 prints as CanvasGetZalbeRaInformation[ receiverStateId= r1].
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasGetZalbeRaInformation
    {
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        public override string ToString()
        {
            return $"CanvasGetZalbeRaInformation{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasGetZalbeRaInformation self)
        {
            return self == null
                ? "[ null ]"
                : $"[ receiverStateId= {self.receiverStateId}]";
        }
    }
}
