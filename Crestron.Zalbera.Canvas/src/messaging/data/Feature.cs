/*
 * Names feature kinds for JSON by their enum names and pairs one with an integer API version;
 * ToString gives, for example, "FeatureType: Rename; ApiVersion: 1".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FeatureType
    {
        Uninitialized = 0,

        Connection,
        Streaming,
        Rename,
        Moderation,
        Move,
        Mute,

        Supplemental,

        /// <summary>
        /// Each alias shares a value with the kind it names, so after reading the two cannot be
        /// told apart.
        /// </summary>
        Stream = Streaming,
        MuteAll = Mute,
        ClientStream = Supplemental,
        ContentSharing = Streaming
    };

    public class Feature
    {
        [JsonProperty("Type")]
        public FeatureType FeatureType { get; set; }

        [JsonProperty("ApiVersion")]
        public int ApiVersion { get; set; }

        public override string ToString()
        {
            return $"FeatureType: {this.FeatureType}; ApiVersion: {ApiVersion}";
        }
    }
}
