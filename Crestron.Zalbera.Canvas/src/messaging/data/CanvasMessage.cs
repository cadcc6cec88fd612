/*
 * Abstract base for presentation-control messages, holding the receiver-state id, the transaction
 * id and the source session id. The generic formatter prints all three for any subclass, labelling
 * the source session id as sessionId.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public abstract class CanvasMessage
    {
        [JsonProperty("receiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        /// <summary>
        /// Required.Default lets this key be absent or null when the JSON is read.
        /// </summary>
        [JsonProperty("sourceSessionId", Required = Required.Default)]
        public string SourceSessionId { get; set; }

        public static string ToPropertiesString<T>(T self) where T : CanvasMessage
        {
            return self == null
                ? "[ null ]"
                : $"[ receiverStateId= {self.ReceiverStateId} · transactionId= {self.TransactionId} · sessionId= {self.SourceSessionId}]";
        }
    }
}
