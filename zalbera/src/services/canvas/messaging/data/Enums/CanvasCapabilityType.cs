/*
 * Canvas-wide capabilities, serialized by StringEnumConverter as their names, such as "MuteAll",
 * instead of numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CanvasCapabilityType
    {
        Swap,
        MuteAll,
        DockAll,
        SessionControlAllowed,
        DisconnectAll,
    }
}
