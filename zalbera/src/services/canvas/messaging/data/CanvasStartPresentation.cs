/*
 * A canvas message that starts a presentation; it adds no fields and logs the base identifiers
 * after its type name.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasStartPresentation : CanvasMessage
    {
        #region Public Methods

        public override string ToString()
        {
            return "CanvasStartPresentation" + CanvasMessage.ToPropertiesString(this);
        }
        #endregion Public Methods
    }
}
