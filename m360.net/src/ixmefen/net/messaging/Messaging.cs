/*
 * Translates between a typed session API and named JSON messages, with a JsonSerializer handling
 * the wire format and the matching of replies to requests. Outbound calls either send a
 * notification or send a request together with a promise object that later turns the reply into
 * typed success or error callbacks. Every JSON text the serializer produces leaves through the
 * OutboundMessage event, and the host must transmit it. Incoming text goes through Inbound, and
 * the serializer reports it back as a notification or a request. Those are dispatched by
 * lowercased method name to typed events, and requests arrive wrapped in Response or Property
 * objects that subscribers answer.
 */
using System;
using Newtonsoft.Json.Linq;
using static m360.net.M360Tx;
using m360.net.messaging.data;
using m360.net.messaging.error;
using m360.net.messaging.receiver;
using m360.net.messaging.sender;
using m360.net.messaging.session;
using m360.net.serialization;

namespace m360.net.messaging
{
    internal class Messaging
    {
      /// <summary>
      /// Method names used on the wire, nested by their dotted segments, for example
      /// Session.Video.Resolution.Remote.Get is session.video.resolution.remote.get; every value is
      /// lowercase, which the lowercased dispatch in OnRequestReceived and OnNotificationReceived
      /// depends on.
      /// </summary>
      private static class Messages
      {
        internal static class Session
        {
          internal const string Connect = "session.connect";
          internal const string Transport = "session.transport";
          internal const string Heartbeat = "session.heartbeat";
          /// <summary>
          /// Serves both directions: TextMessage sends it, and OnNotificationReceived matches it to
          /// raise TextMessageReceived.
          /// </summary>
          internal const string Message = "session.text-message";

          internal static class Username
          {
            /// <summary>
            /// Matched as an incoming request and answered through a Property&lt;string&gt;, while
            /// Event below is what Username sends out.
            /// </summary>
            public const string Get = "session.username.get";
            public const string Event = "session.username.event";
          }

          internal static class Status
          {
            internal static class Streaming
            {
              /// <summary>
              /// IsPaused picks between Paused and Unpaused; the state is carried by the name
              /// alone, with null parameters.
              /// </summary>
              public const string Paused = "session.status.streaming.paused";
              public const string Unpaused = "session.status.streaming.unpaused";
            }
          }

          internal static class ScreenPosition
          {
            public const string Set = "session.screen-position.set";
            public const string Get = "session.screen-position.get";
            public const string Event = "session.screen-position.event";
          }

          internal static class RemoteView
          {
            public const string Set = "session.remote-view.set";
            public const string Get = "session.remote-view.get";
            public const string Event = "session.remote-view.event";
          }

          internal static class Video
          {
            internal static class Resolution
            {
              internal static class Remote
              {
                public const string Get = "session.video.resolution.remote.get";
                public const string Set = "session.video.resolution.remote.set";
                public const string Event = "session.video.resolution.remote.event";
              }

              internal static class Source
              {
                public const string Get = "session.video.resolution.source.get";
                public const string Set = "session.video.resolution.source.set";
                public const string Event = "session.video.resolution.source.event";
              }
            }

            internal static class Source
            {
              public const string Event = "session.video.source.event";
            }
          }

          internal static class Audio
          {
            internal static class Mute
            {
              public const string Set = "session.audio.mute.set";
              public const string Get = "session.audio.mute.get";
              public const string Event = "session.audio.mute.event";
            }

            internal static class Volume
            {
              /// <summary>
              /// Both Volume overloads send this same method and differ only in how they report the
              /// reply.
              /// </summary>
              public const string Set = "session.audio.volume.set";
              public const string Get = "session.audio.volume.get";
              public const string Event = "session.audio.volume.event";
            }
          }
        }

        internal static class Receiver
        {
          internal static class Properties
          {
            internal const string Get = "receiver.properties.get";
            internal const string Event = "receiver.properties.event";

            internal static class Video
            {
              public const string Event = "receiver.properties.video.event";

              internal static class Resolution
              {
                internal const string Event = "receiver.properties.video.resolution.event";
              }
            }

            internal static class Audio
            {
              public const string Event = "receiver.properties.audio.event";

              internal static class Volume
              {
                public const string Get = "receiver.properties.audio.volume.get";
                public const string Event = "receiver.properties.audio.volume.event";
              }
            }

            internal static class RemoteView
            {
              public const string Event = "receiver.properties.remote-view.event";
            }

            internal static class ScreenPosition
            {
              public const string Event = "receiver.properties.screen-position.event";
            }

            internal static class Projection
            {
              public const string Event = "receiver.properties.projection.event";
            }

            internal static class Capabilities
            {
              public const string Event = "receiver.properties.capabilities.event";
            }

            internal static class Diagnostics
            {
              internal static class Overlays
              {
                /// <summary>
                /// The wire name leaves out the properties segment its nesting suggests, adds a ui
                /// segment and has no set suffix, so match on the string, not the path.
                /// </summary>
                public const string Set = "receiver.diagnostics.ui.overlays";
              }
            }
          }
        }
      }


      /// <summary>
      /// Owns request timing, reply matching and JSON framing; this class only picks method names
      /// and converts payloads.
      /// </summary>
      private readonly JsonSerializer _serializer;

      /// <summary>
      /// Subscribes before any traffic can flow, so inbound requests and notifications and all
      /// outbound JSON reach this instance from the first message; the lambda drops the serializer
      /// argument and re-raises with this object as sender.
      /// </summary>
      public Messaging(TimeSpan timeout) {
        _serializer = new JsonSerializer(timeout);
        _serializer.NotificationReceived += OnNotificationReceived;
        _serializer.RequestReceived += OnRequestReceived;
        _serializer.OutboundMessage += (serializer, json) => RaiseOutbound(json);
      }

      #region Properties

      /// <summary>
      /// Passes straight through to the serializer, so a change applies to whatever the serializer
      /// times from then on.
      /// </summary>
      public TimeSpan Timeout {
        get { return _serializer.Timeout; }
        set { _serializer.Timeout = value; }
      }

      #endregion

      #region Events

      /// <summary>
      /// Receives every JSON text to transmit; with no subscriber the text is discarded silently.
      /// </summary>
      public event Action<Messaging, string> OutboundMessage;
      /// <summary>
      /// Subscribers get a Response wrapper and must call Success or Error on it to answer the
      /// peer.
      /// </summary>
      public event Action<Response<TransportCommandRequest, TransportCommandResponse>> TransportCommandRequested;
      public event Action<Property<string>> UsernameRequested;
      public event Action<Response<SessionHeartbeatRequest, SessionHeartbeatResponse>> HeartbeatRequested;

      public event Action<ReceiverProperties> ReceiverPropertiesChanged;
      public event Action<ReceiverResolution> ReceiverResolutionChanged;
      public event Action<ReceiverAudioVolume> ReceiverVolumePropertiesChanged;
      public event Action<bool> ReceiverRemoteViewSupportChanged;
      public event Action<bool> ReceiverScreenPositionSupportChanged;
      public event Action<ReceiverProjectionStatus> ReceiverProjectionStatusUpdate;

      public event Action<string> TextMessageReceived;

      public event Action<float> SessionVolumeChanged;
      public event Action<bool> SessionMuteChanged;

      #endregion

      #region Public Functions

      /// <summary>
      /// Passed on to the serializer so it can deal with its outstanding requests once the link is
      /// gone.
      /// </summary>
      public void Disconnected() {
        _serializer.Disconnected();
      }

      /// <summary>
      /// Decodes the bytes as UTF-8 before the text path; the bytes must therefore hold one whole
      /// UTF-8 message.
      /// </summary>
      public void Inbound(byte[] data) {
        Inbound(System.Text.Encoding.UTF8.GetString(data));
      }

      public void Inbound(string message) {
        _serializer.Inbound(message);
      }

      /// <summary>
      /// Exceptions from sending are swallowed here, so a failed username notification never
      /// reaches the caller.
      /// </summary>
      public void Username(string username) {
        try {
          _serializer.Notification(Messages.Session.Username.Event, username);
        }
        catch (Exception) {
          /* ignored */
        }
      }

      /// <summary>
      /// Also swallows send exceptions; the parameters are null because the method name carries the
      /// state.
      /// </summary>
      public void IsPaused(bool paused) {
        try {
          _serializer.Notification(
            paused ? Messages.Session.Status.Streaming.Paused : Messages.Session.Status.Streaming.Unpaused, null);
        }
        catch (Exception) {
          /* ignored */
        }
      }

      /// <summary>
      /// Unlike Username and IsPaused, exceptions from the serializer propagate to the caller here.
      /// </summary>
      public void TextMessage(string message) {
        _serializer.Notification(Messages.Session.Message, message);
      }

      public void VideoSource(SenderVideoSource source) {
        _serializer.Notification(Messages.Session.Video.Source.Event, source);
      }

      /// <summary>
      /// The promise keeps the requested level, so onSuccess gets (requested, value from the reply)
      /// and onError gets the requested level plus the error code, message and typed error data.
      /// </summary>
      public void Volume(float request, Action<float, float> onSuccess, Action<float, ErrorCodes, string, object> onError) {
        ResponsePromise<float, float> promise = new ResponsePromise<float, float>(request, onSuccess, onError);
        _serializer.Request(Messages.Session.Audio.Volume.Set, request, promise);
      }
      
      public void Mute(bool request, Action<bool, bool> onSuccess, Action<bool, ErrorCodes, string, object> onError) {
        ResponsePromise<bool, bool> promise = new ResponsePromise<bool, bool>(request, onSuccess, onError);
        _serializer.Request(Messages.Session.Audio.Mute.Set, request, promise);
      }

      /// <summary>
      /// Success hands back the original request with the reply deserialized into
      /// SessionConnectResponse; a reply with no result gives null.
      /// </summary>
      public void Connect(SessionConnectRequest request, Action<SessionConnectRequest, SessionConnectResponse> onSuccess, Action<SessionConnectRequest, ErrorCodes, string, object> onError) {
        ResponsePromise<SessionConnectRequest, SessionConnectResponse> promise = new ResponsePromise<SessionConnectRequest, SessionConnectResponse>(request, onSuccess, onError);
        _serializer.Request(Messages.Session.Connect, request, promise);
      }

      public void Heartbeat(SessionHeartbeatRequest request, Action<SessionHeartbeatRequest, SessionHeartbeatResponse> onSuccess, Action<SessionHeartbeatRequest, ErrorCodes, string, object> onError) {
        ResponsePromise<SessionHeartbeatRequest, SessionHeartbeatResponse> promise = new ResponsePromise<SessionHeartbeatRequest, SessionHeartbeatResponse>(request, onSuccess, onError);
        _serializer.Request(Messages.Session.Heartbeat, request, promise);
      }

      /// <summary>
      /// SetPropertyPromise ignores the reply's body, so onSuccess only gets back the position that
      /// was sent.
      /// </summary>
      public void ScreenPosition(ScreenPosition position, Action<ScreenPosition> onSuccess, Action<ScreenPosition, ErrorCodes, string, object> onError) {
        SetPropertyPromise<ScreenPosition> promise = new SetPropertyPromise<ScreenPosition>(position, onSuccess, onError);
        _serializer.Request(Messages.Session.ScreenPosition.Set, position, promise);
      }

      /// <summary>
      /// Chosen over the other Volume overload by the onSuccess delegate type: Action&lt;float&gt;
      /// here, Action&lt;float, float&gt; there.
      /// </summary>
      public void Volume(float volume, Action<float> onSuccess, Action<float, ErrorCodes, string, object> onError) {
        SetPropertyPromise<float> promise = new SetPropertyPromise<float>(volume, onSuccess, onError);
        _serializer.Request(Messages.Session.Audio.Volume.Set, volume, promise);
      }

      #endregion

      #region Functions

      /// <summary>
      /// Copies the delegate into a local first, so an unsubscribe between the null check and the
      /// call cannot turn it null.
      /// </summary>
      private void RaiseOutbound(string json) {
        var outbound = OutboundMessage;
        if (outbound == null)
          return;

        outbound(this, json);
      }

      /// <summary>
      /// With no subscriber the method returns and this class never answers the request.
      /// </summary>
      private void RaiseHeartbeatRequest(JToken input, JsonSerializer.IResponse serializer) {
        Action<Response<SessionHeartbeatRequest, SessionHeartbeatResponse>> request = HeartbeatRequested;
        if (request == null)
          return;

        var response = new Response<SessionHeartbeatRequest, SessionHeartbeatResponse>(input, serializer);
        request(response);
      }

      private void RaiseTransportCommandRequest(JToken input, JsonSerializer.IResponse serializer) {
        Action<Response<TransportCommandRequest, TransportCommandResponse>> request = TransportCommandRequested;
        if (request == null)
          return;

        var response = new Response<TransportCommandRequest, TransportCommandResponse>(input, serializer);
        request(response);
      }

      /// <summary>
      /// Takes no parameters, because a username get carries nothing to deserialize.
      /// </summary>
      private void RaiseUsernameRequest(JsonSerializer.IResponse serializer) {
        Action<Property<string>> request = UsernameRequested;
        if (request == null)
          return;

        var response = new Property<string>(serializer);
        request(response);
      }

      /// <summary>
      /// Deserializes only when someone is subscribed; input.ToObject&lt;T&gt; turns the JSON into
      /// T, for example a JSON true into true for the bool events.
      /// </summary>
      private static void RaiseNotification<T>(Action<T> handler, JToken input) {
        if (handler == null)
          return;

        T data = input.ToObject<T>();
        handler(data);
      }

      private void RaiseReceiverPropertiesChanged(JToken input) {
        RaiseNotification(ReceiverPropertiesChanged, input);
      }

      private void RaiseReceiverResolutionChanged(JToken input) {
        RaiseNotification(ReceiverResolutionChanged, input);
      }

      private void RaiseReceiverRemoteViewSupportChanged(JToken input) {
        RaiseNotification(ReceiverRemoteViewSupportChanged, input);
      }
      
      private void RaiseReceiverScreenPositionSupportChanged(JToken input) {
        RaiseNotification(ReceiverScreenPositionSupportChanged, input);
      }

      private void RaiseReceiverProjectionStatusUpdate(JToken input) {
        RaiseNotification(ReceiverProjectionStatusUpdate, input);
      }

      private void RaiseReceiverVolumePropertiesChanged(JToken input) {
        RaiseNotification(ReceiverVolumePropertiesChanged, input);
      }

      private void RaiseSessionMessageReceived(JToken input) {
        RaiseNotification(TextMessageReceived, input);
      }

      private void RaiseSessionVolumeChanged(JToken input) {
        RaiseNotification(SessionVolumeChanged, input);
      }

      private void RaiseSessionMuteChanged(JToken input) {
        RaiseNotification(SessionMuteChanged, input);
      }

      #endregion

      #region Serializer Events

      /// <summary>
      /// Lowercases the method name so that for example Session.Heartbeat in mixed case still
      /// matches; only three request names are handled, and any other falls through with nothing
      /// raised and no reply made here.
      /// </summary>
      private void OnRequestReceived(JsonSerializer serializer, string method, JToken parameters, JsonSerializer.IResponse response) {
        var messageType = method.ToLower();

        switch (messageType) {
          case Messages.Session.Username.Get:
            RaiseUsernameRequest(response);
            break;

          case Messages.Session.Transport:
            RaiseTransportCommandRequest(parameters, response);
            break;

          case Messages.Session.Heartbeat:
            RaiseHeartbeatRequest(parameters, response);
            break;
        }
      }

      /// <summary>
      /// Nine notification names are dispatched; others, such as receiver.properties.video.event,
      /// fall through and are dropped.
      /// </summary>
      private void OnNotificationReceived(JsonSerializer serializer, string method, JToken parameters) {
        var messageType = method.ToLower();

        switch (messageType) {
          case Messages.Receiver.Properties.Event:
            RaiseReceiverPropertiesChanged(parameters);
            break;

          case Messages.Session.Message:
            RaiseSessionMessageReceived(parameters);
            break;

          case Messages.Session.Audio.Volume.Event:
            RaiseSessionVolumeChanged(parameters);
            break;

          case Messages.Session.Audio.Mute.Event:
            RaiseSessionMuteChanged(parameters);
            break;

          case Messages.Receiver.Properties.Video.Resolution.Event:
            RaiseReceiverResolutionChanged(parameters);
            break;

          case Messages.Receiver.Properties.RemoteView.Event:
            RaiseReceiverRemoteViewSupportChanged(parameters);
            break;

          case Messages.Receiver.Properties.ScreenPosition.Event:
            RaiseReceiverScreenPositionSupportChanged(parameters);
            break;

          case Messages.Receiver.Properties.Projection.Event:
            RaiseReceiverProjectionStatusUpdate(parameters);
            break;

          case Messages.Receiver.Properties.Audio.Volume.Event:
            RaiseReceiverVolumePropertiesChanged(parameters);
            break;
        }
      }

      #endregion

      #region Errors

      /// <summary>
      /// Gives typed error data only for the two authorization-required codes, as an
      /// AuthorizationRequired object; any other code, or null data, gives null.
      /// </summary>
      private static object ToError(ErrorCodes code, JToken data) {
        if (data == null)
          return null;

        switch (code) {
          case ErrorCodes.ClientAuthorizationRequired:
          case ErrorCodes.ClientBearerAuthorizationRequired:
            return data.ToObject<AuthorizationRequired>();
        }

        // unknown

        return null;
      }

      #endregion

      /// <summary>
      /// Answer handle for a get request without parameters: Success sends the value, and either
      /// Error overload sends a failure, the first with no data.
      /// </summary>
      public class Property<TProperty> {
          private readonly JsonSerializer.IResponse _response;

          internal Property(JsonSerializer.IResponse response) {
            _response = response;
          }

          #region Functions

          public void Success(TProperty result) {
            _response.Success(result);
          }

          public void Error(ErrorCodes code, string message) {
            _response.Error(code, message, null);
          }

          public void Error<T>(ErrorCodes code, string message, T error) {
            _response.Error(code, message, error);
          }

          #endregion
        }

      /// <summary>
      /// Shared base for incoming requests; it holds the serializer's reply handle so derived
      /// classes only add a typed Success.
      /// </summary>
      public abstract class Response {
        internal readonly JsonSerializer.IResponse Serializer;

        internal Response(JsonSerializer.IResponse response) {
          Serializer = response;
        }

        #region Functions

        public void Error(ErrorCodes code, string message) {
          Serializer.Error(code, message, null);
        }

        public void Error<T>(ErrorCodes code, string message, T error) {
          Serializer.Error(code, message, error);
        }

        #endregion
      }

      /// <summary>
      /// For requests that take typed parameters but reply with no result; Success sends null.
      /// </summary>
      public class Response<TRequest> : Response {
        public readonly TRequest Request;

        internal Response(JToken request, JsonSerializer.IResponse response) : base(response) {
          // A request with no parameters yields default(TRequest) rather than a deserialization
          // attempt.
          Request = request == null ? default(TRequest) : request.ToObject<TRequest>();
        }

        #region Functions

        public void Success() {
          Serializer.Success(null);
        }

        #endregion
      }

      /// <summary>
      /// For requests whose reply carries a typed result; the parameters are deserialized once,
      /// when the wrapper is built.
      /// </summary>
      public class Response<TRequest, TResponse> : Response {
        public readonly TRequest Request;

        internal Response(JToken request, JsonSerializer.IResponse response) : base(response) {
          Request = request == null ? default(TRequest) : request.ToObject<TRequest>();
        }

        #region Functions

        public void Success(TResponse result) {
          Serializer.Success(result);
        }

        #endregion
      }

      /// <summary>
      /// Adapts a set request's reply to callbacks that receive only the value originally sent;
      /// missing callbacks are skipped.
      /// </summary>
      private class SetPropertyPromise<TRequest> : JsonSerializer.IResponsePromise {
        private readonly TRequest _request;
        private readonly Action<TRequest> _onSuccess;
        private readonly Action<TRequest, ErrorCodes, string, object> _onError;

        internal SetPropertyPromise(TRequest request, Action<TRequest> success, Action<TRequest, ErrorCodes, string, object> failure) {
          _request = request;
          _onSuccess = success;
          _onError = failure;
        }

        #region Functions

        private void Succeeded() {
          if (_onSuccess != null) {
            _onSuccess(_request);
          }
        }

        private void Failed(ErrorCodes code, string message, object data) {
          if (_onError != null) {
            _onError(_request, code, message, data);
          }
        }

        #endregion

        #region JsonSerializer.IResponsePromise Interface

        /// <summary>
        /// The reply's result token is not read, so whatever the peer returns on success is
        /// ignored.
        /// </summary>
        void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result) {
          Succeeded();
        }

        void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data) {
          // ToError first turns the error data into a typed object where the code is known,
          // otherwise null.
          Failed(code, message, ToError(code, data));
        }

        #endregion
      }

      /// <summary>
      /// Adapts a get request's reply: no request value is kept, and the callbacks get only the
      /// result or the error.
      /// </summary>
      private class GetPropertyPromise<TResponse> : JsonSerializer.IResponsePromise {
        private readonly Action<TResponse> _onSuccess;
        private readonly Action<ErrorCodes, string, object> _onError;

        internal GetPropertyPromise(Action<TResponse> success, Action<ErrorCodes, string, object> failure) {
          _onSuccess = success;
          _onError = failure;
        }

        #region Functions

        private void Succeeded(TResponse result) {
          if (_onSuccess != null) {
            _onSuccess(result);
          }
        }

        private void Failed(ErrorCodes code, string message, object data) {
          if (_onError != null) {
            _onError(code, message, data);
          }
        }

        #endregion

        #region JsonSerializer.IResponsePromise Interface

        void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result) {
          // A missing result gives default(TResponse), for example 0 for float or null for a
          // class.
          Succeeded(result == null ? default(TResponse) : result.ToObject<TResponse>());
        }

        void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data) {
          Failed(code, message, ToError(code, data));
        }

        #endregion
      }

      /// <summary>
      /// Adapts a request and reply pair, handing both the original request and the typed result to
      /// the callbacks.
      /// </summary>
      private class ResponsePromise<TRequest, TResponse> : JsonSerializer.IResponsePromise {
        private readonly TRequest _request;
        private readonly Action<TRequest,TResponse> _onSuccess;
        private readonly Action<TRequest,ErrorCodes,string,object> _onError;

        internal ResponsePromise(TRequest request, Action<TRequest, TResponse> success, Action<TRequest, ErrorCodes, string, object> failure) {
          _request = request;
          _onSuccess = success;
          _onError = failure;
        }

        #region Functions

        private void Succeeded(TResponse result) {
          if (_onSuccess != null) {
            _onSuccess(_request, result);
          }
        }

        private void Failed(ErrorCodes code, string message, object data) {
          if (_onError != null) {
            _onError(_request, code, message, data);
          }
        }

        #endregion

        #region JsonSerializer.IResponsePromise Interface

        void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result) {
          // Deserializes the result token with ToObject; a null token gives default(TResponse)
          // instead.
          Succeeded(result == null ? default(TResponse) : result.ToObject<TResponse>());
        }

        void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data) {
          Failed(code, message, ToError(code, data));
        }

        #endregion
      }
    }
}
