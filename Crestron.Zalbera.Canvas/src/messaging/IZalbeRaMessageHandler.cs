/*
 * Defines a handler tied to one channel id and one message type: callers hand it inbound bytes and
 * connect or disconnect notices, and it raises SendMessage, SendConnect and SendDisconnect to push
 * traffic out.
 */
using System;

namespace Crestron.Zalbera.Canvas.messaging
{
    public interface IZalbeRaMessageHandler
    {
        String ChannelId { get; }

        AmMessageType MessageType { get; }

        bool IsConnected { get; set; }

        //Use for return connect handshake from other clients
        void Connected(String channelId);

        void ReceiveInboundMessage(byte[] message);

        void Disconnected(String channelId, bool closedCleanly, string reason);

        event Action<string, uint, byte[]> SendMessage;

        event Action<string, uint> SendConnect;

        event Action<string, uint> SendDisconnect;
    }
}
