/*
 * Holds the state of one source user as read from JSON: its name, session id, canvas position,
 * UUID, and arrays of feature states, capabilities and request statuses. ToString prints only the
 * name, session id, UUID and feature states, and leaves out the position, capabilities and request
 * statuses.
 */
using Newtonsoft.Json;
using System.Text;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SourceUserState
    {
        [JsonProperty("CanvasUserName")]
        public string CanvasUserName { get; set; }

        /// <summary>
        /// The JSON key ends in capital "ID", while the property name ends in "Id".
        /// </summary>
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

        public override string ToString()
        {
            StringBuilder features = new StringBuilder();
            // A null or empty array both print as "None".
            if (FeatureStates != null && FeatureStates.Length > 0)
            { 
                // A null element in FeatureStates throws here, because ToString is called on each
                // element.
                foreach (var feature in FeatureStates)
                {
                    // Each feature gets a trailing ", ", so the list ends with ", " before the
                    // closing bracket.
                    features.AppendFormat("{0}, ", feature.ToString());
                }
            }
            else
            {
                features.Append("None");
            }

            return $"CanvasUserName= {this.CanvasUserName}; SourceUserSessionId= {this.SourceUserSessionId}; UUID= {this.UUID}; FeatureStates= [{features}]";
        }
    }
}
