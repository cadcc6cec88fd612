
/*
 * Has no fields of its own; ToString puts its name before the base's generic text.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SwapPresentation : CanvasMessage
    {
        public override string ToString()
        {
            return "SwapPresentation" + ToPropertiesString<SwapPresentation>(this);
        }
    }
}
