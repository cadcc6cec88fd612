/*
 * Names one supported feature as a free-form Type string, together with the numeric API version it
 * offers.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class SupportedFeature
    {
        #region Public Properties

        [JsonProperty("ApiVersion")]
        public long ApiVersion { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        #endregion Public Properties
    }
}
