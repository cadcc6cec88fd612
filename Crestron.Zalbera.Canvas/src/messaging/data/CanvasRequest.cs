/*
 * Request record read from PascalCase keys: the target uuid, the requester, a transaction id and a
 * request type. Param may be missing from the JSON.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasRequest
    {
        [JsonProperty("RequestForUuid")]
        public string RequestForUuid { get; set; }

        [JsonProperty("RequestBy")]
        public string RequestBy { get; set; }

        [JsonProperty("TransactionID")]
        public string TransactionId { get; set; }

        [JsonProperty("Type")]
        public RequestType RequestType { get; set; }

        [JsonProperty("Param", Required = Required.Default)]
        public string Param { get; set; }
    }
}
