/*
 * Holds the connected, docked and playing times as raw JSON strings; nothing here parses them into
 * date values.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class Timestamps
    {
        #region Public Properties

        [JsonProperty("Connected")]
        public string Connected { get; set; }

        [JsonProperty("Docked")]
        public string Docked { get; set; }

        [JsonProperty("Playing")]
        public string Playing { get; set; }

        #endregion Public Properties
    }
}
