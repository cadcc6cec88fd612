/*
 * Result of a canvas operation, read from PascalCase keys such as ReceiverStateID and
 * CanvasUserSessionID that differ from the property names. StatusCode is allowed to be absent.
 * ToString prints only the receiver-state id, the session id and the response type, leaving
 * StatusCode out.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasOperationResult
    {
        [JsonProperty("ReceiverStateID")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("CanvasUserSessionID")]
        public string SessionId { get; set; }

        [JsonProperty("StatusCode", Required = Required.Default)]
        public string StatusCode { get; set; }

        [JsonProperty("ResponseType")]
        public CanvasOperationResultCode ResponseType { get; set; }



        public override string ToString()
        {
            return $"CanvasOperationResult{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasOperationResult self)
        {
            return self == null
                ? "[ null ]"
                : $"[ receiverStateId= {self.ReceiverStateId} · sessionId= {self.SessionId} · responseType= {self.ResponseType}]";
        }
    }
}
