/*
 * Width and height pair for JSON, printed as WxH, for example 1920x1080.
 */
using Newtonsoft.Json;

namespace m360.net.messaging.data
{
    public class Size
    {
        [JsonProperty("width")] public int Width { get; set; }
        [JsonProperty("height")] public int Height { get; set; }

        public override string ToString() { return $"{Width}x{Height}"; }
    }
}
