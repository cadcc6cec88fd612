/*
 * Describes one canvas capability as read from JSON: the kind of capability, plus two arrays
 * listing the users for whom it is disabled and the users for whom it is not supported.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasCapability
    {
        #region Public Properties

        [JsonProperty("Capability")]
        public CanvasCapabilityType Capability { get; set; }

        [JsonProperty("DisabledForUsers")]
        public User[] DisabledForUsers { get; set; }

        [JsonProperty("NotSupportedForUsers")]
        public User[] NotSupportedForUsers { get; set; }

        #endregion Public Properties
    }
}
