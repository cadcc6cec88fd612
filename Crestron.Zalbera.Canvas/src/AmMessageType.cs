/*
 * Codes for message families, held as 16-bit unsigned numbers; Reserved is zero.
 */
namespace Crestron.Zalbera.Canvas
{
    public enum AmMessageType : ushort
    {
        Reserved = 0,
        CanvasAPI = 1,
        PeripheralAPI = 2,
        HIDStreamAPI = 3,
        CalenderAPI = 4
    }
}
