/*
 * Unmute-presentation command carrying only the inherited ids, which ToString prints.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUnMutePresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasUnMutePresentation{ToPropertiesString(this)}";
        }
    }
}
