/*
 * Start-presentation command carrying only the inherited ids, which ToString prints.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasStartPresentation : CanvasMessage
    {
        public override string ToString()
        {
            return $"CanvasStartPresentation{ToPropertiesString(this)}";
        }
        
    }
}
