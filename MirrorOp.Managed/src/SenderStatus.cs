/*
 * Sender status codes: Stopped is 0 and Playing is 1, and Disconnected jumps to 200.
 */
namespace MirrorOp.Managed
{
	public enum SenderStatus
	{
		Stopped,
		Playing = 1,
		Disconnected = 200
	}
}
