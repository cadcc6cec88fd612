/*
 * Carries one video format's frame rate and size as JSON via Json.NET.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
    public class CanvaPeripheralVideoFormats

    {
        /// <summary>
        /// The JSON key is lowercase fps.
        /// </summary>
        [JsonProperty("fps")]
        public int FPS { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }
    }
}
