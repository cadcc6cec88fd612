/*
 * Window geometry of a session: edges, size, stacking order, radius and angle, all as 64-bit
 * integers that stay zero when their JSON key is missing.
 */
using System;
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SessionWindow
    {
        [JsonProperty("Left")]
        public Int64 Left { get; set; }

        [JsonProperty("Top")]
        public Int64 Top { get; set; }

        [JsonProperty("Width")]
        public Int64 Width { get; set; }

        [JsonProperty("Height")]
        public Int64 Height { get; set; }

        [JsonProperty("Zorder")]
        public Int64 Zorder { get; set; }

        [JsonProperty("Radius")]
        public Int64 Radius { get; set; }

        [JsonProperty("Angle")]
        public Int64 Angle { get; set; }
    }
}
