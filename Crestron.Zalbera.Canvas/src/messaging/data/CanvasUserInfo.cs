/*
 * Wraps one CanvasUser under the JSON key "canvasUserInfo", as in {"canvasUserInfo": {...}}.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUserInfo
    {
        [JsonProperty("canvasUserInfo")]
        public CanvasUser CanvasUser { get; set; }
    }
}
