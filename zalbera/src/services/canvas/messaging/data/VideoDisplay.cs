/*
 * Describes one video display from JSON: its DPI, whether it is the primary display, and its
 * resolution kept as an unparsed string.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class VideoDisplay
    {
        #region Public Properties

        [JsonProperty("Dpi")]
        public long Dpi { get; set; }

        [JsonProperty("IsPrimary")]
        public bool IsPrimary { get; set; }

        [JsonProperty("Resolution")]
        public string Resolution { get; set; }

        #endregion Public Properties
    }
}
