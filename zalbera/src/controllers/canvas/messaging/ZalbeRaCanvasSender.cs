/*
 * A singleton that sits between ZalbeRaCommTransportLayer and handlers keyed by numeric message
 * type. Registering a handler wires its SendMessage, SendConnect and SendDisconnect events to this
 * class's transport calls. Inbound transport messages are routed back to the handler registered
 * for their type. Initialize subscribes OnConnected, OnReceive and OnDisconnected to the
 * transport; OnError is not subscribed there. Connect and disconnect events go to every registered
 * handler before this class raises its own Connected or Disconnected event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CSharp.Toolkit.Logging;

using zalbera.communications;
using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.messaging.data.constants;
using zalbera.services.canvas.messaging.data.producer;
using zalbera.controllers.canvas.messaging;
using zalbera.controllers.apps.csharp.canvas;


namespace zalbera.controllers.canvas.messaging
{
    class ZalbeRaCanvasSender
    {
        #region Data Members

        /// <summary>
        /// Created eagerly during static initialization; the private constructor leaves Instance as
        /// the only object.
        /// </summary>
        private static readonly ZalbeRaCanvasSender _instance = new ZalbeRaCanvasSender();

        private const string Tag = "am.controllers.canvas.sender";

        /// <summary>
        /// The transport singleton is captured once, when the instance is built, and every channel,
        /// send and event operation goes through it.
        /// </summary>
        private ZalbeRaCommTransportLayer _amCommTransportLayer = ZalbeRaCommTransportLayer.Instance;
        /// <summary>
        /// Keys are the handler's MessageType cast to uint. OnReceive looks up a ushort type
        /// widened to uint, so a handler registered with a type above 65535 never gets inbound
        /// messages.
        /// </summary>
        private Dictionary<uint, IZalbeRaMessageHandler> _messageHandlers =
            new Dictionary<uint, IZalbeRaMessageHandler>();

        #endregion

        #region Constructors

        private ZalbeRaCanvasSender()
        {
            // The constructor assigns the static clock during static initialization. That runs
            // before any static member is touched, so a caller setting ReferenceClock is not
            // overwritten by this zero default.
            ReferenceClock = () => { return TimeSpan.Zero; };
        }

        #endregion

        #region Properties

        public static ZalbeRaCanvasSender Instance { get { return _instance; } }

        public static Func<TimeSpan> ReferenceClock { get; set; }

        /// <summary>
        /// ReferenceClock is invoked on every read; if it has been set to null, reading Now throws
        /// NullReferenceException.
        /// </summary>
        public static TimeSpan Now { get { return ReferenceClock(); } }

        #endregion

        #region Methods (Public)

        // Register a message handler for message type.  If a handler is already added for the messageType the new handler is ignored.
        public bool RegisterMessageHandler(IZalbeRaMessageHandler messageHandler)
        {
            // A null handler throws here. A second handler for an already-registered type is only
            // logged, and its events are never wired to the transport.
            if (!_messageHandlers.ContainsKey((uint)messageHandler.MessageType))
            {
                Log.Debug(Tag, string.Format("Adding handler for message type {0}...", messageHandler.MessageType));
                _messageHandlers.Add((uint)messageHandler.MessageType, messageHandler);
                // SendConnect and SendDisconnect drop the message type argument and act on the
                // channel id alone.
                messageHandler.SendMessage += (string channelId, uint msgType, byte[] message) =>
                {
                    this.SendMessage(channelId, msgType, message);
                };
                messageHandler.SendConnect += (string channelId, uint msgType) =>
                {
                    this.Connect(channelId);
                };
                messageHandler.SendDisconnect += (string channelId, uint msgType) =>
                {
                    this.Disconnect(channelId);
                };

            }
            else
            {
                Log.Warn(Tag, string.Format("Handler for message type {0} already added...", messageHandler.MessageType));
            }
            // True is returned whether or not the handler was added, so the result cannot detect
            // duplicates.
            return true;
        }

        public bool Initialize()
        {
            // Each call adds another subscription, so calling Initialize twice delivers every
            // transport event twice.
            _amCommTransportLayer.OnConnected += OnConnected;
            _amCommTransportLayer.OnMessageReceived += OnReceive;
            _amCommTransportLayer.OnDisconnected += OnDisconnected;

            return true;
        }

        /// <summary>
        /// By default it opens a secure WebSocket to port 58887, starting from
        /// ZalbeRaCommTransportLayer.LocalAddress.
        /// </summary>
        public string CreateChannel(string address, UInt16 port = 58887, bool secure = true)
        {
            // If CreateChannel throws, the error is logged and this empty string is returned, so
            // callers detect failure by an empty channel id.
            string channelId = string.Empty;
            try
            {
                Log.Debug(Tag, @"Creating channel using hostname: '" + address + @"' ...");

                channelId = _amCommTransportLayer.CreateChannel(AmCommChannelType.AmWebSocket, new AmWebSocketConnectArgs(ZalbeRaCommTransportLayer.LocalAddress, address, port, secure));

            }
            catch (Exception e)
            {
                Log.Error(Tag, String.Format("Error creating channel: Exception: {0}", e.Message));
            }
            return channelId;

        }

        public void Connect(string channelId)
        {
            // Exceptions are logged and not rethrown, so this method gives the caller no failure
            // signal.
            try
            {
                Log.Debug(Tag, @"Connecting to receiver using channelId: '" + channelId + @"' ...");

                _amCommTransportLayer.Connect(channelId);

            }
            catch (Exception e)
            {
                Log.Error(Tag, String.Format("Error connecting to receiver: Exception: {0}", e.Message));
            }
        }

        private void SendMessage(string channelId, uint messageType, byte[] message)
        {

            Log.Debug(Tag, "Sending a message to simulator...");
            try
            {
                // A null message fails on message.Length inside the try block, so it is logged
                // rather than thrown.
                _amCommTransportLayer.SendMessage(channelId, messageType, message, Convert.ToUInt64(message.Length));
            }
            catch (Exception e)
            {
                Log.Error(Tag, String.Format("Error sending message: Exception: {0}", e.Message));
            }
        }

        public int Disconnect(string channelId)
        {
            Log.Debug(Tag, "Sending a disconnect to simulator...");
            // Unlike Connect and SendMessage, exceptions from the transport reach the caller here;
            // when it returns, the result is 0.
            _amCommTransportLayer.Disconnect(channelId);

            return 0;
        }

        // This should really be an interface, but the current implementation of the receiver has a continuous list of unrelated
        // event handlers. This will change in the future when the command, control, and data processing are all broken up into
        // separate faculties with appropriate component assignments and dependencies.
        #region ZalbeRa Event Handlers (Public)

        // ZalbeRaCommTransportLayer.OnConnected event handler.
        public void OnConnected(object sender, string channelId)
        {
            Log.Debug(Tag, @"Received channel connected event for channel ID [" + channelId + @"]");

            // Every handler is notified of every channel, whatever message type it serves, before
            // the Connected event is raised.
            foreach (IZalbeRaMessageHandler msgHandler in _messageHandlers.Values)
            {
                msgHandler.Connected(channelId);
            }

            if (Connected != null)
            {
                Connected(this);
            }

        }

        // ZalbeRaCommTransportLayer.OnReceive event handler.
        public void OnReceive(object sender, string channelId, ushort messageType, byte[] data, ulong dataSize)
        {
            String messageReceived = String.Empty;
            messageReceived = System.Text.Encoding.UTF8.GetString(data);

            // The ushort type is widened to match the uint keys, and the raw bytes go to the
            // handler. Messages of an unregistered type are logged and dropped.
            if (_messageHandlers.ContainsKey((UInt32)messageType))
            {
                _messageHandlers[(UInt32)messageType].ReceiveInboundMessage(data);
            }
            else
            {
                Log.Warn(Tag, @"OnReceive - No message handlers registered for message type [" + messageType + @"]");
            }

        }

        // ZalbeRaCommTransportLayer.OnDisconnect event handler.
        public void OnDisconnected(object sender, string channelId, bool closedCleanly, string reason)
        {
            Log.Debug(Tag, @"Received disconnect event for channel ID '" + channelId + @"'  |  closed cleanly - '" + closedCleanly + @"'  |  reason - [" + reason + @"]");

            // Handlers receive the closed-cleanly flag and the reason; the Disconnected event
            // passes only the sender.
            foreach (IZalbeRaMessageHandler msgHandler in _messageHandlers.Values)
            {
                msgHandler.Disconnected(channelId, closedCleanly, reason);
            }

            if (Disconnected != null)
            {
                Disconnected(this);
            }

        }

        // ZalbeRaCommTransportLayer.OnError event handler.
        public void OnError(object sender, string channelId, int code, string reason)
        {
            // Only logs the error: no handler or event is notified, and Initialize does not attach
            // this method to the transport.
            String receivedData = String.Empty;
            Log.Debug(Tag,
                @"Received channel error - channel ID '" + channelId +
                @"'  |  error code " + code + @"  |  reason: [" + reason + @"]");
        }

        // Notifies of ZalbeRa commucation connections.
        public event System.Action<object> Connected;

        // Notifies of ZalbeRa commucation disconnections.
        public event System.Action<object> Disconnected;

        #endregion // ZalbeRa Event Handlers (Public)

        #endregion // Methods (Public)
    }
}
