/*
 * Describes where one session sits on a canvas. SessionPosition links a Session to the ID of the
 * session it came from. Session carries labels, size, mute state, timestamps and a window position
 * string. It also holds a SessionWindow with placement numbers.
 */
using zalbera.services.canvas.messaging.data;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class SessionPosition
    {
        [JsonProperty("Session")]
        public Session Session { get; set; }

        [JsonProperty("SourceSessionID")]
        public string SourceSessionId { get; set; }
    }

    public class Session
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("ZalbeRaType")]
        public string ZalbeRaType { get; set; }

        [JsonProperty("UserLabel")]
        public string UserLabel { get; set; }

        /// <summary>
        /// Width and Height are longs, so values past the int range still deserialize.
        /// </summary>
        [JsonProperty("Width")]
        public long Width { get; set; }

        [JsonProperty("Height")]
        public long Height { get; set; }

        [JsonProperty("Muted")]
        public bool Muted { get; set; }

        /// <summary>
        /// Its structure is defined by the Timestamps type in the data namespace.
        /// </summary>
        [JsonProperty("Timestamps")]
        public Timestamps Timestamps { get; set; }

        [JsonProperty("WindowPosition")]
        public string WindowPosition { get; set; }

        [JsonProperty("SessionWindow")]
        public SessionWindow SessionWindow { get; set; }
    }

    /// <summary>
    /// Placement of the session window as longs: left and top offsets, size, stacking order, radius
    /// and angle.
    /// </summary>
    public class SessionWindow
    {
        [JsonProperty("Left")]
        public long Left { get; set; }

        [JsonProperty("Top")]
        public long Top { get; set; }

        [JsonProperty("Width")]
        public long Width { get; set; }

        [JsonProperty("Height")]
        public long Height { get; set; }

        [JsonProperty("Zorder")]
        public long Zorder { get; set; }

        [JsonProperty("Radius")]
        public long Radius { get; set; }

        [JsonProperty("Angle")]
        public long Angle { get; set; }
    }
}
