/*
 * Pairs a received CanvasRequest with the receiver state it targets, keyed in JSON as
 * ReceiverStateId and Request.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasRequestEventArgs
    {
        #region Public Properties

        [JsonProperty("ReceiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Request")]
        public CanvasRequest Request { get; set; }

        #endregion Public Properties
    }
}
