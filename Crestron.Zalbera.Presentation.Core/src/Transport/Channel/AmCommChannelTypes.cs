#region

using System;
using Crestron.Zalbera.Presentation.Core.Transport.Framing;

#endregion

namespace Crestron.Zalbera.Presentation.Core.Transport.Channel
{
    internal static class AmCommExt
    {
        public static ushort MessageTypeUInt16(uint msgType)
        {
            return (ushort) msgType;
        }
    }

    public abstract class AMCommChannelConnectArgs : IZalbeRaCommChannelConnectArgs
    {
        protected AMCommChannelConnectArgs(AmCommChannelType transportType)
        {
            TransportType = transportType;
        }

        /// <summary>
        /// Construct a channel identifier with the channel address, port and
        /// connection ID suitable for use in a hash for the channel ID for internal
        /// addressing of client connection and data
        /// </summary>
        /// <returns>string channel ID in the form: [ip_addr]|[port]|[connection_id]</returns>
        public virtual string ChannelId { get; protected set; }

        /// <summary>
        /// Gets the transport type that communication will use such as Web Sockets or
        /// TCP / UDP connections for client-server communication
        /// </summary>
        public AmCommChannelType TransportType { get; private set; }
    }

    /// <summary>
    /// Defines an abstract base implementation for a communication channel provider that uses a connection-oriented
    /// communication method such as TCP or Web sockets or file processing pipeline.  This type of provider connects
    /// with a specific endpoint address and establishes a transport channel for sending and receiving commands and
    /// data with the server-side component.
    /// </summary>
    public abstract class ZalbeRaCommChannel : IZalbeRaCommChannel
    {
        private uint _msgIdGenerator = 1;

        private static readonly object _msgIdSync = new object();

        /// <summary>
        /// Constructor: accepts the transport type that will be used to send and receive messages as a 
        /// connection type for client and server communications
        /// </summary>
        /// <param name="transportType">connection type for client-server messages</param>
        protected ZalbeRaCommChannel(AmCommChannelType transportType)
        {
            TransportType = transportType;
        }


        /// <summary>
        /// Gets the transport type that communication will use such as Web Sockets or
        /// TCP / UDP connections for client-server communication
        /// </summary>
        public AmCommChannelType TransportType { get; private set; }

        public abstract string ChannelId { get; protected set; }

        /// <summary>
        /// Set the connection arguments to use for client-server communication operations
        /// </summary>
        /// <param name="connectArgs"></param>
        public abstract void SetConnectionArgs(AMCommChannelConnectArgs connectArgs);

        /// <summary>
        /// Client side - Initiates an asynchronous connection request with the configured server using connection args
        /// provided by the bound framer object
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// Disconnects the active or half open connection to the configured server on the existing communication channel
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Sends binary data to the configured server using the existing established communications channel
        /// </summary>
        /// <param name="msgData">byte array containing the data packet to transmit</param>
        /// <param name="msgSize">number of bytes present in the data payload</param>
        public abstract void Send(byte[] msgData, ulong msgSize);

        protected virtual void Connected(EventArgs e)
        {
            OnConnected?.Invoke(this, e);
        }

        protected virtual void Received(ChannelReceivedEventArgs e)
        {
            OnReceived?.Invoke(this, e);
        }

        protected virtual void Disconnected(ChannelDisconnectEventArgs e)
        {
            OnDisconnected?.Invoke(this, e);
        }

        protected virtual void Errored(ChannelErrorEventArgs e)
        {
            OnError?.Invoke(this, e);
        }

        /// <summary>
        /// Event handler for when a connection has been established to the remote connected server
        /// using the underlying communication channel
        /// </summary>
        public event EventHandler OnConnected;

        /// <summary>
        /// Event handler for when a disconnect event is issued from the server or client to terminate
        /// an established connection to the remote connected server.  A server side consumer of the
        /// channel can use this event to remove the channel from the registry of active channels
        /// </summary>
        public event EventHandler<ChannelDisconnectEventArgs> OnDisconnected;

        /// <summary>
        /// Event handler for when data has been received as a binary or text message type by the 
        /// underlying communication channel
        /// </summary>
        public event EventHandler<ChannelReceivedEventArgs> OnReceived;

        /// <summary>
        /// Event handler for when an error occurs on a communication channel
        /// </summary>
        public event EventHandler<ChannelErrorEventArgs> OnError;
    }
}
