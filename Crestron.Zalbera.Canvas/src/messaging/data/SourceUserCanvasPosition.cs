/*
 * Places a source user's session on the canvas: a layout sequence number, the display's width and
 * height, and the SessionPosition, all read from JSON by the keys shown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    
    public class SourceUserCanvasPosition
    {
        [JsonProperty("LayoutSequenceNumber")]
        public Int64 LayoutSequenceNumber { get; set; }

        [JsonProperty("DisplayWidth")]
        public Int64 DisplayWidth { get; set; }

        [JsonProperty("DisplayHeight")]
        public Int64 DisplayHeight { get; set; }

        [JsonProperty("SessionPosition")]
        public SessionPosition SessionPosition { get; set; }
    }
}
