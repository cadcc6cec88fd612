/*
 * Feature entry with a 64-bit API version and its type as free text rather than FeatureType.
 */
using System;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SupportedFeature
    {
        [Newtonsoft.Json.JsonProperty("ApiVersion")]
        public Int64 ApiVersion { get; set; }

        [Newtonsoft.Json.JsonProperty("Type")]
        public String Type { get; set; }
    }
}
