/*
 * A CanvasMessage that carries a new user name and the session id of the canvas user it applies
 * to.
 */
using Newtonsoft.Json;
using zalbera.services.canvas.messaging.data;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasRenameCanvasUser : CanvasMessage
    {
        #region Properties

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("canvasUserSessionId")]
        public string CanvasUserSessionId { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return "CanvasRenameCanvasUser" + ToPropertiesString(this);
        }

        /// <summary>
        /// ToString passes this instance here, so its log text includes the user name and the
        /// session id next to the inherited ReceiverStateId.
        /// </summary>
        public static string ToPropertiesString(CanvasRenameCanvasUser self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // String concatenation prints null fields as empty text: a null UserName yields
            // "userName= ".
            return "[ receiverStateId= " + self.ReceiverStateId + "· userName= " + self.UserName + " · sessionId= " + self.CanvasUserSessionId + "]";
        }

        #endregion
    }
}
