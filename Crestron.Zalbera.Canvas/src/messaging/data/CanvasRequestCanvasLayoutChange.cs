/*
 * Layout-change request that wraps a CanvasUserLayoutChange under the key canvasLayoutRequest,
 * with a receiver-state id at both levels. The inner object carries a layout sequence number and
 * an array of session positions. JSON keys are fixed by the attributes, so renaming a property
 * such as layoutSequenceNmber leaves the wire format unchanged. ToString prints only the outer
 * receiver-state id.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
   
    public class CanvasRequestCanvasLayoutChange
    {
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        [JsonProperty("canvasLayoutRequest")]
        public CanvasUserLayoutChange canvasUserLayoutChange { get; set; }

        public override string ToString()
        {
            return $"CanvasRequestCanvasLayoutChange{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasRequestCanvasLayoutChange self)
        {
            return self == null
                    ? "[ null ]"
                    : $"[ receiverStateId= {self.receiverStateId}]";
        }

    }


    public class CanvasUserLayoutChange
    {
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        [JsonProperty("layoutSequenceNmber")]
        public int layoutSequenceNmber { get; set; }


        [JsonProperty("sessionPosition")]
        public SessionPosition[] sessionPosition { get; set; }
    }

}
