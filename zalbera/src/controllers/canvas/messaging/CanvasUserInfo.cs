/*
 * Wraps a single CanvasUser bound to the canvasUserInfo JSON key.
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUserInfo
    {
        #region Properties

        [JsonProperty("canvasUserInfo")]
        public CanvasUser CanvasUser { get; set; }

        #endregion
    }
}
