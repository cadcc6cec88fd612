/*
 * Bridges the peripheral-control JSON-RPC channel. Outbound JSON from the SDK is first checked for
 * the internal connect and disconnect requests. Those two become SendConnect or SendDisconnect
 * events and are not transmitted. Everything else goes out as UTF-8 bytes through SendMessage,
 * tagged with the channel id and the PeripheralAPI message type. Inbound
 * PeripheralControlApi.OnStatus notifications become PeripheralStatusChanged events, and inbound
 * requests are only logged as errors. The public Send methods issue JSON-RPC requests through the
 * shared serializer, pairing each request with its success and error callbacks.
 */
using System;
using System.Text;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Canvas.serialization;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Logger;
using Newtonsoft.Json.Linq;
using CanvasPeripheralRegister = Crestron.Zalbera.Canvas.messaging.data.CanvasPeripheralRegister;

namespace Crestron.Zalbera.Canvas.messaging
{
    internal class MsgTypeHandlerPeripheralAPI : MsgTypeHandler
    {
        public MsgTypeHandlerPeripheralAPI()
        {
            // Every log call in this class passes Tag as its first argument, so this string
            // identifies the handler's log lines.
            Tag = "am.controllers.canvas.jsonRpc.msg.peripheralapi";
        }

        /// <summary>
        /// Cast to uint, this value is the second argument of every SendMessage, SendConnect and
        /// SendDisconnect invocation in this class.
        /// </summary>
        public override AmMessageType MessageType => AmMessageType.PeripheralAPI;

        /// <summary>
        /// Arguments are channel id, message type and the UTF-8 payload; with no subscriber the
        /// ?.Invoke does nothing and the message is dropped without notice.
        /// </summary>
        public override event Action<string, uint, byte[]> SendMessage;
        public override event Action<string, uint> SendConnect;
        public override event Action<string, uint> SendDisconnect;
        /// <summary>
        /// Internal requests are consumed before conversion to bytes. If parsing or filtering
        /// throws, the error is logged and execution falls through, so the original JSON is still
        /// sent, even when it is malformed.
        /// </summary>
        protected override void RaiseOutboundMessage(string json)
        {
            try
            {
                // IMPORTANT:
                // Filter out messages meant to be processed internal to SDK.
                // The framework should terminate these messages here.
                var nativeMsg = JObject.Parse(json);
                if (FilterInternalMessage(nativeMsg))
                    return;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "RaiseOutboundMessage - Error filtering for internal messages Exception: [" + e.Message + "]");
            }
            
            
            // Reached when the message is not an internal request, or when filtering threw.
            var bytes = Encoding.UTF8.GetBytes(json);
            SendMessage?.Invoke(ChannelId, (uint)MessageType, bytes);
        }

        /// <summary>
        /// Returns true only for a JSON-RPC request whose method is internal.ConnectCanvas or
        /// internal.DisconnectCanvas, after raising the matching event; notifications, responses
        /// and other requests return false. Example: a request with id 7 and method
        /// internal.ConnectCanvas sets the connect response id to 7, raises SendConnect and returns
        /// true.
        /// </summary>
        private bool FilterInternalMessage(JObject message)
        {
            var msgType = message.MessageType();
            if (msgType == serialization.JsonRpcExtension.TypeOfMessage.Request)
            {
                // The id is read before the method is checked, so any request whose id cannot be
                // converted to int throws here, internal or not; the caller catches that and sends
                // the message on.
                var id = (int)message["id"];
                var method = (string)message["method"];

                switch (method)
                {
                    case "internal.ConnectCanvas":
                        RaiseConnectCanvas(method, message["params"], id);
                        return true;
                    case "internal.DisconnectCanvas":
                        RaiseDisconnectCanvas(method, message["params"], id);
                        return true;
                    default:
                        Log.Info(Tag, "FilterInternalMessage - not an internal request");
                        return false;
                }
            }

            Log.Info(Tag, "FilterInternalMessage - non-request message type");
            return false;
        }

        /// <summary>
        /// Stores the request id on the connect response, then raises SendConnect with the pending
        /// channel id rather than ChannelId.
        /// </summary>
        private void RaiseConnectCanvas(string method, JToken message, int id)
        {
            _connectResponse.Id = id;
            SendConnect?.Invoke(_pendingChannelId, (uint)MessageType);
        }
        /// <summary>
        /// Mirrors the connect case for the disconnect response, but raises SendDisconnect on the
        /// current ChannelId.
        /// </summary>
        private void RaiseDisconnectCanvas(string method, JToken message, int id)
        {
            _disconnectResponse.Id = id;
            SendDisconnect?.Invoke(ChannelId, (uint)MessageType);
        }

        /// <summary>
        /// Any request arriving from the peer is logged as an error, and nothing is written to the
        /// response object here.
        /// </summary>
        protected override void OnRequestReceived(JsonSerializer serializer, string method, JToken parameters, JsonSerializer.IResponse response)
        {
            Log.Error(Tag, "OnRequestReceived - received unexpected method from sender: [" + method + "]");            
        }

        /// <summary>
        /// Only PeripheralControlApi.OnStatus is acted on; other notifications are ignored without
        /// logging. A payload that fails to deserialize is logged and swallowed, so no event fires
        /// for it.
        /// </summary>
        protected override void OnNotificationReceived(JsonSerializer serializer, string method, JToken parameters)
        {
            try
            {
                if (method == "PeripheralControlApi.OnStatus")
                {
                    var newStatus = parameters.ToObject<PeripheralStatusChangedEventArgs>();
                    RaiseStatusChanged(newStatus);
                }
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnNotificationReceived - Exception: [" + e.Message + "]");                
            }
        }

        private void RaiseStatusChanged(PeripheralStatusChangedEventArgs newStatus)
        {
            PeripheralStatusChanged?.Invoke(this, newStatus);
        }

        /// <summary>
        /// Sends PeripheralControlApi.register. The ResponsePromise keeps the original request, so
        /// either callback gets it back together with a CanvasPeripheralRegisterInfo, or with an
        /// ErrorCodes value, a string and an object.
        /// </summary>
        public void SendPeripheralRegister(CanvasPeripheralRegister request,
                                                Action<CanvasPeripheralRegister, CanvasPeripheralRegisterInfo> onSuccess,
                                                Action<CanvasPeripheralRegister, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralRegister - start...");
            _serializer.Request("PeripheralControlApi.register", request, new ResponsePromise<CanvasPeripheralRegister, CanvasPeripheralRegisterInfo>(request, onSuccess, onError));
        }
        /// <summary>
        /// Same request-and-promise pattern for PeripheralControlApi.unregister, with a
        /// PeripheralTransactionResult on success.
        /// </summary>
        public void SendPeripheralUnRegister(CanvasPeripheralTransactionRequest request,
                                                Action<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> onSuccess,
                                                Action<CanvasPeripheralTransactionRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralUnRegister - start...");
            _serializer.Request("PeripheralControlApi.unregister", request, new ResponsePromise<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>(request, onSuccess, onError));
        }

        /// <summary>
        /// Same pattern for PeripheralControlApi.connectHIDStream, taking an HID request.
        /// </summary>
        public void SendPeripheralStartHID(CanvasPeripheralHIDRequest request,
                                                Action<CanvasPeripheralHIDRequest, PeripheralTransactionResult> onSuccess,
                                                Action<CanvasPeripheralHIDRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralStartHID - start...");
            _serializer.Request("PeripheralControlApi.connectHIDStream", request, new ResponsePromise<CanvasPeripheralHIDRequest, PeripheralTransactionResult>(request, onSuccess, onError));
        }
        /// <summary>
        /// Same pattern for PeripheralControlApi.disconnectHIDStream.
        /// </summary>
        public void SendPeripheralStopHID(CanvasPeripheralTransactionRequest request,
                                                Action<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> onSuccess,
                                                Action<CanvasPeripheralTransactionRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralStopHID - start...");
            _serializer.Request("PeripheralControlApi.disconnectHIDStream", request, new ResponsePromise<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>(request, onSuccess, onError));
        }
        /// <summary>
        /// Same pattern for PeripheralControlApi.connectConferencingPeripherals, returning a
        /// CanvasPeripheralConnectResult on success.
        /// </summary>
        public void SendPeripheralAcquire(CanvasPeripheralConferenceOptions request,
                                                Action<CanvasPeripheralConferenceOptions, CanvasPeripheralConnectResult> onSuccess,
                                                Action<CanvasPeripheralConferenceOptions, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralAcquire - start...");
            _serializer.Request("PeripheralControlApi.connectConferencingPeripherals", request, new ResponsePromise<CanvasPeripheralConferenceOptions, CanvasPeripheralConnectResult>(request, onSuccess, onError));
        }
        /// <summary>
        /// Same pattern for PeripheralControlApi.disconnectConferencingPeripherals.
        /// </summary>
        public void SendPeripheralRelease(CanvasPeripheralTransactionRequest request,
                                                Action<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> onSuccess,
                                                Action<CanvasPeripheralTransactionRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, "SendPeripheralRelease - start...");
            _serializer.Request("PeripheralControlApi.disconnectConferencingPeripherals", request, new ResponsePromise<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>(request, onSuccess, onError));
        }


        /// <summary>
        /// Raised with this handler as sender for each OnStatus notification whose parameters
        /// deserialize.
        /// </summary>
        public event Action<MsgTypeHandlerPeripheralAPI, PeripheralStatusChangedEventArgs> PeripheralStatusChanged;
    }
}
