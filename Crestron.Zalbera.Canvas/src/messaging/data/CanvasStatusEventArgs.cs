/*
 * Event payload grouping an array of CanvasStatus entries under one receiver-state id.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasStatusEventArgs
    {
        [JsonProperty("ReceiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Status")]
        public CanvasStatus[] Status { get; set; }
    }
}
