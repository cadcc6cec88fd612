/*
 * A canvas message asking the receiver to turn full-screen presentation on or off; it adds the
 * setFullScreen flag to the inherited identifiers.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasSetFullScreenPresentation : CanvasMessage
    {
        #region Public Properties

        [JsonProperty("setFullScreen")]
        public bool SetFullScreen { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            // Overload resolution picks this class's own ToPropertiesString rather than the
            // generic base one, so the text lists receiverStateId, sessionId and setFullScreen but
            // no transactionId.
            return "CanvasSetFullScreenPresentation" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(CanvasSetFullScreenPresentation self)
        {
            if (self == null)
            {
                return "[ null ]";
            }

            return $"[ receiverStateId= {self.ReceiverStateId} · sessionId= {self.SourceSessionId} · setFullScreen= {self.SetFullScreen}]";
        }
        #endregion Public Methods
    }
}
