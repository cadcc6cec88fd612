/*
 * Mute-presentation command carrying only the inherited ids, which ToString prints.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasMutePresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasMutePresentation{ToPropertiesString(this)}";
        }
    }
}
