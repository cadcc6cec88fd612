/*
 * Holds the client's load, initialization, connection, login and streaming state, all set once by
 * the constructor, and compares two instances by value over those five fields. Only connection,
 * login and streaming state are written to JSON. The load and initialization flags and the negated
 * helpers are ignored by the serializer.
 */
using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;

namespace m360.net.ipc.status
{
    public class ClientStatus
    {
        public ClientStatus (bool isLoaded, bool isInitialized, bool isConnected, StreamingStatus streamingStatus, bool isLoggedIn)
        {
            IsLoaded = isLoaded;
            IsInitialized = isInitialized;
            IsConnected = isConnected;
            Streaming = streamingStatus;
            IsLoggedIn = isLoggedIn;
        }
        [JsonIgnore]
        public bool IsLoaded { get; }
        [JsonIgnore]
        public bool IsUnloaded => !IsLoaded;
        [JsonIgnore]
        public bool IsInitialized { get; }
        [JsonIgnore]
        public bool IsClosed => !IsInitialized;
        [JsonProperty("is-connected")]
        public bool IsConnected { get; }
        [JsonProperty("is-loggedin")]
        public bool IsLoggedIn { get; }
        [JsonIgnore]
        public bool IsDisconnected => !IsConnected;
        [JsonProperty("streaming")]
        public StreamingStatus Streaming { get; private set; }

        /// <summary>
        /// The starting state, with every flag false and streaming stopped, shared as one static
        /// instance.
        /// </summary>
        public static readonly ClientStatus Initial = new ClientStatus(false, false, false, StreamingStatus.Stopped, false);

        public override bool Equals(object obj)
        {
            if (!(obj is ClientStatus rhs))
            {
                // Any object that is not a ClientStatus, null included, falls back to reference
                // equality and so compares unequal.
                return base.Equals(obj);
            }
            return Equals(rhs);
        }

        public bool Equals(ClientStatus rhs)
        {
            // Compares field by field. For example, Initial compared with a status that differs
            // only by IsLoggedIn=true gives false.
            return rhs != null
               && IsLoaded == rhs.IsLoaded
               && IsInitialized == rhs.IsInitialized
               && IsConnected == rhs.IsConnected
               && Streaming == rhs.Streaming
               && IsLoggedIn == rhs.IsLoggedIn;
        }

        public override string ToString()
        {
            return string.Format("Status(IsLoaded={0},IsInitialized={1},IsConnected={2},Streaming={3},IsLoggedIn={4})",
                IsLoaded, IsInitialized, IsConnected, Streaming, IsLoggedIn);
        }
    }
}
