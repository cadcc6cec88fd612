/*
 * Carries one canvas request read from JSON: the UUID it concerns, who asked, its transaction, its
 * RequestType and an optional string parameter.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasRequest
    {
        #region Public Properties

        [JsonProperty("RequestForUuid")]
        public string RequestForUuid { get; set; }

        [JsonProperty("RequestBy")]
        public string RequestBy { get; set; }

        [JsonProperty("TransactionID")]
        public string TransactionId { get; set; }

        [JsonProperty("Type")]
        public RequestType RequestType { get; set; }

        /// <summary>
        /// Required.Default leaves Param optional, even under a resolver that requires properties
        /// by default.
        /// </summary>
        [JsonProperty("Param", Required = Required.Default)]
        public string Param { get; set; }

        #endregion Public Properties
    }
}
