/*
 * Routes Canvas JSON-RPC traffic for the CanvasAPI message type between callers and a channel that
 * carries raw bytes. The Send methods each wrap their callbacks in a ResponsePromise and hand a
 * method name and request to _serializer. Outbound JSON that reaches RaiseOutboundMessage takes
 * one of two paths: an internal connect or disconnect request is intercepted and raised as
 * SendConnect or SendDisconnect, and anything else is UTF-8 encoded and raised through
 * SendMessage. Incoming notifications are deserialized and republished as four typed events.
 * SendConnectCanvas must store the pending channel id before issuing its request, because the
 * connect interception reads that field.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Canvas.messaging.data;
using Encoder = System.Text.Encoding;
using Crestron.Zalbera.Canvas.serialization;
using static Crestron.Zalbera.Canvas.serialization.JsonSerializer;

namespace Crestron.Zalbera.Canvas.messaging
{
    internal class MsgTypeHandlerCanvasAPI : MsgTypeHandler
    {
        
        public MsgTypeHandlerCanvasAPI()
        {
            // Every Log call in this handler uses this tag.
            Tag = $"am.controllers.canvas.jsonRpc.msg.canvasapi";
        }

        /// <summary>
        /// Every SendMessage, SendConnect and SendDisconnect invocation here casts this value to
        /// uint and passes it as the message type number.
        /// </summary>
        public override AmMessageType MessageType { get { return AmMessageType.CanvasAPI; } }


        /// <summary>
        /// Arguments are the channel id, the message type number and the UTF-8 bytes of the JSON
        /// text.
        /// </summary>
        public override event Action<string, uint, byte[]> SendMessage;
        /// <summary>
        /// These four events are raised only from OnNotificationReceived, and each one passes this
        /// handler as the sender.
        /// </summary>
        public event Action<MsgTypeHandlerCanvasAPI, StatesChangedEventArgs> LayoutStatesChanged;
        public event Action<MsgTypeHandlerCanvasAPI, CanvasStatusEventArgs> CanvasStatus;
        public event Action<MsgTypeHandlerCanvasAPI, CanvasRequestEventArgs> CanvasRequest;
        public event Action<MsgTypeHandlerCanvasAPI, UserListChangedEventArgs> UserListChanged;

        /// <summary>
        /// These carry only a channel id and the message type number, with no payload. They are
        /// raised in place of SendMessage when an internal connect or disconnect request is
        /// intercepted.
        /// </summary>
        public override event Action<string, uint> SendConnect;
        public override event Action<string, uint> SendDisconnect;

        // ---- Outbound messaging
        protected override void RaiseOutboundMessage(string json)
        {
            // Parsing happens before any bytes are produced. Text that is not a JSON object makes
            // JObject.Parse throw. A request whose id cannot convert to int also throws. In both
            // cases the error is logged and rethrown, so nothing is sent.
            try
            {
                if (FilterInternalMessage(JObject.Parse(json)))
                {
                    // An intercepted message has already been turned into a SendConnect or
                    // SendDisconnect event, so it must not also go out as bytes.
                    return;
                }
            }
            catch (Exception e)
            {
                Log.Error(Tag, $"RaiseOutboundMessage - Error filtering for internal messages Exception: [{e.Message}]");
                throw e;
            }
            
            var buf = Encoder.UTF8.GetBytes(json);
            // When SendMessage has no subscriber, the encoded bytes are dropped without any error.
            SendMessage?.Invoke(ChannelId, (uint)MessageType, buf);
        }

        /// <summary>
        /// Will filter for internal message to/from the adapter.
        /// We can't use direct calls since this framework is plugin based.
        /// The interface does not provide direct call exports. 
        /// Using the internal messaging to externalize the calls towards the Studio.CrestronCanvas.Adapter
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool FilterInternalMessage(JObject message)
        {
            // The adapter will add the connect from the callback request when it is called
            // it will create a callback side response to the studio as "internal.connectCanvas"to allow the message
            // to pull in the channelID value. The channelID does not exist until the callback from the ICustomChannelListener
            var msgType = message.MessageType();
            // Only requests can be intercepted. Responses, notifications and other message kinds
            // always return false and go out unchanged.
            if (msgType == JsonRpcExtension.TypeOfMessage.Request)
            {
                // The explicit JToken-to-int conversion throws when the id cannot be read as an
                // integer. The exception surfaces through the catch in RaiseOutboundMessage.
                var requestId = (int)message["id"];
                var method = (string)message["method"];
                // Matching is exact and case-sensitive. These two names must stay identical to the
                // ones passed to _serializer.Request in SendConnectCanvas and
                // SendDisconnectCanvas.
                switch (method)
                {
                    case "internal.ConnectCanvas":
                        RaiseConnectCanvas(method, message["params"], requestId);
                        return true;

                    case "internal.DisconnectCanvas":
                        RaiseDisconnectCanvas(method, message["params"], requestId);
                        return true;
                }

                // Any request method other than the two internal names is treated as ordinary
                // traffic and sent through SendMessage.
                Log.Info(Tag, $"FilterInternalMessage - not an internal request");
                return false;
            }
            Log.Info(Tag, $"FilterInternalMessage - non-request message type");

            return false;
        }

        private void RaiseConnectCanvas(string method, JToken message, int id)
        {
            // The JSON-RPC id of the intercepted request is kept in _connectResponse.Id. The event
            // then carries _pendingChannelId rather than ChannelId. That field holds the value set
            // by the latest SendConnectCanvas call, so with two overlapping connects the later
            // one's channel id is used.
            _connectResponse.Id = id;

            SendConnect?.Invoke(_pendingChannelId, (uint)MessageType);
        }

        private void RaiseDisconnectCanvas(string method, JToken message, int id)
        {
            // The request id is kept in _disconnectResponse.Id. Unlike connect, the event carries
            // ChannelId, the channel this handler already uses.
            _disconnectResponse.Id = id;
            SendDisconnect?.Invoke(ChannelId, (uint)MessageType);
        }
        

        // ---- Inbound messaging ----
        protected override void OnRequestReceived(JsonSerializer serializer, string method, JToken parameters, JsonSerializer.IResponse response)
        {
            // This handler does not serve inbound requests. They are only logged as errors, and
            // nothing is written to response here.
            Log.Error(Tag, $"OnRequestReceived - received unexpected method from sender: [{method}]");
            
        }

        protected override void OnNotificationReceived(JsonSerializer serializer, string method, JToken parameters)
        {
            try
            {
                // A method name that matches none of the cases falls through, and the notification
                // is ignored without logging.
                switch (method)
                {
                    case "IRpcZalbeRaCanvas.ZalbeRaCanvasLayoutStatesChangedEvent":
                        {
                            // ToObject maps the params token onto the event-argument type. If the
                            // shape cannot be converted, the exception is caught below.
                            var userLayout = parameters.ToObject<StatesChangedEventArgs>();
                            RaiseLayoutStatesChanged(userLayout);
                        } break;

                    case "IRpcZalbeRaCanvas.ZalbeRaCanvasStatusEvent":
                        {
                            var statusArgs = parameters.ToObject<CanvasStatusEventArgs>();
                            RaiseCanvasStatus(statusArgs);
                        }
                        break;

                    case "IRpcZalbeRaCanvas.ZalbeRaCanvasRequestEvent":
                        {
                            var eventArgs = parameters.ToObject<CanvasRequestEventArgs>();
                            RaiseCanvasRequest(eventArgs);
                        }
                        break;

                    case "IRpcZalbeRaCanvas.ZalbeRaUserListChangedEvent":
                        {
                            var eventArgs = parameters.ToObject<UserListChangedEventArgs>();
                            RaiseUserListChanged(eventArgs);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Events are raised synchronously inside the try. Exceptions thrown by event
                // subscribers are therefore caught and logged here as well, and never propagate to
                // the caller.
                Log.Error(Tag, $"OnNotificationReceived - Exception: [{e.Message}]");
            }
        }

        // Event Handling
        private void RaiseLayoutStatesChanged(StatesChangedEventArgs userLayout)
        {
            // The null-conditional invoke makes a notification with no subscribers a no-op.
            LayoutStatesChanged?.Invoke(this, userLayout);
        }

        private void RaiseCanvasStatus(CanvasStatusEventArgs statusArgs)
        {
            CanvasStatus?.Invoke(this, statusArgs);
        }

        private void RaiseCanvasRequest(CanvasRequestEventArgs eventArgs)
        {
            CanvasRequest?.Invoke(this, eventArgs);
        }

        private void RaiseUserListChanged(UserListChangedEventArgs eventArgs)
        {
            UserListChanged?.Invoke(this, eventArgs);
        }


        // ---- Request Messages ---
        public void SendConnectCanvas(CanvasConnectRequest request,
            Action<CanvasConnectRequest, CanvasConnectResponse> onSuccess,
            Action<CanvasConnectRequest, ErrorCodes, string, object> onError)

        {
            Log.Debug(Tag, $"SendConnectCanvas - start...");

            // This must happen before the request is issued. When the resulting
            // internal.ConnectCanvas JSON is intercepted, RaiseConnectCanvas reads
            // _pendingChannelId as the channel to report.
            _pendingChannelId = request.ChannelId;

            // The promise pairs the original request with its success and error callbacks, so the
            // serializer can deliver the typed reply or the error back with that request.
            var p = new ResponsePromise<CanvasConnectRequest, CanvasConnectResponse>(request, onSuccess, onError);
            // This internal method name is what FilterInternalMessage looks for. Changing it here
            // without changing the filter would send the request out as ordinary bytes.
            _serializer.Request("internal.ConnectCanvas", request, p);
        }

        public void SendDisconnectCanvas(CanvasDisconnectReq request,
            Action<CanvasDisconnectReq, CanvasDisconnectResp> onSuccess,
            Action<CanvasDisconnectReq, ErrorCodes, string, object> onError)

        {
            Log.Debug(Tag, $"SendDisconnectCanvas - start...");
            // No channel id is recorded here, because the disconnect interception uses the
            // existing ChannelId.
            var p = new ResponsePromise<CanvasDisconnectReq, CanvasDisconnectResp>(request, onSuccess, onError);
            // The name must match the internal.DisconnectCanvas case in FilterInternalMessage for
            // the request to become a SendDisconnect event.
            _serializer.Request("internal.DisconnectCanvas", request, p);

        }
        ///---- Consumer driven Calls

        public void SendUpdateSessionDelegationOption(UpdateSessionDelegationOptionRequest request, Action<UpdateSessionDelegationOptionRequest, CanvasUserResponse> onSuccess, Action<UpdateSessionDelegationOptionRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendUpdateSessionDelegationOption - start...");
            // The consumer calls below share this pattern. Each wraps its request and callbacks in
            // a typed promise and issues one IRpcZalbeRaCanvas method. None of those names matches
            // the internal filter, so they go out through SendMessage.
            var p = new ResponsePromise<UpdateSessionDelegationOptionRequest, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.UpdateSessionDelegationOption", request, p);
        }

        public void SendRespondToCanvasRequest(RespondToCanvasRequest request, Action<RespondToCanvasRequest, CanvasUserResponse> onSuccess, Action<RespondToCanvasRequest, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendRespondToCanvasRequest - start...");
            var p = new ResponsePromise<RespondToCanvasRequest, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.RespondToCanvasRequest", request, p);
        }

        public void SendRegisterCanvasUser(CanvasUserInfo request, Action<CanvasUserInfo, CanvasOperationResult> onSuccess, Action<CanvasUserInfo, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendRegisterCanvasUser - start...");
            // Registration's reply type is CanvasOperationResult, whereas most of these calls
            // expect CanvasUserResponse.
            var p = new ResponsePromise<CanvasUserInfo, CanvasOperationResult>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.RegisterCanvasUser", request, p);
        }

        public void SendDeregisterCanvasUser(DeRegisterCanvasUser request, Action<DeRegisterCanvasUser, CanvasUserResponse> onComplete, Action<DeRegisterCanvasUser, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendDeregisterCanvasUser - start...");
            // onComplete takes the success role in the promise, the same role onSuccess plays in
            // the other calls.
            var p = new ResponsePromise<DeRegisterCanvasUser, CanvasUserResponse>(request, onComplete, onError);
            _serializer.Request("IRpcZalbeRaCanvas.DeregisterCanvasUser", request, p);
        }

        public void SendGetZalbeRaInfo(CanvasGetZalbeRaInformation request, Action<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig> onSuccess, Action<CanvasGetZalbeRaInformation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendGetZalbeRaInfo - start...");
            var p = new ResponsePromise<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig>(request, onSuccess, onError);
            // The reply is deserialized as CanvasZalbeRaReceiverConfig rather than a user
            // response.
            _serializer.Request("IRpcZalbeRaCanvas.GetZalbeRaInformation", request, p);
        }
        
        public void SendPausePresentation(CanvasPausePresentation request, Action<CanvasPausePresentation, CanvasUserResponse> onSuccess, Action<CanvasPausePresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendPausePresentation - start...");
            var p = new ResponsePromise<CanvasPausePresentation, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.PausePresentation", request, p);
        }

        public void SendMutePresentation(CanvasMutePresentation request, Action<CanvasMutePresentation, CanvasUserResponse> onSuccess, Action<CanvasMutePresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendMutePresentation - start...");
            var p = new ResponsePromise<CanvasMutePresentation, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.MutePresentation", request, p);
        }

        public void SendUnMutePresentation(CanvasUnMutePresentation request, Action<CanvasUnMutePresentation, CanvasUserResponse> onSuccess, Action<CanvasUnMutePresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendUnMutePresentation - start...");
            var p = new ResponsePromise<CanvasUnMutePresentation, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.UnMutePresentation", request, p);
        }

        public void SendStartPresentation(CanvasStartPresentation request, Action<CanvasStartPresentation, CanvasUserResponse> onSuccess, Action<CanvasStartPresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendStartPresentation - start...");
            var p = new ResponsePromise<CanvasStartPresentation, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.StartPresentation", request, p);
        }

        public void SendStopPresentation(CanvasStopPresentation request, Action<CanvasStopPresentation, CanvasUserResponse> onSuccess, Action<CanvasStopPresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendStopPresentation - start...");
            var p = new ResponsePromise<CanvasStopPresentation, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.StopPresentation", request, p);
        }

        public void SendSwapPresentation(SwapPresentation request, Action<SwapPresentation, CanvasUserResponse> onSuccess, Action<SwapPresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendSwapPresentation - start...");
            var p = new ResponsePromise<SwapPresentation, CanvasUserResponse>(request, onSuccess, onError);
            // Swap has the same request-promise flow as the other presentation calls; only the
            // method name and request type differ.
            _serializer.Request("IRpcZalbeRaCanvas.SwapPresentation", request, p);
        }

        public void SendDisconnectCanvasUser(CanvasDisconnect request, Action<CanvasDisconnect, CanvasUserResponse> onSuccess, Action<CanvasDisconnect, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendDisconnectCanvasUser - start...");
            var p = new ResponsePromise<CanvasDisconnect, CanvasUserResponse>(request, onSuccess, onError);
            // IRpcZalbeRaCanvas.Disconnect is a remote call, distinct from
            // internal.DisconnectCanvas. It is not intercepted, so it raises no SendDisconnect
            // event.
            _serializer.Request("IRpcZalbeRaCanvas.Disconnect", request, p);
        }

        public void SendRenameCanvasUser(CanvasRenameCanvasUser request, Action<CanvasRenameCanvasUser, CanvasUserResponse> onSuccess, Action<CanvasRenameCanvasUser, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendRenameCanvasUser - start...");
            var p = new ResponsePromise<CanvasRenameCanvasUser, CanvasUserResponse>(request, onSuccess, onError);
            _serializer.Request("IRpcZalbeRaCanvas.RenameCanvasUser", request, p);
        }

        public void SendRequestCanvasLayoutChange(CanvasRequestCanvasLayoutChange request, Action<CanvasRequestCanvasLayoutChange, CanvasUserResponse> onSuccess, Action<CanvasRequestCanvasLayoutChange, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendRequestCanvasLayoutChange - start...");
            var p = new ResponsePromise<CanvasRequestCanvasLayoutChange, CanvasUserResponse>(request, onSuccess, onError);
            // The layout change is only requested here. Any resulting layout update arrives
            // separately through the LayoutStatesChanged notification path.
            _serializer.Request("IRpcZalbeRaCanvas.RequestCanvasLayoutChange", request, p);
        }

        public void SendSetFullScreen(CanvasSetFullScreenPresentation request, Action<CanvasSetFullScreenPresentation, CanvasUserResponse> onSuccess, Action<CanvasSetFullScreenPresentation, ErrorCodes, string, object> onError)
        {
            Log.Debug(Tag, $"SendRenameCanvasUser - start...");
            var p = new ResponsePromise<CanvasSetFullScreenPresentation, CanvasUserResponse>(request, onSuccess, onError);
            // As with the other consumer calls, success and error reach the caller only through
            // the callbacks wrapped in the promise.
            _serializer.Request("IRpcZalbeRaCanvas.SetFullScreenPresentation", request, p);
        }

 
    }
}
