/*
 * Ties one session position to a layout sequence number and the display width and height it was
 * laid out against.
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class SourceUserCanvasPosition
    {
        [JsonProperty("LayoutSequenceNumber")]
        public long LayoutSequenceNumber { get; set; }

        [JsonProperty("DisplayWidth")]
        public long DisplayWidth { get; set; }

        [JsonProperty("DisplayHeight")]
        public long DisplayHeight { get; set; }

        [JsonProperty("SessionPosition")]
        public SessionPosition SessionPosition { get; set; }
    }
}
