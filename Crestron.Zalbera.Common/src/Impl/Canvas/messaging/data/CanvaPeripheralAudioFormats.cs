/*
 * Carries one audio format, mapped by Json.NET to and from camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
    public class CanvaPeripheralAudioFormats

    {
        [JsonProperty("channels")]
        public int Channels { get; set; }

        /// <summary>
        /// Free text; no allowed values are checked here.
        /// </summary>
        [JsonProperty("sampleFormat")]
        public string SampleFormat { get; set; }

        [JsonProperty("sampleRate")]
        public int SampleRate { get; set; }
    }
}
