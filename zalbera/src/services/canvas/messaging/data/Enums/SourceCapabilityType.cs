/*
 * Per-source capabilities serialized by name; there is no Uninitialized member, so the zero
 * default is Disconnect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SourceCapabilityType
    {
        Disconnect,
        Dock,
        Play,
        Pause,
        Mute,
        UnMute,
        FullScreen
    }
}
