/*
 * A message type with no fields beyond the inherited canvas identifiers.
 */
namespace zalbera.services.canvas.messaging.data
{
    public class DeRegisterCanvasUser : CanvasMessage
    {
    }
}
