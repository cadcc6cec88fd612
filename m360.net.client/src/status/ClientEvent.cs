/*
 * Names the client lifecycle, connection and playback events that feed status updates.
 */
namespace m360.net.client.status
{
    enum ClientEvent
    {
        Loaded,
        Initialized,
        Closed,
        Connected,
        LoggedIn,
        Disconnected,
        Playing,
        Paused,
        Stopped,
    }
}
