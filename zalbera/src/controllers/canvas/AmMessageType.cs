/*
 * Payload kinds for canvas messages, stored as 16-bit values 0, 1 and 2.
 */
using Newtonsoft.Json.Linq;

namespace zalbera.controllers.canvas
{
    public enum AmMessageType: ushort
    {
        Reserved,
        JsonRpc,
        Image
    }
}
