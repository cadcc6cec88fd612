/*
 * Connected, docked and playing times are kept as raw JSON strings; nothing here parses them into
 * dates.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class Timestamps
    {
        [JsonProperty("Connected")]
        public string Connected { get; set; }

        [JsonProperty("Docked")]
        public string Docked { get; set; }

        [JsonProperty("Playing")]
        public string Playing { get; set; }
    }
}
