/*
 * JSON shape of one capability entry: the capability itself and the users for whom it is disabled
 * or not supported.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasCapability
    {
        [JsonProperty("Capability")]
        public CanvasCapabilityType Capability { get; set; }

        [JsonProperty("DisabledForUsers")]
        public User[] DisabledForUsers { get; set; }

        [JsonProperty("NotSupportedForUsers")]
        public User[] NotSupportedForUsers { get; set; }
    }
}
