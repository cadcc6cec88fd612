/*
 * Describes one display as JSON: its DPI as a 64-bit integer, a primary flag, and its resolution
 * as an unparsed string.
 */
using System;
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class VideoDisplay
    {
        [JsonProperty("Dpi")]
        public Int64 Dpi { get; set; }

        [JsonProperty("IsPrimary")]
        public bool IsPrimary { get; set; }

        [JsonProperty("Resolution")]
        public string Resolution { get; set; }
    }
}
