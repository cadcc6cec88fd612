using System;
using System.Text;

using CSharp.Toolkit.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.serialization;

namespace zalbera.controllers.canvas.messaging
{
	/// <summary>
	/// Provide canvas messaging handler to serialize all incoming/outgoing messages to/from
	/// the Canvas mobile app
	/// </summary>
	internal class AmCanvasJsonMsgHandler: IZalbeRaMessageHandler
	{
		private const string Tag = "am.controllers.canvas.jsonRpc.msg";
		
		/// <summary>
		/// Defines the message type, JSON-RPC for this canvas message handler
		/// </summary>
		private const AmMessageType _messageTypeJsonRpc = AmMessageType.JsonRpc;
		private bool _isChannelConnected;

		public AmCanvasJsonMsgHandler()
		{
			_connectResponse = new JsonSerializer.JsonResponseMessage()
			{
				JsonRpc = JsonSerializer.JsonRpcVersion,
			};

			_disconnectResponse = new JsonSerializer.JsonResponseMessage()
			{
				JsonRpc = JsonSerializer.JsonRpcVersion,
			};
		}

		private static readonly object IdSync = new object();
		private uint _id;
		private JsonSerializer _serializer;

		// Connect flow variables
		JsonSerializer.JsonResponseMessage _connectResponse;
		private string _pendingChannelId;

		// Disconnect
		private JsonSerializer.JsonResponseMessage _disconnectResponse;

		public string ChannelId { get; private set; }

		/// <summary>
		/// Defines the message type, JSON-RPC for this canvas message handler
		/// </summary>
		public AmMessageType MessageType { get { return _messageTypeJsonRpc; } }

		/// <summary>
		/// Flag indicates whether or not the message handler is connected to the CTP. This flag is
		/// determined by handling the connect and disconnect events received from the AmCtpChannelDeviceMor
		/// </summary>
		public bool IsConnected { get { return _isChannelConnected; }  set { _isChannelConnected = value; }}

		/// <summary>
		/// TRIGGER SEQUENCE: Initializes the serializer for the outbound and inbound messages and
		/// establishes the routing and processing of the JSON RPC messages to and from the mobile app
		/// </summary>
		public void Initialize()
		{
			// Fifteen seconds is passed to the serializer, presumably its request timeout for
			// pending promises.
			_serializer = new JsonSerializer(TimeSpan.FromSeconds(15));
			_serializer.NotificationReceived += OnNotificationReceived;
			_serializer.RequestReceived += OnRequestReceived;

			// All outbound JSON goes through the internal-message filter before reaching the
			// channel.
			_serializer.OutboundMessage += (serializer, json) =>
			{
				RaiseOutboundMessage(json);
			};
		}

		/// <summary>
		/// CONNECT CANVAS
		/// TRIGGER SEQUENCE: upon AMP sending connect event via canvas device mor, this message
		/// handler will raise the outbound message event, which tells the CTP mor to send the message
		/// to the API. Once the API receives the mobile device connect event, it will reply back
		/// to the controller with a canvas connect response. Then, the controller will call
		/// this connected method where it will send the canvas connect response to the mobile app.
		/// </summary>
		public void Connected(string channelId)
		{
			Log.Debug(Tag, "Connected - received for channel ID: [" + channelId + "]");
			// A mismatch is only logged; the handler still adopts the reported channel ID and
			// marks itself connected.
			if (_pendingChannelId != channelId)
			{
				Log.Error(Tag, "Connected - received channel ID does not match pending connect channel ID of [" + _pendingChannelId + "]");
			}
			// Cleared so a later Disconnected for this channel is not treated as a failed connect
			// attempt.
			_pendingChannelId = String.Empty;
			ChannelId = channelId;
			_isChannelConnected = true;
			try
			{
				// Setup and send connect response message to mobile app
				_connectResponse.Result = new CanvasConnectResponse()
				{
					ChannelId = channelId,
					Connected = true,
					Reason    = "success",
				};

				Log.Debug(Tag, "Connected - forwarding inbound connect response for channel ID: [" + channelId + "] to serializer");
				// The response is fed back in as if it came from the remote side; the serializer
				// resolves the pending SendConnectCanvas promise with it rather than sending
				// anything out.
				_serializer.Inbound(JsonConvert.SerializeObject(_connectResponse,
				                                                Formatting.Indented,
				                                                new JsonSerializerSettings
				                                                {
					                                                NullValueHandling = NullValueHandling.Ignore,
					                                                ContractResolver = new JsonRequirePropertyResolver()
				                                                }));

			}
			catch (Exception e)
			{
				Log.Error(Tag, "Connected - Exception: [" + e.Message + "]");
			}
		}

		/// <summary>
		/// DISCONNECT CANVAS
		/// Notify the AMP that the client has disconnected. If a connection attempt for the channel
		/// is still pending, a failed connect response is sent instead of a disconnect response.
		/// </summary>
		public void Disconnected(string channelId, bool closedCleanly, string reason)
		{
			Log.Debug(Tag, "Disconnected - received for channel ID: ["+channelId+"]  |  closed cleanly: '"+closedCleanly+"'  |  reason: ["+reason+"]");
			try
			{
				// Cleared before the branch so the flag is false even if building or forwarding
				// the response throws.
				_isChannelConnected = false;
				// A disconnect for the channel still awaiting its connect reply means the connect
				// failed, so the pending connect promise is completed with Connected = false
				// instead of a disconnect reply.
				if (!String.IsNullOrEmpty(_pendingChannelId) && _pendingChannelId == channelId)
				{
					_pendingChannelId = String.Empty;
					Log.Error(Tag, "Disconnected - Disconnect due to failure on connection attempt");
					// Setup and send disconnect result failure message to API
					this._connectResponse.Result = new CanvasConnectResponse()
					{
						ChannelId = channelId,
						Connected = false,
						Reason = reason
					};

					Log.Debug(Tag, "Disconnected - forwarding inbound connect response for channel ID: [" + channelId + "] to serializer");
					this._serializer.Inbound(JsonConvert.SerializeObject(this._connectResponse,
					                                                     Formatting.Indented,
					                                                     new JsonSerializerSettings
					                                                     {
						                                                     NullValueHandling = NullValueHandling.Ignore,
						                                                     ContractResolver = new JsonRequirePropertyResolver()
					                                                     }));
				}
				else
				{
					// Cleared on this path too, so any pending connect for a different channel is
					// dropped as well.
					_pendingChannelId = String.Empty;
					// Setup and send disconnect request to mobile app
					this._disconnectResponse.Result = new CanvasDisconnectResp()
					{
						ChannelId = channelId,
						ClosedCleanly = closedCleanly,
						Reason = reason
					};

					Log.Debug(Tag, "Disconnected - forwarding inbound connect response for channel ID: [" + channelId + "] to serializer");
					this._serializer.Inbound(JsonConvert.SerializeObject(this._disconnectResponse,
					                                                     Formatting.Indented,
					                                                     new JsonSerializerSettings
					                                                     {
						                                                     NullValueHandling = NullValueHandling.Ignore,
						                                                     ContractResolver = new JsonRequirePropertyResolver()
					                                                     }));
				}
			}
			catch ( Exception e)
			{
				Log.Error(Tag, "Disconnected - Exception: [" + e.Message + "]");
			}
		}

		/// <summary>
		/// Filter internal messages by parsing the JSON string and determining whether or not the JSON
		/// string is a canvas request message of type ConnectCanvas or DisconnectCanvas. If filtered true,
		/// then the raise event will NOT be triggerred for the non-internal message.
		/// </summary>
		private void RaiseOutboundMessage(string json)
		{
			try
			{
				// Filter internal requests first, must be raw JSON
				if (FilterInternalMessage(JObject.Parse(json)))
				{
					return;
				}
			}
			catch (Exception e)
			{
				Log.Error(Tag, "RaiseOutboundMessage - Error filtering for internal messages Exception: [" + e.Message + "]");
			}

			byte[] bytes = Encoding.UTF8.GetBytes(json);
			// Nothing is sent while no handler is attached. The channel is whatever ChannelId
			// holds, which is null until the first Connected call.
			SendMessage?.Invoke(ChannelId, 1, bytes);
		}

		private bool FilterInternalMessage(JObject message)
		{
			JsonRpcExtension.TypeOfMessage messageType = message.MessageType();
			if (messageType == JsonRpcExtension.TypeOfMessage.Request)
			{
				// The cast throws if "id" is missing or not an integer; RaiseOutboundMessage
				// catches that and forwards the message unfiltered.
				int id = (int) message["id"];
				string method = (string) message["method"];
				switch (method)
				{
					// Internal requests never reach the channel; they are turned into SendConnect
					// and SendDisconnect events, and their replies come back through Connected and
					// Disconnected.
					case "internal.ConnectCanvas":
						RaiseConnectCanvas(method, message["params"], id);
						return true;

					case "internal.DisconnectCanvas":
						RaiseDisconnectCanvas(method, message["params"], id);
						return true;

					default:
						// Pass method to internal API
						Log.Info(Tag, "FilterInternalMessage - not an internal request");
						break;
				}
			}
			else
			{
				// Pass response to canvas user
				Log.Info(Tag, "FilterInternalMessage - non-request message type");
			}

			return false;
		}

		// Connect Request
		private void RaiseConnectCanvas(string method, JToken message, int id)
		{
			// The id is remembered so the synthetic reply built in Connected or Disconnected
			// carries the same id and resolves the right promise.
			_connectResponse.Id = id;
			// _pendingChannelId was set in SendConnectCanvas just before the request was issued,
			// so it names the channel being connected.
			SendConnect?.Invoke(_pendingChannelId, 1);
		}

		// Disconnect Request
		private void RaiseDisconnectCanvas(string method, JToken message, int id)
		{
			_disconnectResponse.Id = id;
			SendDisconnect?.Invoke(ChannelId, 1);
		}

		public void ReceiveInboundMessage(byte[] bytes)
		{
			try
			{
				// Bytes are assumed to be UTF-8 JSON; decode or serializer failures are logged and
				// the message is dropped.
				string json = Encoding.UTF8.GetString(bytes);
				_serializer.Inbound(json);
			}
			catch (Exception e)
			{
				Log.Error(Tag, "ReceiveInboundMessage - Exception: [" + e.Message + "]");
			}
		}

		/// <summary>
		/// THIS IS FOR THE API TO SEND TO THE CLIENT VIA THE AMP, ONLY THE CLIENT
		/// IS EXPECTED TO SEND REQUESTS, SO THIS IS CURRENTLY NOT EXPECTED TO OCCUR
		/// </summary>
		private void OnRequestReceived(JsonSerializer serializer, string method, JToken parameters, JsonSerializer.IResponse response)
		{
			Log.Error(Tag, "OnRequestReceived - received unexpected method from sender: [" + method + "]");
		}

		/// <summary>
		///  INBOUND MESSAGING FROM CLIENT VIA THE AMP
		///  Raise corresponding events for each non-request message type from client, sent via AMP
		/// </summary>
		private void OnNotificationReceived(JsonSerializer serializer, string method, JToken parameters)
		{
			try
			{
				// Unknown method names are ignored silently; a parameter shape that does not fit
				// its type throws inside ToObject and is only logged.
				switch (method)
				{
					case "IRpcZalbeRaCanvas.ZalbeRaCanvasLayoutStatesChangedEvent":
						StatesChangedEventArgs stateChg = parameters.ToObject<StatesChangedEventArgs>();
						RaiseLayoutStatesChanged(stateChg);
						break;

					case "IRpcZalbeRaCanvas.ZalbeRaCanvasStatusEvent":
						CanvasStatusEventArgs statusEvent = parameters.ToObject<CanvasStatusEventArgs>();
						RaiseCanvasStatus(statusEvent);
						break;

					case "IRpcZalbeRaCanvas.ZalbeRaCanvasRequestEvent":
						CanvasRequestEventArgs requestEvent = parameters.ToObject<CanvasRequestEventArgs>();
						RaiseCanvasRequest(requestEvent);
						break;

					case "IRpcZalbeRaCanvas.ZalbeRaUserListChangedEvent":
						UserListChangedEventArgs userList = parameters.ToObject<UserListChangedEventArgs>();
						RaiseUserListChanged(userList);
						break;
				}
			}
			catch (Exception e)
			{
				Log.Error(Tag, "OnNotificationReceived - Exception: [" + e.Message + "]");
			}
		}

		/// <summary>
		/// RAISE EVENTS:
		/// Raise events where the controller will call the canvasMessenger to notify the mobile app of these events
		/// </summary>
		private void RaiseLayoutStatesChanged(StatesChangedEventArgs userLayout)
		{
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

		/// <summary>
		/// RAISE EVENTS:
		/// Raise events where the local device mor object will call the canvasMessenger or canvasDevice object to send these messages
		/// </summary>
		public event Action<string, uint, byte[]> SendMessage;
		public event Action<string, uint> SendConnect;
		public event Action<string, uint> SendDisconnect;
		
		/// <summary>
		/// SEND REQUESTS:
		/// Raise events where the controller will call the canvasDevice to send these requests FROM the
		/// AMP (this JSON message handler) TO the API, the actual requests/setup are handled by the client originally
		/// </summary>
		/// <param name="request"> The request parameters</param>
		/// <param name="onSuccess">Method to call upon success</param>
		/// <param name="onError">Method to call upon failure</param>
		public void SendConnectCanvas(CanvasConnectRequest request, Action<CanvasConnectRequest, CanvasConnectResponse> onSuccess, Action<CanvasConnectRequest, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendConnectCanvas - start...");
			// Must be set before Request, because the serializer raises OutboundMessage
			// synchronously into RaiseConnectCanvas, which reads this field. Only one connect can
			// be pending; a second call overwrites the first channel ID.
			_pendingChannelId = request.ChannelId;
			ResponsePromise<CanvasConnectRequest, CanvasConnectResponse> response = new ResponsePromise<CanvasConnectRequest, CanvasConnectResponse>(request, onSuccess, onError);
			_serializer.Request("internal.ConnectCanvas", request, response);
		}

		public void SendDisconnectCanvas(CanvasDisconnectReq request, Action<CanvasDisconnectReq, CanvasDisconnectResp> onSuccess, Action<CanvasDisconnectReq, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendDisconnectCanvas - start...");
			ResponsePromise<CanvasDisconnectReq, CanvasDisconnectResp> response = new ResponsePromise<CanvasDisconnectReq, CanvasDisconnectResp>(request, onSuccess, onError);
			// Unlike connect, no pending channel is recorded; RaiseDisconnectCanvas uses the
			// current ChannelId.
			_serializer.Request("internal.DisconnectCanvas", request, response);
		}

		// Handle remote Method call request from client
		public void SendUpdateSessionDelegationOption(UpdateSessionDelegationOptionRequest request, Action<UpdateSessionDelegationOptionRequest, CanvasUserResponse> onSuccess, Action<UpdateSessionDelegationOptionRequest, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendUpdateSessionDelegationOption - start...");
			ResponsePromise<UpdateSessionDelegationOptionRequest, CanvasUserResponse> response = new ResponsePromise< UpdateSessionDelegationOptionRequest, CanvasUserResponse >(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.UpdateSessionDelegationOption", request, response);
		}

		public void SendRespondToCanvasRequest(RespondToCanvasRequest request, Action<RespondToCanvasRequest, CanvasUserResponse> onSuccess, Action<RespondToCanvasRequest, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendRespondToCanvasRequest - start...");
			ResponsePromise<RespondToCanvasRequest, CanvasUserResponse> response = new ResponsePromise<RespondToCanvasRequest, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.RespondToCanvasRequest", request, response);
		}

		public void SendRegisterCanvasUser(CanvasUserInfo request, Action<CanvasUserInfo, CanvasOperationResult> onSuccess, Action<CanvasUserInfo, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendRegisterCanvasUser - start...");
			ResponsePromise<CanvasUserInfo, CanvasOperationResult> response = new ResponsePromise<CanvasUserInfo, CanvasOperationResult>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.RegisterCanvasUser", request, response);
		}

		public void SendDeregisterCanvasUser(DeRegisterCanvasUser request, Action<DeRegisterCanvasUser, CanvasUserResponse> onComplete, Action<DeRegisterCanvasUser, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendDeregisterCanvasUser - start...");
			ResponsePromise<DeRegisterCanvasUser, CanvasUserResponse> response = new ResponsePromise<DeRegisterCanvasUser, CanvasUserResponse>(request, onComplete, onError);
			_serializer.Request("IRpcZalbeRaCanvas.DeregisterCanvasUser", request, response);
		}

		public void SendGetZalbeRaInfo(CanvasGetZalbeRaInformation request, Action<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig> onSuccess, Action<CanvasGetZalbeRaInformation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendGetZalbeRaInfo - start...");
			ResponsePromise<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig> response = new ResponsePromise<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.GetZalbeRaInformation", request, response);
		}

		public void SendPausePresentation(CanvasPausePresentation request, Action<CanvasPausePresentation, CanvasUserResponse> onSuccess, Action<CanvasPausePresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendPausePresentation - start...");
			ResponsePromise<CanvasPausePresentation, CanvasUserResponse> response = new ResponsePromise<CanvasPausePresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.PausePresentation", request, response);
		}

		public void SendMutePresentation(CanvasMutePresentation request, Action<CanvasMutePresentation, CanvasUserResponse> onSuccess, Action<CanvasMutePresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendMutePresentation - start...");
			ResponsePromise<CanvasMutePresentation, CanvasUserResponse> response = new ResponsePromise<CanvasMutePresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.MutePresentation", request, response);
		}

		public void SendUnMutePresentation(CanvasUnMutePresentation request, Action<CanvasUnMutePresentation, CanvasUserResponse> onSuccess, Action<CanvasUnMutePresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendUnMutePresentation - start...");
			ResponsePromise<CanvasUnMutePresentation, CanvasUserResponse> response = new ResponsePromise<CanvasUnMutePresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.UnMutePresentation", request, response);
		}

		public void SendStartPresentation(CanvasStartPresentation request, Action<CanvasStartPresentation, CanvasUserResponse> onSuccess, Action<CanvasStartPresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendStartPresentation - start...");
			ResponsePromise<CanvasStartPresentation, CanvasUserResponse> response = new ResponsePromise<CanvasStartPresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.StartPresentation", request, response);
		}

		public void SendStopPresentation(CanvasStopPresentation request, Action<CanvasStopPresentation, CanvasUserResponse> onSuccess, Action<CanvasStopPresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendStopPresentation - start...");
			ResponsePromise<CanvasStopPresentation, CanvasUserResponse> response = new ResponsePromise<CanvasStopPresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.StopPresentation", request, response);
		}

		public void SendSwapPresentation(SwapPresentation request, Action<SwapPresentation, CanvasUserResponse> onSuccess, Action<SwapPresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendSwapPresentation - start...");
			ResponsePromise<SwapPresentation, CanvasUserResponse> response = new ResponsePromise<SwapPresentation, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.SwapPresentation", request, response);
		}

		public void SendDisconnectCanvasUser(CanvasDisconnect request, Action< CanvasDisconnect, CanvasUserResponse > onSuccess, Action< CanvasDisconnect, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendDisconnectCanvasUser - start...");
			ResponsePromise<CanvasDisconnect, CanvasUserResponse> response = new ResponsePromise<CanvasDisconnect, CanvasUserResponse>(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.Disconnect", request, response);
		}

		// Handle remote Method call request from client
		public void SendRenameCanvasUser(CanvasRenameCanvasUser request, Action<CanvasRenameCanvasUser, CanvasUserResponse> onSuccess, Action<CanvasRenameCanvasUser, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendRenameCanvasUser - start...");
			ResponsePromise<CanvasRenameCanvasUser, CanvasUserResponse> response = new ResponsePromise< CanvasRenameCanvasUser, CanvasUserResponse >(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.RenameCanvasUser", request, response);
		}

		// Handle remote Method call request from client
		public void SendRequestCanvasLayoutChange(CanvasRequestCanvasLayoutChange request, Action<CanvasRequestCanvasLayoutChange, CanvasUserResponse> onSuccess, Action<CanvasRequestCanvasLayoutChange, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendRequestCanvasLayoutChange - start...");
			ResponsePromise<CanvasRequestCanvasLayoutChange, CanvasUserResponse> response = new ResponsePromise< CanvasRequestCanvasLayoutChange, CanvasUserResponse >(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.RequestCanvasLayoutChange", request, response);
		}

		// Handle remote Method call request from client
		public void SendSetFullScreen(CanvasSetFullScreenPresentation request, Action<CanvasSetFullScreenPresentation, CanvasUserResponse> onSuccess, Action<CanvasSetFullScreenPresentation, ErrorCodes, string, object> onError)
		{
			Log.Debug(Tag, "SendSetFullScreen - start...");
			ResponsePromise<CanvasSetFullScreenPresentation, CanvasUserResponse> response = new ResponsePromise< CanvasSetFullScreenPresentation, CanvasUserResponse >(request, onSuccess, onError);
			_serializer.Request("IRpcZalbeRaCanvas.SetFullScreenPresentation", request, response);
		}

		public event Action<AmCanvasJsonMsgHandler, StatesChangedEventArgs> LayoutStatesChanged;
		public event Action<AmCanvasJsonMsgHandler, CanvasStatusEventArgs> CanvasStatus;
		public event Action<AmCanvasJsonMsgHandler, CanvasRequestEventArgs> CanvasRequest;
		public event Action<AmCanvasJsonMsgHandler, UserListChangedEventArgs> UserListChanged;

		/// <summary>
		/// Error data is only decoded for the two passcode error codes, as AuthorizationRequired;
		/// every other code, or null data, yields null.
		/// </summary>
		private static object ToError(ErrorCodes code, JToken data)
		{
			if (data == null)
				return null;

			switch (code)
			{
				case ErrorCodes.IncorrectPasscode:
				case ErrorCodes.PasscodeRequired:
					return data.ToObject<AuthorizationRequired>();
			}
			return null;
		}

		/// <summary>
		/// Promise for calls with no result payload: success reports only the original request and
		/// the result token is discarded.
		/// </summary>
		private class SetPropertyPromise<TRequest> : JsonSerializer.IResponsePromise
		{
			private readonly TRequest _request;
			private readonly Action<TRequest> _onSuccess;
			private readonly Action<TRequest, ErrorCodes, string, object> _onError;

			internal SetPropertyPromise(TRequest request, Action<TRequest> success, Action<TRequest, ErrorCodes, string, object> failure)
			{
				this._request   = request;
				this._onSuccess = success;
				this._onError   = failure;
			}

			private void Succeeded()
			{
				this._onSuccess?.Invoke(this._request);
			}

			private void Failed(ErrorCodes code, string message, object data)
			{
				this._onError?.Invoke(this._request, code, message, data);
			}

			void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result)
			{
				this.Succeeded();
			}

			void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
			{
				this.Failed(code, message, AmCanvasJsonMsgHandler.ToError(code, data));
			}
		}

		/// <summary>
		/// Promise for calls with no request context: callbacks get only the decoded result or
		/// error.
		/// </summary>
		private class GetPropertyPromise<TResponse> : JsonSerializer.IResponsePromise
		{
			private readonly Action<TResponse> _onSuccess;
			private readonly Action<ErrorCodes, string, object> _onError;

			internal GetPropertyPromise(Action<TResponse> success, Action<ErrorCodes, string, object> failure)
			{
				this._onSuccess = success;
				this._onError   = failure;
			}

			private void Succeeded(TResponse result)
			{
				this._onSuccess?.Invoke(result);
			}

			private void Failed(ErrorCodes code, string message, object data)
			{
				this._onError?.Invoke(code, message, data);
			}

			void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result)
			{
				this.Succeeded(result == null ? default(TResponse) : result.ToObject<TResponse>());
			}

			void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
			{
				this.Failed(code, message, AmCanvasJsonMsgHandler.ToError(code, data));
			}
		}

		/// <summary>
		/// Promise that hands the original request back with the decoded result. A JSON null result
		/// becomes default(TResponse), so reference types arrive as null.
		/// </summary>
		private class ResponsePromise<TRequest, TResponse> : JsonSerializer.IResponsePromise
		{
			private readonly TRequest _request;
			private readonly Action<TRequest, TResponse> _onSuccess;
			private readonly Action<TRequest, ErrorCodes, string, object> _onError;

			internal ResponsePromise(TRequest request, Action<TRequest, TResponse> success, Action<TRequest, ErrorCodes, string, object> failure)
			{
				this._request   = request;
				this._onSuccess = success;
				this._onError   = failure;
			}

			private void Succeeded(TResponse result)
			{
				this._onSuccess?.Invoke(this._request, result);
			}

			private void Failed(ErrorCodes code, string message, object data)
			{
				this._onError?.Invoke(this._request, code, message, data);
			}

			void JsonSerializer.IResponsePromise.Succeeded(string method, object parameters, JToken result)
			{
				// ToObject throws if the result token does not fit TResponse; the exception
				// escapes into the serializer.
				this.Succeeded(result == null ? default(TResponse) : result.ToObject<TResponse>());
			}

			void JsonSerializer.IResponsePromise.Failed(string method, object parameters, ErrorCodes code, string message, JToken data)
			{
				this.Failed(code, message, AmCanvasJsonMsgHandler.ToError(code, data));
			}

		}
	}
}
