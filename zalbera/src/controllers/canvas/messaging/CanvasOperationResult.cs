/*
 * Deserialization target for an operation result with PascalCase keys, pairing a receiver state id
 * and a canvas user session id with a status code and a typed response code.
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasOperationResult
    {
        #region Properties

        [JsonProperty("ReceiverStateID")]
        public string ReceiverStateId { get; set; }

        /// <summary>
        /// The wire key CanvasUserSessionID fills SessionId, so searching the JSON for SessionId
        /// finds nothing.
        /// </summary>
        [JsonProperty("CanvasUserSessionID")]
        public string SessionId { get; set; }

        /// <summary>
        /// Required.Default lets the StatusCode key be missing or null without failing
        /// deserialization.
        /// </summary>
        [JsonProperty("StatusCode", Required = Required.Default)]
        public string StatusCode { get; set; }

        [JsonProperty("ResponseType")]
        public CanvasOperationResultCode ResponseType { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return "CanvasOperationResult" + CanvasOperationResult.ToPropertiesString(this);
        }

        public static string ToPropertiesString(CanvasOperationResult self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // The log text includes the ids and the response type but leaves out StatusCode.
            return string.Format("[ receiverStateId= {0} · sessionId= {1} · responseType= {2}]", self.ReceiverStateId, self.SessionId, self.ResponseType);
        }

        #endregion
    }
}
