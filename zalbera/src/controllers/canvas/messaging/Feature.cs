/*
 * Pairs a feature type, read from the JSON key Type, with an integer API version, and formats both
 * as one line.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class Feature
    {
        [JsonProperty("Type")]
        public FeatureType FeatureType { get; set; }

        [JsonProperty("ApiVersion")]
        public int ApiVersion { get; set; }

        public override string ToString()
        {
            return string.Format("FeatureType: {0}; ApiVersion: {1}",
                FeatureType, ApiVersion);
        }
    }
}
