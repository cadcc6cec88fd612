/*
 * Full-screen toggle command that adds a setFullScreen flag to the inherited ids. Its formatter
 * prints the receiver-state id, the source session id and the flag, but not the transaction id.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasSetFullScreenPresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasSetFullScreenPresentation{ToPropertiesString(this)}";
        }

        [JsonProperty("setFullScreen")]
        public bool SetFullScreen { get; set; }

        public static string ToPropertiesString(CanvasSetFullScreenPresentation self)
        {
            return self == null
                ? "[ null ]"
                : $"[ receiverStateId= {self.ReceiverStateId} · sessionId= {self.SourceSessionId} · setFullScreen= {self.SetFullScreen}]";
        }
    }
}
