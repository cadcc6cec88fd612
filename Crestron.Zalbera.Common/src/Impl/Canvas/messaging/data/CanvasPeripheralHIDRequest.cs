/*
 * Carries only the inherited transaction id; it adds no members.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	public class CanvasPeripheralHIDRequest : CanvasPeripheralTransactionRequest
	{
	}
}
