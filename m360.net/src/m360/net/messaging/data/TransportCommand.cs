/*
 * Lists the playback transport actions that a command can request.
 */
namespace m360.net.messaging.data
{

    public enum TransportCommand
    {
        Stop,
        Play,
        Pause,
        Reverse,
        Rewind,
        FastForward,
        SkipPrevious,
        SkipNext
    }
}
