/*
 * Approve or Reject answer, serialized as a name string; Approve is zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestStatus
    {
        Approve,
        Reject,
    }
}
