/*
 * Describes one source capability from JSON: its SourceCapabilityType, plus separate flags telling
 * whether it is enabled and whether it is supported at all.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class SourceCapability
    {
        #region Public Properties

        [JsonProperty("Capability")]
        public SourceCapabilityType Capability { get; set; }

        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("IsSupported")]
        public bool IsSupported { get; set; }

        #endregion Public Properties
    }
}
