/*
 * Describes one session as read from JSON: type strings, a user label, size, mute state, text
 * timestamps, a window position held as text and a SessionWindow with the window's geometry. Width
 * and Height are 64-bit and stay zero when their keys are absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class Session
    {
        [JsonProperty("Type")]
        public String Type { get; set; }

        [JsonProperty("ZalbeRaType")]
        public String ZalbeRaType { get; set; }

        [JsonProperty("UserLabel")]
        public String UserLabel { get; set; }

        [JsonProperty("Width")]
        public Int64 Width { get; set; }

        [JsonProperty("Height")]
        public Int64 Height { get; set; }

        [JsonProperty("Muted")]
        public Boolean Muted { get; set; }

        [JsonProperty("Timestamps")]
        public Timestamps Timestamps { get; set; }

        [JsonProperty("WindowPosition")]
        public String WindowPosition { get; set; }

        [JsonProperty("SessionWindow")]
        public SessionWindow SessionWindow { get; set; }
    }
}
