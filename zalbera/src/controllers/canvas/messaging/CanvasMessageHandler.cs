using System;

namespace zalbera.controllers.canvas.messaging
{
    public enum ErrorCodes
    {
        /// <summary>
        /// Values from -32700 to -32603 are the standard JSON-RPC 2.0 codes; the rest are
        /// application codes outside that range.
        /// </summary>
        ParseError = -32700,
        //Invalid Request
        InvalidRequest = -32600,
        //Method Not Found
        MethodNotFound = -32601,
        //Invalid Params
        InvlaidParameters = -32602,
        //Internal Error
        Internal = -32603,
        //Timed out
        TimedOut = -31000,
        //Not Authorized
        NotAuthorized = -30000,
        //Authorization Failed
        AuthorizationFailed = -30001,
        //Invalid Handle
        InvalidHandle = -30002,
        //Invalid Notification
        InvalidNotification = -29000,
        // Notification not handled
        NotificationNotHandled = -29001,
        //Invalid Response
        InvalidResponse = -28000,
        //Response Not Handled
        ResponseNotHandled = -28001
    }

    public interface IZalbeRaMessageHandler
    {
        string ChannelId { get; }
        AmMessageType MessageType { get; }
        bool IsConnected { get; set; }

        void Connected(string channelId);
        void ReceiveInboundMessage(byte[] message);
        void Disconnected(string channelId, bool closedCleanly, string reason);

        /// <summary>
        /// Payload size is declared as a 32-bit count, narrower than the channel's ulong length.
        /// </summary>
        event Action<string /*ChannelId */, uint /* MsgPayloadSize */, byte[] /* Payload */> SendMessage;
        event Action<string /* ChannelId */, uint /* msgPayloadSize*/ > SendConnect;
        event Action<string /* ChannelId */, uint /* msgPayloadSize*/ > SendDisconnect;
    }
}
