/*
 * A canvas message that answers a canvas request with a RequestStatus and the canvas user's
 * session id. Its ToString nests the base identifier text inside its own brackets.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;
using System;

namespace zalbera.services.canvas.messaging.data
{
    public class RespondToCanvasRequest : CanvasMessage
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets RequestStatus
        /// </summary>
        [JsonProperty("requestStatus")]
        public RequestStatus RequestStatus { get; set; }
        
        /// <summary>
        /// Gets or sets CanvasUserSessionId
        /// </summary>
        [JsonProperty("canvasUserSessionId")]
        public string CanvasUserSessionId { get; set; }
        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            return "RespondToCanvasRequest" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(RespondToCanvasRequest self)
        {
            if (self == null) return "[ null ]";

            const string properties = "[{0}· " +
                                        "requestStatus= {1} · " +
                                        "canvasUserSessionId= {2}]";

            // Trimming '[' and ']' unwraps the base text. For example, ids r, t and s with status
            // X and session u give "[ receiverStateId= r · transactionId= t · sessionId= s·
            // requestStatus= X · canvasUserSessionId= u]".
            return string.Format(properties, CanvasMessage.ToPropertiesString(self).Trim(new []{'[', ']'}), 
                                             self.RequestStatus, 
                                             self.CanvasUserSessionId);
        }
        #endregion Public Methods
    }
}
