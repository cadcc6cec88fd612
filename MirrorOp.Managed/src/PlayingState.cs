/*
 * Three playback states numbered 0 to 2; the uppercase members are aliases that share those same
 * values.
 */
namespace MirrorOp.Managed
{
	public enum PlayingState
	{
		Stopped,
		Playing,
		Paused,
		STOPPED = Stopped,
		RUNNING = Playing,
		PAUSED = Paused
	}
}
