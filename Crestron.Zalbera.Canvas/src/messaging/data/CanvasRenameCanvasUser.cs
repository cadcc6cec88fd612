/*
 * Rename command carrying a new user name and the canvas user session it targets, plus the
 * inherited CanvasMessage ids. Its own formatter prints CanvasUserSessionId under the label
 * sessionId, not SourceSessionId.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasRenameCanvasUser : CanvasMessage
    {
        [JsonProperty("userName")]
        public string UserName { get; set; }

        //CanvasUserSessionId
        [JsonProperty("canvasUserSessionId")]
        public string CanvasUserSessionId { get; set; }

        public override string ToString()
        {
            return $"CanvasRenameCanvasUser{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasRenameCanvasUser self)
        {
            return self == null
                ? "[ null ]"
                : $"[ receiverStateId= {self.ReceiverStateId}· userName= {self.UserName} · sessionId= {self.CanvasUserSessionId}]";
        }

    }
}
