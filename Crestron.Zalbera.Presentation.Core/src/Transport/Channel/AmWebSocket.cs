#region Namespace

using System;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Crestron.Zalbera.Presentation.Core.Transport.Framing;
using WebSocketSharp;
using WebSocketSharp.Net;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using Log = CSharp.Toolkit.Logging.Log;

#endregion

namespace Crestron.Zalbera.Presentation.Core.Transport.Channel {
	/// <summary>
	/// Defines an ZalbeRa web socket communication channel.
	/// </summary>
	public class AmWebSocket : ZalbeRaCommChannel, IDisposable {
		#region Constructor
		public AmWebSocket()
            : base(AmCommChannelType.AmWebSocket) {
			_socketStatus = AmWsStatus.Disconnected;
        }

		#endregion

        #region ZalbeRaCommChannel Overrides

		public override string ChannelId { get; protected set; }

		#endregion

		#region Inner Enums & Classes

		/// <summary>
		/// Defines a list of error codes for AmWebSocket.
		/// </summary>
		public enum AmWsError {
			// All is good
			None = 0x00,
			// Connect/Disconnect errors
			ConnectFailed = 0x7000,
			InvalidConnectState = 0x7001,
			// Send errors
			SendFailed = 0x8000,
			// Receive errors
			ReceiverError = 0x8001,
			// Disconnect errors
			DisconnectFailed = 0x9000,
			InvalidDisconnectState = 0x9001,
			// Certificate related errors
			CertificateFailed = 0x17000,
			InvalidCertificate = 0x17001,
			// Secure/Unsecure channel errors
			SecureChannelFailed = 0x18000,
			UnSecureChannel = 0x18001,
			// Receiver failure
			ReceiverFailure = 0x19000,
		}

		/// <summary>
		/// Defines the status of the web socket.
		/// </summary>
		public enum AmWsStatus {
			Disconnected = 0,
			Connecting = 1,
			Connected = 2,
			Sending = 3,
			Disconnecting = 4
		}

		#endregion

        #region Properties

		/// <summary>
		/// Indicates whether the socket connection will be secure based on
		/// the wss:// protocol or unsecure based on the ws:// protocol.
		/// </summary>
		public bool Secure { get; private set; }

		/// <summary>
		/// Indicates whether a server certificate with errors is rejected.
		/// </summary>
		public bool ValidateCertificate { get; private set; }

		/// <summary>
		/// Gets the local IP address of the channel.
		/// </summary>
		/// <returns>IP address of the channel.</returns>
		public string SourceAddress { get;  private set; }

		/// <summary>
		/// Gets the local IP port of the channel.
		/// </summary>
		/// <returns>IP port of the channel.</returns>
		public ushort SourcePort { get; private set; }

		/// <summary>
		/// Gets the remote IP address of the channel.
		/// </summary>
		/// <returns>IP address of the channel.</returns>
		public string DestinationAddress { get; private set; }

		/// <summary>
		/// Gets the remote IP port of the channel.
		/// </summary>
		/// <returns>IP port of the channel.</returns>
		public ushort DestinationPort { get; private set; }

		#endregion

		#region ZalbeRaCommChannel Methods

		/// <summary>
		/// Sets the connection arguments for the amWebSocket of type <see cref="AmWebSocketConnectArgs"/>.
		/// </summary>
		/// <param name="connectionArgs">Connection arguments including the error object.</param>
		public override void SetConnectionArgs(AMCommChannelConnectArgs connectionArgs) {
			if (!(connectionArgs is AmWebSocketConnectArgs)) {
				throw new ArgumentException("Invalid connect args type for AmWebSocket");
			}
			SourceAddress = ((AmWebSocketConnectArgs)connectionArgs).SourceAddress;
			DestinationAddress = ((AmWebSocketConnectArgs)connectionArgs).DestAddress;
			DestinationPort = ((AmWebSocketConnectArgs)connectionArgs).DestPort;
			Secure = ((AmWebSocketConnectArgs)connectionArgs).Secure;
			ValidateCertificate = ((AmWebSocketConnectArgs)connectionArgs).ValidateCertificate;
			ChannelId = ((AmWebSocketConnectArgs)connectionArgs).ChannelId;
		}

        #region Crestron.Zalbera.Presentation.Core.Transport.Channel.ZalbeRaCommChannel

        /// <summary>
        /// Begins the process of connecting.
        /// </summary>
        public override void Connect() {
			ConnectPvt(DestinationAddress, DestinationPort, Secure);
		}

		/// <summary>
		/// Connects to a WebSocket host using the provided url and waits until
		/// the connection is established.  If an error occurs, the Error event
		/// is fired.
		/// </summary>
		/// <param name="destAddress">Destination IP address as a string.</param>
		/// <param name="destPort">Destination TCP port as a unsigned 16 bit int.</param>
		/// <param name="secure">If true use wss:// else use ws://.</param>
		private void ConnectPvt(String destAddress, UInt16 destPort, bool secure = true) {
			try {
				var protocol = secure ? "wss" : "ws";
				var url = String.Format("{0}://{1}:{2}", protocol, destAddress, destPort.ToString());
				Log.Info(Tag, "Connecting with URL of " + url);
				// Create the web socket.
				_webSocket = new WebSocket( url, _amWsSubProtocol );
				// Setup the log for web socket logging.
				_webSocketLogger = new WebSocketLogger(_webSocket); // default log detail is full.
				_webSocketLogger.Error = s => Log.Error(WsTag, s);
				_webSocketLogger.Info = s => Log.Info(WsTag, s);
				_webSocketLogger.Debug = s => Log.Debug(WsTag, s);
				// Register to events.
				_webSocket.OnOpen += OnWsOpen;
				// A message was received from the server.
				_webSocket.OnMessage += OnWsMessage;
				// Connection is closed.
				_webSocket.OnClose += OnWsClose;
				// An error has occurred.
				_webSocket.OnError += OnWsError;
				//
				// If we're using a secure web socket, setup for secure connection.
				if (secure) {
                    // Set the protocol.
					_webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
					// Setup the callback for SSL.
					_webSocket.SslConfiguration.ServerCertificateValidationCallback += ServerCertificateValidationEvent;
				}
				// Has to be set before calling connect.
				_webSocket.Log.Level = WebSocketSharp.LogLevel.Trace;
				// We're about to connect so set the status.
				_socketStatus = AmWsStatus.Connecting;
				// Begin the process of connecting.
				Log.Info(Tag, "ConnectPvt - connecting with URL of " + url);
				_webSocket.Connect();
			} catch (Exception wsce) {
				Log.Error(Tag, string.Format("Error Connecting - Exception: {0}", wsce.Message));
			} finally {
				Log.Info(Tag, "Exiting Connect()...");
			}
		}
		/// <summary>
		/// Provides control over accepting or rejecting a server certificate. Also allows the display of a certificates
		/// details.  Allows accepting certs with errors or rejecting them.
		/// </summary>
		/// <remarks>
		/// Currently this function logs any cert errors and rejects such a cert only when certificate validation is enabled.
		/// </remarks>
		/// <param name="sender">An object that contains state information for this validation.</param>
		/// <param name="certificate">The X509Certificate used to authenticate the remote party.</param>
		/// <param name="chain">The X509Chain used to build the certificate.</param>
		/// <param name="sslPolicyErrors">One or more errors associated with the remote certificate.</param>
		/// <returns>True when there are no SSL policy errors or certificate validation is disabled.</returns>
		private bool ServerCertificateValidationEvent(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			bool acceptCert = !ValidateCertificate || sslPolicyErrors == SslPolicyErrors.None;
			if (sslPolicyErrors != SslPolicyErrors.None) {
				Log.Error(Tag, "ServerCertificateValidationEvent - encountered SSL policy errors: " + sslPolicyErrors.ToString());
			}
			Log.Info(Tag, "Server certificate details: \n " + certificate.ToString(true));
			return acceptCert;
		}
		
		/// <summary>
		/// The connection was accepted and it's open for communications.
		/// </summary>
		/// <param name="sender">WebSocket instance object.</param>
		/// <param name="e">Event arguments.</param>
		private void OnWsOpen(Object sender, EventArgs e) {
			var url = _webSocket.Url;
			// Set the status to connected.
			_socketStatus = AmWsStatus.Connected;
			Log.Info(Tag, "OnWsOpen: Received open event - connected...");
			// Call the base class indicating that we've successfully connected.
			Connected(EventArgs.Empty);
		}
		/// <summary>
		/// This method raises the Connected event if the connection is successful.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void Connected(EventArgs e) {
			base.Connected(e);
		}

		/// <summary>
		/// A message was received from the server.
		/// </summary>
		/// <param name="sender">WebSocket instance object.</param>
		/// <param name="e">Event arguments.</param>
		private void OnWsMessage(Object sender, MessageEventArgs e) {
			if (e.IsText) {
				// Received data is a text message.
				Log.Info(Tag, "OnWsMessage: Received text data -total of " + e.Data.Length.ToString() + " chars received");
				Received(new ChannelReceivedEventArgs(ChannelId, e.Data));
			} else if (e.IsBinary) {
				// Received data is binary.
				Log.Info(Tag, "OnWsMessage: Received binary data - total of " + e.RawData.Length.ToString() + " bytes received");
				Received(new ChannelReceivedEventArgs(ChannelId, e.RawData, Convert.ToUInt64(e.RawData.Length)));
			} else if (e.IsPing) {
				Log.Verbose(Tag, "OnWsMessage: Received Ping message");
			}
		}
		/// <summary>
		/// This method raises the Received event if a message is received successfully
		/// </summary>
		/// <param name="e">Contains information about the received message.</param>
		protected override void Received(ChannelReceivedEventArgs e) {
			base.Received(e);
		}

		/// <summary>
		/// Connection to the server was closed.
		/// </summary>
		/// <param name="sender">WebSocket instance object.</param>
		/// <param name="e">Event arguments.</param>
		private void OnWsClose(Object sender, CloseEventArgs e) {
			Log.Info(Tag, "OnWsClose: Received closed event");
			_socketStatus = AmWsStatus.Disconnected;
			Disconnected(new ChannelDisconnectEventArgs(ChannelId, e.Code, ((WebSocketSharp.CloseStatusCode)e.Code).ToString(), e.Reason, e.WasClean));
		}
		/// <summary>
		/// This method raises the Disconnected event if the connection is closed.
		/// </summary>
		/// <param name="e">Data pertaining to the event.</param>
		protected override void Disconnected(ChannelDisconnectEventArgs e) {
			base.Disconnected(e);
		}

		/// <summary>
		/// An error has occurred.
		/// </summary>
		/// <param name="sender">WebSocket instance object.</param>
		/// <param name="e">Event arguments.</param>
		private void OnWsError(Object sender, ErrorEventArgs e) {
			Log.Error(Tag, String.Format("OnWsError: Received error event - {0}", e.Message));
			Errored(new ChannelErrorEventArgs(ChannelId,
				e.Exception != null ? e.Exception.HResult : (Int32)AmWsError.ReceiverError,
				e.Exception != null ? e.Exception.Message : e.Message));
		}
		
		/// <summary>
		/// Calls base class error method to raise error event to subscribers.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void Errored(ChannelErrorEventArgs e) {
			Log.Error(Tag, "Errored: Received errored event");
			base.Errored(e);
		}

		/// <summary>
		/// Sends the data contained in the byte array 'data' up to the
		/// total number of bytes specified by the 'size' parameter.
		/// </summary>
		/// <param name="data">byte array containing data.</param>
		/// <param name="size">Number of bytes out of 'data' to send.</param>
		public override void Send(byte[] data, UInt64 size) {
			if (_webSocket.ReadyState == WebSocketState.Open) {
				Log.Info(Tag, "In Send()...");
				_socketStatus = AmWsStatus.Sending;
				try {
					//
					// Write the data to the stream.
					Log.Debug(Tag, string.Format("Sending frame data byte array...\n\t[{0}]", AmTransportFrame.ByteArrayToHexString(data)));
					_webSocket.Send(data);
				} catch (Exception exc) {
					Log.Error(Tag, String.Format("Call to Send() - Caught exception sending frame data: {0}", exc.Message));
					Errored(new ChannelErrorEventArgs(ChannelId, exc.HResult, exc.Message));
				} finally {
					_socketStatus = AmWsStatus.Connected;
					Log.Info(Tag, "Send() returning...");
				}
			} else {
				var err = "WebSocket not in an open state. Current state is: " + _webSocket.ReadyState.ToString() + ".";
				Log.Error(Tag, string.Format("In Send() - Unable to send due to - {0}.", err));
				Errored(new ChannelErrorEventArgs(ChannelId, (Int32)AmWsError.InvalidConnectState, err));
			}
		}

		/// <summary>
		/// Initiates the connection closing and cleanup process.
		/// </summary>
		public override void Disconnect() {
			Log.Info(Tag, "In Disconnect()...");
			if (_webSocket != null && _webSocket.ReadyState == WebSocketState.Open) {
				_socketStatus = AmWsStatus.Disconnecting;
				// Disconnect.
				_webSocket.Close(CloseStatusCode.Away);  // Close as going away.
				// Unregister event handlers.
				_webSocket.OnOpen -= OnWsOpen;
				_webSocket.OnMessage -= OnWsMessage;
				_webSocket.OnClose -= OnWsClose;
				_webSocket.OnError -= OnWsError;
			}
		}

		#endregion

		/// <summary>
		/// Securely disposes of this object.
		/// </summary>
		private void Cleanup() {
			// Make sure to disconnect and unregister from events.
			Disconnect();
		}

		void IDisposable.Dispose() {
			Cleanup();
		}

		#endregion

		#region Members

		//
		// Constants
		#region Constants

		private const String Tag = "zalbera.comm.channel.amWebSocket";
		private const String WsTag = "zalbera.comm.channel.webSocketSharp";
		// [sub]protocol identifier.
		const string _amWsSubProtocol =
			// ZalbeRa 1.0
			"com.crestron.zalbera.v1";

		#endregion
		//
		// Variables
		#region Variables

		// Web Socket instance.
		private WebSocket _webSocket;
		// Log.
		private WebSocketLogger _webSocketLogger;
		// Flag which tells us what state a sent frame is transitioning through.
		private AmWsStatus _socketStatus;

		#endregion

		#endregion

		/// <summary>
		/// Provides access to the Web Socket log as a utility class.
		/// </summary>
		internal class WebSocketLogger : IDisposable
		{
			//
			// Constants
			#region Constants
				// Tag used for log statements.
				private const String Tag = "WebSocketSharp";
			#endregion

            /// <summary>
            /// Provides different log data details.
            /// </summary>
            public enum LogDataDetail
            {
                // Indicates to print all data as-is.
								Full,   // 0
                // Indicates to print the log message only.
                MessageOnly // 1
            }

			/// <summary>
			/// Constructs a new instance of the web socket logger.
			/// By default, the web socket logger is enabled and the
			/// log message type is set to <see cref="Log.MessageType.Verbose"/>.
			/// </summary>
			/// <param name="webSocket">Web socket to perform logging on.</param>
			/// <param name="logLevel">Optional log message type; defaults to
			/// <see cref="Log.MessageType.Critical"/></param>
			public WebSocketLogger(WebSocket webSocket, Log.MessageType logLevel = Log.MessageType.Critical) {
				// Enabled by default.
				_loggingEnabled = true;
				// Default log message type.
				_level = Log.MessageType.Verbose;
				//
				_webSocket = webSocket;
				_webSocket.Log.Output += WebSocketLogOutput;
			}

			/// <summary>
			/// Enables or disables web socket logging.
			/// </summary>
			/// <param name="enable">True to enable, false to disable.</param>
			public void EnableLogging(bool enable) {
				_loggingEnabled = enable;
			}

			/// <summary>
			/// Sets the logging message type.  Only messages typed equal to or
			/// higher to the level will be logged.
			/// </summary>
			/// <param name="level">Message type; when set to None,
			/// logging is disables.</param>
			public void SetLogLevel(Log.MessageType level) {
				_level = level;
				if (_level != Log.MessageType.None) {
					_loggingEnabled = true;
					// Adjust the web socket logging level.
					switch (_level) {
						case Log.MessageType.Verbose:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Trace;
							break;
						case Log.MessageType.Debug:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Debug;
							break;
						case Log.MessageType.Info:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Info;
							break;
						case Log.MessageType.Notice:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Info;
							break;
						case Log.MessageType.Warn:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Info;
							break;
						case Log.MessageType.Error:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Warn;
							break;
						case Log.MessageType.Critical:
							_webSocket.Log.Level = WebSocketSharp.LogLevel.Error;
							break;
					}
				} else {
					// Logging is disabled.
					_loggingEnabled = false;
				}
			}

			/// <summary>
			/// Sets the format string to use with render elapsed time data and log
			/// entries based on the value of the type argument.
			/// </summary>
			/// <param name="detail">Detail of log output.</param>
			/// <remarks>Valid specifiers <br />
			///		{0} - elapsed time (if applicable to type) <br />
			///		{1} - type <br />
			///		{2} - log entry or error message <br />
			/// </remarks>
			public void SetLogDataDetail(LogDataDetail detail) {
				_detail = detail;
			}
			
			/// <summary>
			/// Lambda to allow attaching debug logging to another logger instance.
			/// </summary>
			public Action<String> Debug { get; set; }

			/// <summary>
			/// Lambda to allow attaching info logging to another logger instance.
			/// </summary>
			public Action<String> Info { get; set; }

			/// <summary>
			/// Lambda to allow attaching error logging to another logger instance.
			/// </summary>
			public Action<String> Error { get; set; }

			/// <summary>
			/// Writes debug messages to execlog if the stores log level
			/// is high enough.
			/// </summary>
			internal void WriteDebug(String message) {
				if (_level >= Log.MessageType.Verbose)
					if (Debug != null)
						Debug(message);
			}

			internal void WriteInfo(String message) {
				if (_level >= Log.MessageType.Info)
					if (Info != null)
						Info(message);
			}

			internal void WriteError(String message) {
				if (_level >= Log.MessageType.Critical)
					if (Error != null)
						Error(message);
			}

			/// <summary>
			/// Handles logging events from the WebSocket.
			/// </summary>
			/// <param name="_data">Log information.</param>
			/// <param name="message">Log message.</param>
			private void WebSocketLogOutput(LogData _data, String message) {
				if (_loggingEnabled) {
					switch (_data.Level) {
						case LogLevel.Fatal:
							Log.Error(Tag, _data.Message);
							break;
						case LogLevel.Error:
							Log.Error(Tag, _data.Message);
							break;
						case LogLevel.Warn:
							Log.Warn(Tag, _data.Message);
							break;
						case LogLevel.Info:
							Log.Info(Tag, _data.Message);
							break;
						case LogLevel.Debug:
							Log.Debug(Tag, _data.Message);
							break;
						case LogLevel.Trace:
							Log.Verbose(Tag, _data.Message);
							break;
					}
				}
			}

			/// <summary>
			/// Disposes of resources.
			/// </summary>
			public void Cleanup() {
				if (_webSocket != null)
					_webSocket.Log.Output -= WebSocketLogOutput;
			}
		
			/// <summary>
			/// Disposes of resources.
			/// </summary>
			void IDisposable.Dispose() {
				Cleanup();
			}

			//
			// Member Variables
			#region Member Variables

				// Web socket being logged.
				private WebSocket _webSocket;
				// Logging flag.
				private Boolean _loggingEnabled = false;
				// Log message type.
				private Log.MessageType _level;
				// Log entry detail.
				private LogDataDetail _detail;

			#endregion
		}
	}
}
