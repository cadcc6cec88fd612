/*
 * Maps a status message: who asked, about whom, which transaction, an optional text code and an
 * enum status.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasStatus
    {
        [JsonProperty("RequestByUuid")]
        public string RequestByUuid { get; set; }

        [JsonProperty("RequestForUuid")]
        public string RequestForUuid { get; set; }

        /// <summary>
        /// The JSON key TransactionID differs in casing from the property name.
        /// </summary>
        [JsonProperty("TransactionID")]
        public string TransactionId { get; set; }

        /// <summary>
        /// Required.Default lets the key be absent or null without failing deserialization.
        /// </summary>
        [JsonProperty("StatusCode", Required = Required.Default)]
        public string StatusCode { get; set; }

        [JsonProperty("Status")]
        public ZalbeRaCanvasStatusCode Status { get; set;}
    }
}
