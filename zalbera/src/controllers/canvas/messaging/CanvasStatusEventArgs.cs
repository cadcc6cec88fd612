/*
 * Holds a receiver state id and an array of CanvasStatus entries bound to PascalCase JSON keys.
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasStatusEventArgs
    {
        #region Properties
        
        [JsonProperty("ReceiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Status")]
        public CanvasStatus[] Status { get; set; }

        #endregion
    }
}
