using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    /// <summary>
    /// Written by name. The status code in each comment equals the member's ordinal, and
    /// Uninitialized is 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ZalbeRaCanvasStatusCode
    {
        Uninitialized,
        Success,            // Status Code 1
        UnexpectedError,    // Status Code 2
        InternalError,      // Status Code 3
        NotImplemented,     // Status Code 4
        AuthenticationFailed,   // Status Code 5
        TimeOut,            // Status Code 6
    }
}
