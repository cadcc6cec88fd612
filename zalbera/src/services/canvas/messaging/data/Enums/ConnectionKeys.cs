/*
 * Canvas connection states sent as name strings; Uninitialized is the zero default and Disconnect
 * comes before Disconnecting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConnectionKeys
    {
        Uninitialized,
        Connecting,
        Connected,
        Disconnect,
        Disconnecting,
        Disconnected,
        Error,
    }
}
