/*
 * Capabilities written to JSON by name; PresentationControl shares SessionControlAllowed's value,
 * and Swap, being zero, is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CanvasCapabilityType
    {
        Swap = 0,
        MuteAll,
        DockAll,
        SessionControlAllowed,
        DisconnectAll,

        PresentationControl = SessionControlAllowed
    };
}
