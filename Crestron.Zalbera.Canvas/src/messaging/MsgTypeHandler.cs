/*
 * Bridges a channel transport to a JSON-RPC serializer for one message type. Inbound UTF-8 bytes,
 * and the channel's connect and disconnect events, all end up as JSON passed to the serializer's
 * Inbound method; the lifecycle events arrive there as built response messages. The serializer
 * hands received notifications and requests back to the derived class and passes outgoing JSON to
 * RaiseOutboundMessage. Initialize must run before any channel callback, because every inbound
 * path uses the serializer it creates; otherwise those calls throw inside their try blocks and
 * only log an error. The nested promise classes turn the serializer's untyped response callbacks
 * into typed success and failure delegates.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Canvas.messaging.error;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Canvas.serialization;
using JsonSerializer = Crestron.Zalbera.Canvas.serialization.JsonSerializer;

namespace Crestron.Zalbera.Canvas.messaging
{
    /// <summary>
    /// Derived classes supply the message type, the three send events, outbound delivery, and
    /// handling of inbound notifications and requests.
    /// </summary>
    internal abstract class MsgTypeHandler : IZalbeRaMessageHandler
    {
        /// <summary>
        /// Backing flag for IsConnected; Connected sets it and Disconnected clears it.
        /// </summary>
        protected bool _isChannelConnected;

        protected JsonSerializer _serializer;

        /// <summary>
        /// Reused for every connect outcome: the constructor stamps the version, and each lifecycle
        /// event replaces only Result before serializing it.
        /// </summary>
        protected Crestron.Zalbera.Canvas.serialization.JsonSerializer.JsonResponseMessage _connectResponse;

        /// <summary>
        /// Channel ID of a connect attempt whose outcome is still awaited. Both lifecycle methods
        /// reset it to empty, and Disconnected compares against it to tell a failed connect from an
        /// ordinary close.
        /// </summary>
        protected string _pendingChannelId;

        protected JsonSerializer.JsonResponseMessage _disconnectResponse;

        public abstract event Action<string, uint, byte[]> SendMessage;

        public abstract event Action<string, uint> SendConnect;

        public abstract event Action<string, uint> SendDisconnect;

        /// <summary>
        /// Logging category passed to every log call in this class.
        /// </summary>
        protected string Tag = "am.controllers.canvas.jsonRpc.msg";

        public abstract AmMessageType MessageType { get; }
        /// <summary>
        /// Set only by Connected; Disconnected leaves the last ID in place.
        /// </summary>
        public string ChannelId { get; protected set; }
        /// <summary>
        /// The public setter lets outside code overwrite the flag without any channel event.
        /// </summary>
        public bool IsConnected
        {
            get { return this._isChannelConnected; }
            set { this._isChannelConnected = value; }
        }

        /// <summary>
        /// Stamps both reusable responses with the JSON-RPC version once, so later code never has
        /// to set it again.
        /// </summary>
        public MsgTypeHandler()
        {
            this._connectResponse = new JsonSerializer.JsonResponseMessage
                                        {
                                            JsonRpc = JsonSerializer.JsonRpcVersion
                                        };

            this._disconnectResponse = new JsonSerializer.JsonResponseMessage
                                           {
                                               JsonRpc = JsonSerializer.JsonRpcVersion
                                           };
        }

        /// <summary>
        /// Builds the serializer with a 15-second TimeSpan and wires its three events. Overrides
        /// should call this base method so the serializer exists.
        /// </summary>
        public virtual void Initialize()
        {
            this._serializer = new JsonSerializer(TimeSpan.FromSeconds(15));
            this._serializer.NotificationReceived += this.OnNotificationReceived;
            this._serializer.RequestReceived += this.OnRequestReceived;
            // The serializer argument is dropped; only the JSON text reaches the derived class.
            this._serializer.OutboundMessage +=
                (serializer, json) => this.RaiseOutboundMessage(json);
        }

        protected abstract void OnNotificationReceived(JsonSerializer serializer, string method, JToken parameters);
        protected abstract void OnRequestReceived(JsonSerializer serializer, string method, JToken parameters, JsonSerializer.IResponse response);

        #region IZalbeRaMessageHandler

        /// <summary>
        /// Records the channel as connected and feeds a success connect response into the
        /// serializer.
        /// </summary>
        public virtual void Connected(string channelId)
        {
            Crestron.Zalbera.Common.Impl.Logger.Log.Debug(Tag,
                                           $"Connected - received for channel ID: [{channelId}]");

            // A mismatch is only logged; the pending ID is still cleared and the new ID is still
            // adopted.
            if (this._pendingChannelId != channelId)
            {
                Crestron.Zalbera.Common.Impl.Logger.Log.Error(Tag,
                                               $"Connected - received channel ID does not match pending connect channel ID of [{this._pendingChannelId}]");
            }

            this._pendingChannelId = string.Empty;
            this.ChannelId = channelId;
            this._isChannelConnected = true;

            try
            {
                // Result is filled with a success payload whose reason text is "success".
                this._connectResponse.Result = new CanvasConnectResponse
                                                   {
                                                       ChannelId = channelId,
                                                       Connected = true,
                                                       Reason = "success"
                                                   };

                Crestron.Zalbera.Common.Impl.Logger.Log.Debug(
                                               Tag,
                                               $"Connected - forwarding inbound connect response for channel ID: [{channelId}] to serializer");

                // Passing the response to Inbound makes the serializer process it like any message
                // received from the peer. Null properties are omitted, the custom contract
                // resolver is used, and nesting is capped at depth 128.
                this._serializer.Inbound(
                    JsonConvert.SerializeObject(
                        this._connectResponse,
                        Formatting.Indented,
                        new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore,
                                ContractResolver = new JsonRequirePropertyResolver(),
                                MaxDepth = 128
                            }));
            }
            catch (Exception x)
            {
                Crestron.Zalbera.Common.Impl.Logger.Log.Error(Tag,
                                               $"Connected - Exception: [{x.Message}]");
            }
        }

        /// <summary>
        /// Chooses which response to synthesize. Example: with pending "ch1", Disconnected("ch1",
        /// false, "refused") sends a connect response with Connected=false and Reason "refused".
        /// Disconnected("ch2", true, "bye") instead sends a disconnect response with
        /// ClosedCleanly=true.
        /// </summary>
        public virtual void Disconnected(string channelId, bool closedCleanly, string reason)
        {
            Crestron.Zalbera.Common.Impl.Logger.Log.Debug(
                Tag,
                $"Disconnected - received for channel ID: [{channelId}]  |  closed cleanly: '{closedCleanly.ToString()}'  |  reason: [{reason}]");

            try
            {
                // Cleared before branching, so IsConnected reads false even if building or
                // forwarding the response throws.
                this._isChannelConnected = false;

                // Because of the empty check, a disconnect that arrives while no attempt is
                // pending always takes the else branch.
                if (!string.IsNullOrEmpty(this._pendingChannelId) &&
                    this._pendingChannelId == channelId)
                {
                    this._pendingChannelId = string.Empty;

                    Crestron.Zalbera.Common.Impl.Logger.Log.Error(Tag,
                                                   $"Disconnected - Disconnect due to failure on connection attempt");

                    this._connectResponse.Result = new CanvasConnectResponse
                                                       {
                                                           ChannelId = channelId,
                                                           Connected = false,
                                                           Reason = reason
                                                       };

                    Crestron.Zalbera.Common.Impl.Logger.Log.Debug(
                                                   Tag,
                                                   $"Disconnected - forwarding inbound connect response for channel ID: [{channelId}] to serializer");

                    this._serializer.Inbound(
                        JsonConvert.SerializeObject(
                            this._connectResponse,
                            Formatting.Indented,
                            new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    ContractResolver = new JsonRequirePropertyResolver(),
                                    MaxDepth = 128
                                }));
                }
                else
                {
                    // Also cleared here, so a disconnect for another channel abandons any pending
                    // attempt.
                    this._pendingChannelId = string.Empty;

                    // Result carries the clean-close flag and reason of a channel that had been
                    // open.
                    this._disconnectResponse.Result = new CanvasDisconnectResp
                                                          {
                                                              ChannelId = channelId,
                                                              ClosedCleanly =
                                                                  closedCleanly,
                                                              Reason = reason
                                                          };

                    Crestron.Zalbera.Common.Impl.Logger.Log.Debug(
                                                   Tag,
                                                   $"Disconnected - forwarding inbound connect response for channel ID: [{channelId}] to serializer");

                    this._serializer.Inbound(
                        JsonConvert.SerializeObject(
                            this._disconnectResponse,
                            Formatting.Indented,
                            new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    ContractResolver = new JsonRequirePropertyResolver(),
                                    MaxDepth = 128
                                }));
                }
            }
            catch (Exception x)
            {
                Crestron.Zalbera.Common.Impl.Logger.Log.Error(Tag,
                                               $"Disconnected - Exception: [{x.Message}]");
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and hands the text to the serializer. Null bytes make
        /// GetString throw; that exception, like a serializer failure, is caught and logged rather
        /// than propagated.
        /// </summary>
        public virtual void ReceiveInboundMessage(byte[] bytes)
        {
            try
            {
                var json = Encoding.UTF8.GetString(bytes);

                this._serializer.Inbound(json);
            }
            catch (Exception x)
            {
                Crestron.Zalbera.Common.Impl.Logger.Log.Error(Tag,
                                               $"ReceiveInboundMessage - Exception: [{x.Message}]");
            }
        }
        #endregion IZalbeRaMessageHandler

        /// <summary>
        /// Receives every JSON string the serializer wants sent; implementations deliver it through
        /// their own events.
        /// </summary>
        protected abstract void RaiseOutboundMessage(string json);

        /// <summary>
        /// Turns error data into a typed object for the two authorization error codes. Example:
        /// AuthorizationRequired with a data token yields an AuthorizationRequired instance. Any
        /// other code, or null data, yields null.
        /// </summary>
        protected static object ToError(ErrorCodes code, JToken data)
        {
            if (data is null)
                return null;

            switch (code)
            {
                case ErrorCodes.AuthorizationRequired:
                case ErrorCodes.UserAuthorizationRequired:
                    return data.ToObject<AuthorizationRequired>();
            }
            return null;
        }

        /// <summary>
        /// Reports completion of a request whose reply carries no needed value. Success passes back
        /// the original request and ignores the result token; failure passes the request with the
        /// code, the message and the converted error data.
        /// </summary>
        protected class SetPropertyPromise<TRequest> : JsonSerializer.IResponsePromise
        {
            private readonly TRequest _request;

            private readonly Action<TRequest> _onSuccess;
            private readonly Action<TRequest, ErrorCodes, string, object> _onError;

            /// <summary>
            /// Either callback may be null, and the invoke sites then skip it.
            /// </summary>
            internal SetPropertyPromise(TRequest request, Action<TRequest> success, Action<TRequest, ErrorCodes, string, object> failure)
            {
                this._request = request;
                this._onSuccess = success;
                this._onError = failure;
            }

            private void Succeeded()
            {
                this._onSuccess?.Invoke(this._request);
            }

            private void Failed(ErrorCodes code, string message, object data)
            {
                this._onError?.Invoke(this._request, code, message, data);
            }

            /// <summary>
            /// Interface entry point; the method name, the parameters and the result are all
            /// ignored.
            /// </summary>
            public void Succeeded(string method, object parameters, JToken result)
            {
                this.Succeeded();
            }

            /// <summary>
            /// The error token goes through ToError, so the callback sees null unless the code is
            /// an authorization error.
            /// </summary>
            public void Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
            {
                this.Failed(code, message, ToError(code, data));
            }
        }

        /// <summary>
        /// Delivers a typed reply without the originating request.
        /// </summary>
        protected class GetPropertyPromise<TResponse> : JsonSerializer.IResponsePromise
        {
            private readonly Action<TResponse> _onSuccess;
            private readonly Action<ErrorCodes, string, object> _onError;

            internal GetPropertyPromise(Action<TResponse> success, Action<ErrorCodes, string, object> failure)
            {
                this._onSuccess = success;
                this._onError = failure;
            }

            private void Succeeded(TResponse result)
            {
                this._onSuccess?.Invoke(result);
            }

            private void Failed(ErrorCodes code, string message, object data)
            {
                this._onError?.Invoke(code, message, data);
            }

            public void Succeeded(string method, object parameters, JToken result)
            {
                // A null result token gives default(TResponse), e.g. null for a class or 0 for an
                // int; otherwise the token is converted with ToObject.
                this.Succeeded(result is null ? default(TResponse) : result.ToObject<TResponse>());
            }

            public void Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
            {
                this.Failed(code, message, ToError(code, data));
            }
        }

        /// <summary>
        /// Pairs the original request with the typed reply, so one callback can correlate the two.
        /// </summary>
        protected class ResponsePromise<TRequest, TResponse> :
            JsonSerializer.IResponsePromise
        {
            private readonly TRequest _request;

            private readonly Action<TRequest, TResponse> _onSuccess;
            private readonly Action<TRequest, ErrorCodes, string, object> _onError;

            internal ResponsePromise(TRequest request, Action<TRequest, TResponse> success, Action<TRequest, ErrorCodes, string, object> failure)
            {
                this._request = request;
                this._onSuccess = success;
                this._onError = failure;
            }

            private void Succeeded(TResponse result)
            {
                this._onSuccess?.Invoke(this._request, result);
            }

            private void Failed(ErrorCodes code, string message, object data)
            {
                this._onError?.Invoke(this._request, code, message, data);
            }

            public void Succeeded(string method, object parameters, JToken result)
            {
                // Converts the result the same way as GetPropertyPromise, so a null token becomes
                // default(TResponse).
                this.Succeeded(result is null ? default(TResponse) : result.ToObject<TResponse>());
            }

            public void Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
            {
                // As in the other promises, only authorization errors carry converted data to the
                // callback.
                this.Failed(code, message, ToError(code, data));
            }
        }
    }
}
