using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    /// <summary>
    /// Serialized by name. FullScreen is 0, so an unset field reads as FullScreen.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SupplementalKeys
    {
        FullScreen,         // supplemental Key must be sent with true/false value
        NotFullScreen,      // supplemental Key must be sent with true/false value
    }
}
