/*
 * Adds no fields to CanvasMessage; ToString puts the type name before the properties text from
 * ToPropertiesString.
 */
using zalbera.services.canvas.messaging.data;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUnMutePresentation : CanvasMessage
    {
        #region Methods

        public override string ToString()
        {
            return "CanvasUnMutePresentation" + ToPropertiesString(this);
        }

        
        #endregion
    }
}
