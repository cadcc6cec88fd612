/*
 * Channel contract: callers set connection arguments, then connect, send byte buffers and
 * disconnect. Connection, closure, incoming data and errors are reported through the four events
 * rather than through return values.
 */
using System;

namespace zalbera.communications.channel
{
    public interface IZalbeRaCommChannel
    {
        string ChannelId { get; }
        AmCommChannelType TransportType { get; }
        void SetConnectionArgs(AMCommChannelConnectArgs connectArgs);
        void Connect();
        void Disconnect();
        void Send(byte[] msgData, ulong msgSize);

        event EventHandler OnConnected;
        event EventHandler<ChannelDisconnectEventArgs> OnDisconnected;
        event EventHandler<ChannelReceivedEventArgs> OnReceived;
        event EventHandler<ChannelErrorEventArgs> OnError;
    }

    interface IZalbeRaCommChannelConnectArgs
    {
        AmCommChannelType TransportType { get; }
        string ChannelId { get; }
    }
}
