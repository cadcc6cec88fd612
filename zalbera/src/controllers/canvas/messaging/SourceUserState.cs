/*
 * Reports one source user's state: canvas user name, session ID, canvas position, UUID,
 * per-feature states, capabilities and request statuses, each read from a JSON key. ToString gives
 * a one-line summary of the identifiers and feature states. FeatureState pairs a Feature with a
 * key and an optional parameter.
 */
using System.Text;
using zalbera.services.canvas.messaging.data;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class SourceUserState
    {
        [JsonProperty("CanvasUserName")]
        public string CanvasUserName { get; set; }

        [JsonProperty("SourceUserSessionID")]
        public string SourceUserSessionId { get; set; }

        [JsonProperty("SourceUserCanvasPosition")]
        public SourceUserCanvasPosition SourceUserCanvasPosition { get; set; }

        [JsonProperty("UUID")]
        public string UUID { get; set; }

        [JsonProperty("FeatureStates")]
        public FeatureState[] FeatureStates { get; set; }

        [JsonProperty("SourceCapabilities")]
        public SourceCapability[] SourceCapabilities { get; set; }

        [JsonProperty("SourceRequestStatus")]
        public SourceRequestStatus[] SourceRequestStatus { get; set; }

        /// <summary>
        /// Omits the canvas position, capabilities and request statuses from the summary.
        /// </summary>
        public override string ToString()
        {
            var features = new StringBuilder();

            // A null or empty array gives "FeatureStates= [None]". Otherwise each state is
            // followed by ", ", so two states a and b give "[a, b, ]".
            if (this.FeatureStates != null && this.FeatureStates.Length > 0)
            {
                foreach (var featureState in this.FeatureStates)
                {
                    features.AppendFormat("{0}, ", featureState.ToString());
                }
            }
            else
            {
                features.Append("None");
            }
            return string.Format(
                "CanvasUserName= {0}; SourceUserSessionId= {1}; UUID= {2}; FeatureStates= [{3}]",
                CanvasUserName, SourceUserSessionId, UUID, features);
        }
    }

    /// <summary>
    /// The FeatureType property holds a whole Feature object, so its text shows the feature's own
    /// type and API version.
    /// </summary>
    public class FeatureState
    {
        [JsonProperty("FeatureType")]
        public Feature FeatureType { get; set; }

        [JsonProperty("FeatureKey")]
        public string FeatureKey { get; set; }

        /// <summary>
        /// May be absent or null. A null parameter formats as empty text after "FeatureParam= ".
        /// </summary>
        [JsonProperty("FeatureParam", Required = Required.Default)]
        public string FeatureParam { get; set; }
        
        public override string ToString()
        {
            return string.Format("FeatureType= {0}; FeatureKey= {1}; FeatureParam= {2}",
                FeatureType, FeatureKey, FeatureParam);
        }
    }
}
