/*
 * Adds no members, so its JSON holds only what CanvasMessage declares.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class DeRegisterCanvasUser : CanvasMessage
    {

    }
}
