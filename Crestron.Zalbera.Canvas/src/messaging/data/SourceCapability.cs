/*
 * Describes one control a source offers as a JSON record: a capability type written by name, plus
 * separate supported and enabled flags.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SourceCapabilityType
    {
        Disconnect = 0,
        Dock,
        Play,
        Pause,
        Mute,
        UnMute,
        FullScreen,
        WCUserMute,
        MasterMute,

        /// <summary>
        /// Each alias holds the value of an earlier member, so DockPresent == Dock is true.
        /// </summary>
        DockPresent = Dock,
        DockPlay = Play,
        MinMax = FullScreen,
        AudioMute = Mute
    };

    public class SourceCapability
    {
        [JsonProperty("Capability")]
        public SourceCapabilityType Capability { get; set; }

        /// <summary>
        /// IsSupported and IsEnabled are independent flags, and both default to false when absent.
        /// </summary>
        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("IsSupported")]
        public bool IsSupported { get; set; }
    }
}
