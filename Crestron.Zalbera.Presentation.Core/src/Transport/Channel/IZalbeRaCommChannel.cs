/*
 * Defines a message channel with an id and a transport type. It is configured by
 * SetConnectionArgs, opened by Connect and closed by Disconnect. Outbound bytes go through Send,
 * while connection, received data, disconnection and errors come back as events. The internal args
 * interface carries the same id and transport type.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Transport.Channel
{
    public interface IZalbeRaCommChannel
    {
        #region Public properties

        string ChannelId { get; }

        AmCommChannelType TransportType { get; }

        #endregion // Public properties

        #region Methods

        void SetConnectionArgs(AMCommChannelConnectArgs connectArgs);

        void Connect();

        void Disconnect();

        void Send(byte[] msgData, ulong msgSize);

        #endregion // Methods

        #region Events

        event EventHandler OnConnected;

        event EventHandler<ChannelDisconnectEventArgs> OnDisconnected;

        event EventHandler<ChannelReceivedEventArgs> OnReceived;

        event EventHandler<ChannelErrorEventArgs> OnError;

        #endregion // Events
    }

    internal interface IZalbeRaCommChannelConnectArgs
    {
        AmCommChannelType TransportType { get; }
        string ChannelId { get; }
    }
}
