/*
 * Base type for canvas messages, carrying the receiver state, transaction and source session
 * identifiers under Newtonsoft key names. Derived message types reuse its static formatter for
 * their ToString output.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public abstract class CanvasMessage
    {
        #region Public Properties

        [JsonProperty("receiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        /// <summary>
        /// The explicit Required.Default keeps this key optional and nullable, even where a
        /// contract resolver makes properties required by default.
        /// </summary>
        [JsonProperty("sourceSessionId", Required = Required.Default)]
        public string SourceSessionId { get; set; }

        #endregion Public Properties

        #region Public Methods

        public static string ToPropertiesString<T>(T self) where T : CanvasMessage
        {
            if (self == null) return "[ null ]";
            return "[ receiverStateId= " + self.ReceiverStateId +
                                   " · transactionId= " + self.TransactionId +
                                   " · sessionId= " + self.SourceSessionId + "]";
        }
        #endregion Public Methods
    }
}
