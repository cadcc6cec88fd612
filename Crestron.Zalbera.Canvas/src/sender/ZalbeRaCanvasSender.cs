/*
 * Routes canvas protocol messages between the shared ZalbeRa transport singleton and registered
 * message handlers, with one handler per message type. Handlers send by raising their SendMessage,
 * SendConnect and SendDisconnect events, which RegisterMessageHandler wires to this class's
 * transport calls. Inbound transport events arrive through OnConnected, OnReceive and
 * OnDisconnected once Initialize has subscribed them. Connect and disconnect events go to every
 * handler before this class's own Connected and Disconnected events fire, while received data goes
 * only to the handler for its type. The static clock behind Now also timestamps the JSON-RPC
 * transactions in the serializer.
 */
using Crestron.Zalbera.Canvas.messaging;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Transport;
using Crestron.Zalbera.Presentation.Core.Transport.Channel;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System;
using System.Collections.Generic;

namespace Crestron.Zalbera.Canvas.sender
{
    internal class ZalbeRaCanvasSender
    {
        // Global ZalbeRa Comm Layer ONLY
        // This is used when Sender core logic needs to communicate
        // out-of-band with Receiver
        // i.e. Hello messages, ZalbeRa Receiver join messages, etc...
        ZalbeRaCommTransportLayer _amCommTransportLayer = ZalbeRaCommTransportLayer.Instance;
        
        /// <summary>
        /// Keyed by the handler's MessageType cast to uint; OnReceive looks up the incoming ushort
        /// type here, which widens implicitly to the same key.
        /// </summary>
        private Dictionary<uint, IZalbeRaMessageHandler> _messageHandlers = new Dictionary<uint, IZalbeRaMessageHandler>();

        private const string Tag = "am.controllers.canvas.sender";

        /// <summary>
        /// Both events pass this sender as their argument and fire only after every handler has
        /// been told about the channel change.
        /// </summary>
        public event Action<Object> Connected;
        public event Action<Object> Disconnected;

        /// <summary>
        /// Created by the static constructor, so the instance and the clock it installs exist
        /// before any static member such as Now or ReferenceClock is first used.
        /// </summary>
        private static readonly ZalbeRaCanvasSender _instance;

        static ZalbeRaCanvasSender()
        {
            _instance = new ZalbeRaCanvasSender();
        }

        /// <summary>
        /// The instance constructor sets the static ReferenceClock during type initialization, so a
        /// clock assigned later through the setter replaces this default rather than being
        /// overwritten by it.
        /// </summary>
        private ZalbeRaCanvasSender()
        {
            // A monotonic process clock, so transaction timestamps advance and timeouts fire.
            ReferenceClock = () => Time.Elapsed;
        }

        public static ZalbeRaCanvasSender Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Replaceable time source read by Now; swapping it changes how transaction ages and timer
        /// deadlines are measured.
        /// </summary>
        public static Func<TimeSpan> ReferenceClock { get; set; }

        public static TimeSpan Now
        {
            get
            {
                return ReferenceClock();
            }
        }

        /// <summary>
        /// Returns true even when the type is already taken. A duplicate is logged and ignored, so
        /// the first handler for a type keeps its messages and the duplicate's events are never
        /// wired.
        /// </summary>
        public bool RegisterMessageHandler(IZalbeRaMessageHandler messageHandler)
        {
            if (!_messageHandlers.ContainsKey((uint)messageHandler.MessageType))
            {
                Logger.Log.Debug(Tag, string.Format("Adding handler for message type {0}...", messageHandler.MessageType));
                _messageHandlers.Add((uint)messageHandler.MessageType, messageHandler);

                // Register our SendMessage method with all registered message handlers
                // This keeps our message handler agnostic to what global lower-level comm
                // assembly is being used, as well as allows the lower-level comm to maintain
                // a unique ID to associate sendmessages to a particular comm channel
                messageHandler.SendMessage += (channelId, msgType, message) => SendMessage(channelId, msgType, message);

                // Provide connect and disconnect message handlers to the message handlers
                messageHandler.SendConnect += (channelId, msgType) => Connect(channelId);
                // The message type argument is dropped for connect and disconnect; only the
                // channel id reaches the transport.
                messageHandler.SendDisconnect += (channelId, msgType) => Disconnect(channelId);
            }
            else
            {
                Logger.Log.Warn(Tag, string.Format("Handler for message type {0} already added...", messageHandler.MessageType));
            }

            return true;
        }


        /// <summary>
        /// Subscribes the transport events that drive OnConnected, OnReceive and OnDisconnected, so
        /// nothing inbound reaches the handlers until it runs. Each call adds another set of
        /// subscriptions, and OnError is not attached here.
        /// </summary>
        public bool Initialize()
        {
            _amCommTransportLayer.OnConnected += OnConnected;
            _amCommTransportLayer.OnMessageReceived += OnReceive;
            _amCommTransportLayer.OnDisconnected += OnDisconnected;

            return true;
        }

        /// <summary>
        /// Builds WebSocket connect arguments from the transport's local address and the given
        /// host, then returns the id the transport assigns. Failures are logged and swallowed, so
        /// callers get an empty string instead of an exception and must check for it before
        /// Connect.
        /// </summary>
        public string CreateChannel(string address, ushort port = AmWebSocketDefault.Port, bool validateCertificate = true, bool secure = true)
        {
            string channelId = string.Empty;

            try
            {
                Logger.Log.Debug(Tag, "Creating channel using hostname: '" + address + "' ...");
                channelId = _amCommTransportLayer.CreateChannel(AmCommChannelType.Websocket,
                                                                new AmWebSocketConnectArgs(ZalbeRaCommTransportLayer.LocalAddress,
                                                                                           address,
                                                                                           port,
                                                                                           validateCertificate,
                                                                                           secure));
                
            }
            catch(Exception ex)
            {
                Logger.Log.Error(Tag, string.Format("Error creating channel: Exception: {0}", ex.Message));
            }

            return channelId;
        }

        /// <summary>
        /// Unlike CreateChannel and SendMessage, this logs a failure and then rethrows it,
        /// including when it is reached through a handler's SendConnect event.
        /// </summary>
        public void Connect(string channelId)
        {
            try
            {
                Logger.Log.Debug(Tag, "Connecting to receiver using channelId: '" + channelId + "' ...");

                _amCommTransportLayer.Connect(channelId);
            }
            catch(Exception e)
            {
                Logger.Log.Error(Tag, string.Format("Error connecting to receiver: Exception: {0}", e.Message));
                throw e;
            }
        }
         
        /// <summary>
        /// Reached only through the SendMessage event of registered handlers, with the payload
        /// length passed as the transport's ulong size. Exceptions, including a null message
        /// failing on Length, are logged and are not passed back to the handler.
        /// </summary>
        void SendMessage(string channelId, uint messageType, byte[] message)
        {
            Logger.Log.Debug(Tag, "Sending a message to simulator...");

            try
            {
                _amCommTransportLayer.SendMessage(channelId, messageType, message, Convert.ToUInt64(message.Length));
            }
            catch(Exception ex)
            {
                Logger.Log.Error(Tag, string.Format("Error sending message: Exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Always returns 0; exceptions from the transport are not caught here and reach the
        /// caller.
        /// </summary>
        public int Disconnect(string channelId)
        {
            Logger.Log.Debug(Tag, "Sending a disconnect to simulator...");

            _amCommTransportLayer.Disconnect(channelId);

            return 0;
        }

        /// <summary>
        /// Every handler is told, whatever its message type, before the Connected event fires.
        /// </summary>
        public void OnConnected(object sender, string channelId)
        {
            Logger.Log.Debug(Tag, "Received channel connected event for channel ID [" + channelId + "]");

            foreach (var messageHandler in _messageHandlers.Values)
            {
                messageHandler.Connected(channelId);
            }

            Connected?.Invoke(this);
        }

        /// <summary>
        /// Only data is forwarded; channelId and dataSize are not passed on, so the handler works
        /// from the byte array alone. Messages of unregistered types are logged and dropped.
        /// </summary>
        public void OnReceive(object sender, string channelId, ushort messageType, byte[] data, ulong dataSize)
        {
            if (_messageHandlers.ContainsKey(messageType))
            {
                _messageHandlers[messageType].ReceiveInboundMessage(data);
            }
            else
            {
                Logger.Log.Warn(Tag, "OnReceive - No message handlers registered for message type [" + messageType.ToString() + "]");
            }
        }

        /// <summary>
        /// Passes the close, with the clean-close flag and the reason, to every handler, then
        /// raises Disconnected.
        /// </summary>
        public void OnDisconnected(object sender, string channelId, bool closedCleanly, string reason)
        {
            Logger.Log.Debug(Tag, "Received disconnect event for channel ID '" + channelId + "'  |  " +
                           "closed cleanly - '" + closedCleanly.ToString() + "'  |  reason - [" + reason + "]");

            foreach (var messageHandler in _messageHandlers.Values)
            {
                messageHandler.Disconnected(channelId, closedCleanly, reason);
            }

            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Only logs; handlers are not told, and Initialize does not attach this to the transport.
        /// </summary>
        public void OnError(object sender, string channelId, int code, string reason)
        {
            Logger.Log.Debug(Tag, "Received channel error - channel ID '" + channelId +
                           "'  |  error code " + code.ToString() + "  |  reason: [" + reason + "]");
        }
    }
}
