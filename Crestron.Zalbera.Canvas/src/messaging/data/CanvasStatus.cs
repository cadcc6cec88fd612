/*
 * One status entry read from PascalCase keys: who asked, for whom, the transaction id, a
 * StatusCode string that may be absent, and a ZalbeRaCanvasStatusCode value.
 */
using Newtonsoft.Json;
using Crestron.Zalbera.Common.Interfaces.Canvas;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasStatus
    {
        [JsonProperty("RequestByUuid")]
        public string RequestByUuid { get; set; }

        [JsonProperty("RequestForUuid")]
        public string RequestForUuid { get; set; }

        [JsonProperty("TransactionID")]
        public string TransactionId { get; set; }

        [JsonProperty("StatusCode", Required = Required.Default)]
        public string StatusCode { get; set; }

        [JsonProperty("Status")]
        public ZalbeRaCanvasStatusCode Status { get; set; }
    }
}
