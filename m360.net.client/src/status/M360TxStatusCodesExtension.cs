/*
 * Translates transmitter status codes into client events so they can drive the status update.
 * CanMapToClientEvent accepts exactly the seven codes that ToClientEvent handles. Checking with it
 * first avoids the exception ToClientEvent throws for any other code. No code maps to Loaded,
 * Initialized, Closed or LoggedIn.
 */
using System;

namespace m360.net.client.status
{
    static class M360TxStatusCodesExtension
    {
        public static bool CanMapToClientEvent(this M360Tx.StatusCodes status)
        {
            switch (status)
            {
                case M360Tx.StatusCodes.AppStartedPlaying:
                case M360Tx.StatusCodes.AppStopPlaying:
                case M360Tx.StatusCodes.TxStopPlaying:
                case M360Tx.StatusCodes.TxPausedPlaying:
                case M360Tx.StatusCodes.TxDisconnected:
                case M360Tx.StatusCodes.Connected:
                case M360Tx.StatusCodes.ConnectionLost:
                    return true;
            }

            return false;
        }

        public static ClientEvent ToClientEvent(this M360Tx.StatusCodes status)
        {
            switch (status)
            {
                case M360Tx.StatusCodes.Connected:
                    return ClientEvent.Connected;
                case M360Tx.StatusCodes.AppStartedPlaying:
                    return ClientEvent.Playing;
                case M360Tx.StatusCodes.TxPausedPlaying:
                    return ClientEvent.Paused;
                case M360Tx.StatusCodes.AppStopPlaying:
                // App-side and transmitter-side stops both become Stopped, and the two disconnect
                // codes below both become Disconnected.
                case M360Tx.StatusCodes.TxStopPlaying:
                    return ClientEvent.Stopped;
                case M360Tx.StatusCodes.TxDisconnected:
                case M360Tx.StatusCodes.ConnectionLost:
                    return ClientEvent.Disconnected;
            }

            // Reached for every code outside the seven above. The message omits the code, but the
            // exception carries it as the actual value.
            throw new ArgumentOutOfRangeException(nameof(status), status, $"Status can't be mapped to a client event.");
        }
    }
}
