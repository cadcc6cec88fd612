/*
 * Disconnect message with no fields beyond the receiver-state, transaction and session ids
 * inherited from CanvasMessage.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasDisconnect : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasDisconnect{ToPropertiesString(this)}";
        }
    }
}
