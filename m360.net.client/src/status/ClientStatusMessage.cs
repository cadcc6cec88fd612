/*
 * Describes a move between two client statuses as a compact log string. ToString compares the two
 * field by field and lists only the fields that changed, in a fixed order. Each entry gives the
 * new value, except streaming, which shows both the old and the new value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using m360.net.ipc.status;

namespace m360.net.client.status
{
    internal class ClientStatusMessage
    {
        public ClientStatusMessage(ClientStatus from, ClientStatus to)
        {
            From = from;
            To = to;
        }

        public ClientStatus From { get; }
        public ClientStatus To { get; }

        public override string ToString()
        {
            var changes = new List<string>();
            if (From.IsLoaded != To.IsLoaded)
            {
                changes.Add($"IsLoaded={To.IsLoaded}");
            }
            if (From.IsInitialized != To.IsInitialized)
            {
                changes.Add($"IsInitialized={To.IsInitialized}");
            }
            if (From.IsConnected != To.IsConnected)
            {
                changes.Add($"IsConnected={To.IsConnected}");
            }
            if (From.IsLoggedIn != To.IsLoggedIn)
            {
                changes.Add($"IsLoggedIn={To.IsLoggedIn}");
            }
            // Example: going from Playing to Stopped while the connection drops gives
            // Status.Message(IsConnected=False,Streaming=Playing=>Stopped).
            if (From.Streaming != To.Streaming)
            {
                changes.Add($"Streaming={From.Streaming}=>{To.Streaming}");
            }

            var builder = new StringBuilder();
            builder
                .Append("Status.Message(")
                .Append(string.Join(",", changes))
                .Append(")");

            return builder.ToString();
        }

        /// <summary>
        /// Both sides are the initial status, so this renders as Status.Message() with nothing
        /// listed.
        /// </summary>
        public static readonly ClientStatusMessage Default = new ClientStatusMessage(ClientStatus.Initial, ClientStatus.Initial);
    }
}
