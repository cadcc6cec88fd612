/*
 * Identifies one canvas user by UUID, with a display name that Required.Default leaves optional in
 * JSON.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class User
    {
        #region Public Properties

        [JsonProperty("UUID")]
        public string Uuid { get; set; }

        [JsonProperty("CanvasUserName", Required = Required.Default)]
        public string CanvasUserName { get; set; }

        #endregion Public Properties
    }
}
