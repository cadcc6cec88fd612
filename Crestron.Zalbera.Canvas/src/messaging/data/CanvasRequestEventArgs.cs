/*
 * Event payload pairing a receiver-state id with the CanvasRequest it carries.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasRequestEventArgs
    {
        [JsonProperty("ReceiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Request")]
        public CanvasRequest Request { get; set; }
    }
}
