/*
 * A canvas message that swaps presentations; it adds no fields and logs the base identifiers after
 * its type name.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class SwapPresentation : CanvasMessage
    {
        #region Public Methods

        public override string ToString()
        {
            return "SwapPresentation" + CanvasMessage.ToPropertiesString(this);
        }
        #endregion Public Methods
    }
}
