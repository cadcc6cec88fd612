/*
 * Stop-presentation command carrying only the inherited ids, which ToString prints.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasStopPresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasStopPresentation{ToPropertiesString(this)}";
        }
    }
}
