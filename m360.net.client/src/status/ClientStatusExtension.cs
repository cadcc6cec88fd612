/*
 * Folds one client event into a client status and returns a new status built from the old fields,
 * with only the event's field changed. Connection and playback are gated on initialization. A
 * status reports connected only while it is also initialized, and it streams only while connected.
 */
using m360.net.ipc.status;

namespace m360.net.client.status
{
    static class ClientStatusExtension
    {
        public static ClientStatus Update(this ClientStatus status, ClientEvent @event)
        {
            // The IsConnected value read here was already masked by the previous update. So after
            // Closed and then Initialized, it stays false until a new Connected event arrives.
            var isLoaded = status.IsLoaded;
            var isInitialized = status.IsInitialized;
            var isConnected = status.IsConnected;
            var streaming = status.Streaming;
            var isLoggedIn = status.IsLoggedIn;

            // No case here clears isLoaded or isLoggedIn, so once set they stay true in every
            // later status.
            switch (@event)
            {
                case ClientEvent.Loaded:
                    isLoaded = true;
                    break;
                case ClientEvent.Initialized:
                    isInitialized = true;
                    break;
                case ClientEvent.Closed:
                    isInitialized = false;
                    break;
                case ClientEvent.Connected:
                    isConnected = true;
                    break;
                case ClientEvent.Disconnected:
                    isConnected = false;
                    break;
                case ClientEvent.Playing:
                    streaming = StreamingStatus.Playing;
                    break;
                case ClientEvent.Paused:
                    streaming = StreamingStatus.Paused;
                    break;
                case ClientEvent.Stopped:
                    streaming = StreamingStatus.Stopped;
                    break;
                case ClientEvent.LoggedIn:
                    isLoggedIn = true;
                    break;
            }
            // Example: a status that is connected, initialized and Playing receives Closed.
            // IsConnected becomes false and Streaming is forced to Stopped.
            return new ClientStatus(isLoaded, isInitialized, isConnected && isInitialized,
                isConnected && isInitialized ? streaming : StreamingStatus.Stopped, isLoggedIn);
        }
    }
}
