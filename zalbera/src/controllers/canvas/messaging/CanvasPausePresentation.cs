/*
 * Adds no fields to CanvasMessage; ToString puts the type name before the properties text from
 * ToPropertiesString.
 */
using zalbera.services.canvas.messaging.data;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasPausePresentation : CanvasMessage
    {
        #region Methods

        public override string ToString()
        {
            return "CanvasPausePresentation" + ToPropertiesString(this);
        }
        #endregion
    }
}
