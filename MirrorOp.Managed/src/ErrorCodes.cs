/*
 * Names for native numeric result codes so callers can compare against them; every value is
 * negative.
 */
namespace MirrorOp.Managed
{
	public enum ErrorCodes
	{
		LoginRejected = -6528301,
		ServerHandshakeFailed = -6528006,
		InModeratorMode = -6528316,
		FailedToReceiveResponse = -6528101,
		IsBusy = -6527007
	}
}
