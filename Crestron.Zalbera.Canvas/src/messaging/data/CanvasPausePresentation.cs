/*
 * Pause-presentation command carrying only the inherited ids, which ToString prints.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasPausePresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasPausePresentation{ToPropertiesString(this)}";
        }
    }
}
