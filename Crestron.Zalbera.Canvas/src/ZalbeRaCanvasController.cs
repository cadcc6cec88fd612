/*
 * Drives a canvas session with a receiver through one process-wide controller. Each public method
 * hands a private task and its arguments to the inherited Execute, together with the completion
 * and error callbacks. Each task builds a request message and passes it, with one handler's send
 * method, to MessageTaskTransaction. That call blocks until a reply, an error or a timeout, then
 * either returns the response or throws TaskException. Initialize has to run before anything else,
 * and most receiver operations expect Connect to have succeeded. The connection and registration
 * status fields are shared by the connect, disconnect and register tasks, and the peripheral tasks
 * read the connection status as a precondition.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Transport;
using Crestron.Zalbera.Canvas.messaging;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Canvas.messaging.error;
using Crestron.Zalbera.Canvas.sender;


namespace Crestron.Zalbera.Canvas
{
    /// <summary>
    /// Derives from ComponentModel, which receives the log tag in its constructor and whose Execute
    /// is given every task below along with the caller's callbacks. Handler and sender events are
    /// re-raised through this class's own events, with the controller as the first argument in
    /// place of the original source.
    /// </summary>
    public class ZalbeRaCanvasController : ComponentModel
    {

        #region Singleton

        /// <summary>
        /// Built by the static field initializer, which can call the private constructor. The
        /// message handlers do not exist until Initialize runs, so the instance is unusable until
        /// then.
        /// </summary>
        private static readonly ZalbeRaCanvasController _instance = new ZalbeRaCanvasController();
        /// <summary>
        /// Every caller gets this same object, so the connection status, registration status and
        /// channel id are common to all of them.
        /// </summary>
        public static ZalbeRaCanvasController Instance { get { return _instance; } }
        #endregion

        #region constants

        /// <summary>
        /// Serves two roles: it is the component name given to the base constructor, and it is the
        /// log category for every log line in the class, including those written by the nested
        /// transaction class.
        /// </summary>
        private const String Tag = "zalbera.canvas";
        /// <summary>
        /// Its only use is as the base of DefaultMessageTaskTimeout below; no exchange waits on the
        /// bare 30 seconds.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Set 1.5 seconds longer than the 30-second message timeout, giving 31.5 seconds, so a
        /// timeout reported by the message layer can arrive before this task gives up waiting on
        /// its own.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTaskTimeout = DefaultMessageTimeout + TimeSpan.FromSeconds(1.5);
        /// <summary>
        /// Used for the longer receiver-side operations: start, full-screen and all peripheral
        /// calls wait up to 65 seconds instead of 31.5.
        /// </summary>
        private static readonly TimeSpan SessionDelegationMessageTaskTimeout = TimeSpan.FromSeconds(65);
        
        #endregion

        #region Member variables

        private TimeSpan _timeout = TimeSpan.FromSeconds(45);

        /// <summary>
        /// Taken from the sender's own singleton, so this controller shares one sender, its
        /// channels and its registered handlers with anything else that uses
        /// ZalbeRaCanvasSender.Instance.
        /// </summary>
        private readonly ZalbeRaCanvasSender _canvasSender = ZalbeRaCanvasSender.Instance;
        /// <summary>
        /// Created in InitializeTask, which passes this controller to the endpoint's constructor.
        /// </summary>
        private ZalbeRaCanvasEndpoint _canvasEndpoint;
        /// <summary>
        /// Null until InitializeTask runs. Every peripheral task sends through this handler, so
        /// calling one before Initialize fails on the null reference.
        /// </summary>
        private MsgTypeHandlerPeripheralAPI _canvasMsgHandlerPeripheral;
        /// <summary>
        /// Null until InitializeTask runs. Connect, Disconnect, registration and every presentation
        /// task send through this handler.
        /// </summary>
        private MsgTypeHandlerCanvasAPI _canvasMsgHandlerCanvas;
        /// <summary>
        /// Starts at the enum's zero value, Disconnected. Only InitializeTask, ConnectTask and
        /// DisconnectTask change it; the sender's Connected and Disconnected events never do.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        /// <summary>
        /// Holds the id the receiver returned in its connect reply. DisconnectTask sends it and
        /// clears it to empty in its finally block, and it treats an empty value as meaning no
        /// channel.
        /// </summary>
        private String _channelId = String.Empty;


        /// <summary>
        /// Written by the connect, disconnect, register and deregister tasks. No public member
        /// exposes it, so callers can only observe it indirectly through the errors those tasks
        /// raise.
        /// </summary>
        private RegistrationStatus _registrationStatus = RegistrationStatus.Unregistered;
        private String _currentUser = "";
        private String _receiverStateId = "";
        private String _sessionId = "";
        /// <summary>
        /// Stays false unless SetEncryptSetting changes it, so by default Connect creates an
        /// unencrypted channel.
        /// </summary>
        private Boolean _encryptChannel = false;
        /// <summary>
        /// Stays false unless SetEncryptSetting changes it, so by default the server certificate is
        /// not validated when the channel is created.
        /// </summary>
        private Boolean _validateServerCert = false;

        
        #endregion

        #region Constructors
        /// <summary>
        /// Being private leaves Instance as the only way to reach the controller. Tag is passed up
        /// as the component name.
        /// </summary>
        private ZalbeRaCanvasController()
           : base(Tag)
        {
        }

        #endregion

        /// <summary>
        /// True only from the moment ConnectTask has passed all its checks and stored ChannelId
        /// until a DisconnectTask begins. Every peripheral task requires this before it sends
        /// anything.
        /// </summary>
        public bool IsConnected()
        {
            return _connectionStatus.Equals(ConnectionStatus.Connected);
        }

        /// <summary>
        /// True while a ConnectTask is between its start and its outcome. DisconnectTask refuses to
        /// run in this state.
        /// </summary>
        public bool IsConnecting()
        {
            return _connectionStatus.Equals(ConnectionStatus.Connecting);
        }

        /// <summary>
        /// Also true before Initialize has ever run, because Disconnected is the enum's zero value,
        /// and after any failed connect attempt.
        /// </summary>
        public bool IsDisconnected()
        {
            return _connectionStatus.Equals(ConnectionStatus.Disconnected);
        }

        /// <summary>
        /// True only while DisconnectTask is waiting on the receiver's reply to its disconnect
        /// request.
        /// </summary>
        public bool IsDisconnecting()
        {
            return _connectionStatus.Equals(ConnectionStatus.Disconnecting);
        }


        /// <summary>
        /// The receiver-issued id from the last successful connect, or empty before any connect and
        /// after any Disconnect call.
        /// </summary>
        public String ChannelId
        {
            get { return _channelId; }
            private set { _channelId = value; }
        }


        public String CurrentUser
        {
            get { return _currentUser; }
            private set { _currentUser = value; }
        }


        public String ReceiverStateId
        {
            get { return _receiverStateId; }
            private set { _receiverStateId = value; }
        }

        public String SessionId
        {
            get { return _sessionId; }
            private set { _sessionId = value; }
        }

        /// <summary>
        /// Reflects the value last passed to SetEncryptSetting, or false if that method has not
        /// been called.
        /// </summary>
        public Boolean EncryptChannel
        {
            get { return _encryptChannel; }
            private set { _encryptChannel = value; }
        }

        /// <summary>
        /// Reflects the value last passed to SetEncryptSetting, or false if that method has not
        /// been called.
        /// </summary>
        public Boolean ValidateServerCertificate
        {
            get { return _validateServerCert; }
            private set { _validateServerCert = value; }
        }


        /// <summary>
        /// Overrides the base hook with an empty body, so the controller does no extra loading
        /// whenever the base class calls it.
        /// </summary>
        protected override void EnsureLoaded()
        {

        }

        /// <summary>
        /// Must run before any other call: it creates the message handlers and wires their events,
        /// and every other task dereferences those handlers.
        /// </summary>
        public void Initialize(TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            // Unlike every other public method, this passes false as the first argument to the
            // inherited Execute overload.
            base.Execute(false, onComplete, onError, this, new Action(InitializeTask));
        }

        /// <summary>
        /// Builds the endpoint, initializes the shared sender and resets both status fields. It
        /// then subscribes to the sender's connect events, creates and registers both message
        /// handlers, and finally subscribes to the handler events that this controller re-raises or
        /// logs.
        /// </summary>
        private void InitializeTask()
        {
            try
            {
                Log.Info(Tag, "task.initialize  STARTED");
                // The endpoint is given this controller, so the endpoint can reach the controller
                // after it is created.
                _canvasEndpoint = new ZalbeRaCanvasEndpoint(this);
                // The sender is a shared singleton; its Connected and Disconnected events are
                // relayed through this controller's own events.
                _canvasSender.Initialize();

                // Resetting both fields here makes Is* report Disconnected after Initialize,
                // whatever state the controller was in before.
                _registrationStatus = RegistrationStatus.Unregistered;
                _connectionStatus = ConnectionStatus.Disconnected;

                // Because the subscription happens here rather than in the constructor, the public
                // Connected and Disconnected events fire only for sender events that arrive after
                // Initialize.
                _canvasSender.Connected += OnSenderConnectEvent;
                _canvasSender.Disconnected += OnSenderDisconnectEvent;

                // The handler's own Initialize runs before the handler is registered with the
                // sender, so it is set up before it can receive routed messages.
                _canvasMsgHandlerCanvas = new MsgTypeHandlerCanvasAPI();
                _canvasMsgHandlerCanvas.Initialize();
                // Each handler must be registered with the sender before its events are
                // subscribed, so incoming messages have a handler to be routed to.
                _canvasSender.RegisterMessageHandler(_canvasMsgHandlerCanvas);

                // Follows the same create, initialize and register order as the canvas handler
                // above.
                _canvasMsgHandlerPeripheral = new MsgTypeHandlerPeripheralAPI();
                _canvasMsgHandlerPeripheral.Initialize();
                _canvasSender.RegisterMessageHandler(_canvasMsgHandlerPeripheral);

                // Three of these four events are re-raised unchanged through the public events;
                // UserListChanged is only logged by its callback.
                _canvasMsgHandlerCanvas.LayoutStatesChanged += OnLayoutStatesChangedEvent;
                _canvasMsgHandlerCanvas.CanvasStatus += OnCanvasStatusEvent;
                _canvasMsgHandlerCanvas.CanvasRequest += OnCanvasRequestEvent;
                _canvasMsgHandlerCanvas.UserListChanged += OnCanvasUserListChanged;

                // Re-raised through PeripheralStatusChanged with the controller as the sender.
                _canvasMsgHandlerPeripheral.PeripheralStatusChanged += OnPeripheralStatusChanged;

                Log.Info(Tag, "task.initialize  COMPLETE");

            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", ex);
                // The bare throw keeps the original stack trace and lets the exception reach the
                // error path of the inherited Execute.
                throw;
            }
        }

        /// <summary>
        /// Only affects the next Connect, since the flags are read when the channel is created.
        /// </summary>
        public void SetEncryptSetting(Boolean encChannel, Boolean validateServerCert){
            // The fields are written directly, with no check of the connection state, so the call
            // is valid even before Initialize or while a connection is open.
            _encryptChannel = encChannel;
            _validateServerCert = validateServerCert;
        }

        /// <summary>
        /// Raised whenever the shared sender reports a connection. It is separate from the
        /// Connected status that IsConnected reports.
        /// </summary>
        public event Action<ZalbeRaCanvasController> Connected;         
        /// <summary>
        /// Raised whenever the shared sender reports a disconnect, and it leaves the connection
        /// status field unchanged.
        /// </summary>
        public event Action<ZalbeRaCanvasController> Disconnected;
        /// <summary>
        /// Raised synchronously from inside the canvas handler's LayoutStatesChanged event,
        /// carrying the same arguments.
        /// </summary>
        public event Action<ZalbeRaCanvasController, StatesChangedEventArgs> LayoutStatesChanged;
        public event Action<ZalbeRaCanvasController, CanvasStatusEventArgs> CanvasStatus;
        /// <summary>
        /// Carries session requests from the receiver. A subscriber answers one through
        /// RespondToCanvasRequest.
        /// </summary>
        public event Action<ZalbeRaCanvasController, CanvasRequestEventArgs> CanvasRequest;
        public event Action<ZalbeRaCanvasController, PeripheralStatusChangedEventArgs> PeripheralStatusChanged;


        /// <summary>
        /// The address is the only argument forwarded to ConnectTask.
        /// </summary>
        public void Connect(String address, TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Action<String>(ConnectTask), address);
        }

        /// <summary>
        /// Sets the status to Connecting, opens a channel through the sender and sends a connect
        /// request carrying the new channel id. It then rejects four failure shapes, stores the
        /// receiver's channel id and only then sets Connected. For example, if the receiver answers
        /// Connected=false with Reason "busy", the status goes from Connecting to Disconnected,
        /// registration becomes Unregistered, and a CONNECT_ERROR TaskException carries "busy".
        /// </summary>
        private void ConnectTask(String address)
        {
            // This is set before the try, so even an exception thrown by CreateChannel reaches the
            // catch, which moves the status back to Disconnected.
            _connectionStatus = ConnectionStatus.Connecting;

            try
            {
                // Port 58887 is fixed here; the address supplies only the host. The encryption and
                // certificate flags must be set through SetEncryptSetting before this call,
                // because they are read only at channel creation.
                String channelId = _canvasSender.CreateChannel(address, AmWebSocketDefault.Port, _validateServerCert, _encryptChannel);
                // An empty channel id is how the sender reports that no channel could be opened;
                // status is reset so a later Connect starts from Disconnected.
                if (channelId == String.Empty){
                    // Registration status is not touched on this path before the throw, but the
                    // catch below still sets it to Unregistered.
                    _connectionStatus = ConnectionStatus.Disconnected;
                    Log.Error(Tag, "task.connectCanvas - Unable to create channel");
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.CONNECT_ERROR, "Unable to create channel");
                }

                // The request carries the locally created channel id, but the stored ChannelId is
                // taken from the receiver's reply below.
                MessageTaskTransaction<CanvasConnectRequest, CanvasConnectResponse> transaction = MessageTaskTransaction<CanvasConnectRequest, CanvasConnectResponse>.Execute(
                    new CanvasConnectRequest
                    {
                        ChannelId = channelId
                    },
                    _canvasMsgHandlerCanvas.SendConnectCanvas,
                    DefaultMessageTaskTimeout
                );
                
                // Each failure branch below resets both connection and registration status, so the
                // controller never stays in Connecting after a failed attempt.
                if (transaction.IsErrored){
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.CONNECT_ERROR, transaction.ErrorMessage);
                }
                if (transaction.IsTimedOut){
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.TIMEOUT, "Connect canvas timed-out.");
                }
                // Covers a transaction that returned from the helper without reaching the Complete
                // state. It is treated as a connect failure, not as a timeout.
                if (!transaction.IsComplete){
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.CONNECT_ERROR, "Connect canvas user failed.");
                }
                // A completed exchange can still be refused by the receiver; its reason text is
                // passed through as the error message.
                if (!transaction.Response.Connected){
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas - failed: {0} | task: {1}", transaction.Response.Reason, transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.CONNECT_ERROR, transaction.Response.Reason);
                }

                // From here on, Disconnect sends this receiver-issued value, not the locally
                // created channelId.
                ChannelId = transaction.Response.ChannelId;
                // The log shows the locally created channelId, which can differ from the ChannelId
                // value just stored.
                Log.Info(Tag, "task.connectCanvas  COMPLETE  channelId= {0} task= {1}", channelId, transaction);

                // Connected is set last, so IsConnected becomes true only once ChannelId holds a
                // value that DisconnectTask can send.
                _connectionStatus = ConnectionStatus.Connected;
            }
            catch (Exception ex)
            {
                // Exceptions from the transaction helper itself skip the branches above, so both
                // connection and registration status are reset here.
                Log.Error(Tag, "task.connectCanvas  EXCEPTION  {0}", ex);
                _connectionStatus = ConnectionStatus.Disconnected;
                _registrationStatus = RegistrationStatus.Unregistered;
                throw;
            }
        }

        /// <summary>
        /// Takes no channel argument; the task reads the stored channel id.
        /// </summary>
        public void Disconnect(TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Action(DisconnectTask));
        }

        /// <summary>
        /// The disconnectStarted flag records whether this call moved the status to Disconnecting.
        /// The catch uses it to reset the connection status only in that case. For example, called
        /// while Connecting, the task throws NO_CONNECT, the catch sets registration to
        /// Unregistered but leaves Connecting in place, and the finally block clears the channel
        /// id.
        /// </summary>
        private void DisconnectTask()
        {
            bool disconnectStarted = false;
            try
            {
                // Connecting or Disconnecting means another task is mid-flight, so this refuses
                // rather than race it. Disconnected returns quietly, making repeated Disconnect
                // calls harmless.
                switch (_connectionStatus)
                {
                    // Both refusals throw before disconnectStarted is set, so the catch leaves the
                    // connection status as it was and only resets registration.
                    case ConnectionStatus.Connecting:
                        throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT, "Controller is stuck in the connecting state");
                    case ConnectionStatus.Disconnecting:
                        throw new TaskException(Common.Interfaces.Canvas.ErrorCode.UNKNOWN, "Controller is stuck in the disconnecting state");
                    case ConnectionStatus.Disconnected:
                        // The return happens inside the try, so the finally block still runs and
                        // registration status is left unchanged.
                        return;
                    case ConnectionStatus.Connected:
                        // Connected with an empty channel id cannot be closed on the receiver, so
                        // status is dropped to Disconnected and the caller gets an error.
                        if (_channelId == String.Empty)
                        {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            Log.Error(Tag, "task.connectCanvas - Unable to disconnect channel - null ChannelID");
                            throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DISCONNECT_ERROR, "Unable to disconnect channel - null ChannelID");
                        }
                        else
                        {
                            // Moving to Disconnecting before the request is sent means a second
                            // Disconnect issued during the exchange takes the Disconnecting
                            // refusal branch instead of sending a duplicate request.
                            _connectionStatus = ConnectionStatus.Disconnecting;
                            disconnectStarted = true;

                            // Sends the receiver-issued id stored by ConnectTask, and waits the
                            // default 31.5 seconds.
                            MessageTaskTransaction<CanvasDisconnectReq, CanvasDisconnectResp> transaction = MessageTaskTransaction<CanvasDisconnectReq, CanvasDisconnectResp>.Execute(
                                    new CanvasDisconnectReq
                                    {
                                        ChannelId = _channelId
                                    },
                                    _canvasMsgHandlerCanvas.SendDisconnectCanvas,
                                    DefaultMessageTaskTimeout
                                );

                            if (transaction.IsErrored)
                            {
                                _connectionStatus = ConnectionStatus.Disconnected;
                                _registrationStatus = RegistrationStatus.Unregistered;
                                Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                                throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DISCONNECT_ERROR, transaction.ErrorMessage);
                            }
                            if (transaction.IsTimedOut)
                            {
                                _connectionStatus = ConnectionStatus.Disconnected;
                                _registrationStatus = RegistrationStatus.Unregistered;
                                Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                                throw new TaskException(Common.Interfaces.Canvas.ErrorCode.TIMEOUT, "Disconnect canvas timed-out.");
                            }
                            if (!transaction.IsComplete)
                            {
                                _connectionStatus = ConnectionStatus.Disconnected;
                                _registrationStatus = RegistrationStatus.Unregistered;
                                Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                                throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DISCONNECT_ERROR, "Disconnect canvas failed.");
                            }
                            // The receiver replying without a clean close still counts as
                            // disconnected locally; the error only tells the caller the close was
                            // not clean.
                            if (!transaction.Response.ClosedCleanly)
                            {
                                _connectionStatus = ConnectionStatus.Disconnected;
                                _registrationStatus = RegistrationStatus.Unregistered;
                                Log.Error(Tag, "task.disconnectCanvas - failed: {0} | task: {1}", transaction.Response.Reason, transaction);
                                throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DISCONNECT_ERROR, transaction.Response.Reason);
                            }

                            Log.Info(Tag, "task.disconnectCanvas  COMPLETE  channelId= {0} task= {1}", _channelId, transaction);

                            // On a clean close, only the connection status changes; registration
                            // status keeps whatever value it had.
                            _connectionStatus = ConnectionStatus.Disconnected;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.registerCanvasUser  EXCEPTION  {0}", ex);
                // Every exception path, including the Connecting and Disconnecting refusals and
                // the empty-channel case, drops registration to Unregistered.
                _registrationStatus = RegistrationStatus.Unregistered;
                // The flag is true only when this call set Disconnecting. An exception from the
                // transaction helper then returns the status to Disconnected instead of leaving it
                // stuck in Disconnecting.
                if (disconnectStarted)
                {
                    _connectionStatus = ConnectionStatus.Disconnected;
                }
                throw;
            }
            finally
            {
                // Runs on every path, including the early return when already disconnected, so no
                // later call reuses a stale channel id.
                _channelId = String.Empty;
            }
        }

        // Initiate session using canvas message protocol
        public void RegisterCanvasUser(String passcode, String canvasSourceUserId, SessionDelegationOption option, String userName, String localCulture, TaskCompleted<ZalbeRaCanvasController, CanvasOperationResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {      
            // The five values are forwarded in the same order as the task's parameters.
            base.Execute(onComplete, onError, this, new Func<String, String, SessionDelegationOption, String, String, CanvasOperationResult>(RegisterCanvasUserTask), passcode, canvasSourceUserId, option, userName, localCulture);
        }

        /// <summary>
        /// Builds the user record from local system info, sends it with the passcode and returns
        /// the receiver's result. The source user id is used as both the Uuid and the DeviceId.
        /// </summary>
        private CanvasOperationResult RegisterCanvasUserTask(String passcode, String canvasSourceUserId, SessionDelegationOption option, String userName, String localCulture)
        {
            // The catch below sets registration to Unregistered on every failure, including
            // exceptions thrown while the user record is being built.
            try
            {
                CanvasUser registerUser = new CanvasUser();
                registerUser.UserName = userName;
                registerUser.Uuid = canvasSourceUserId;
                // Here ApiVersion is a string, unlike the integer ApiVersion used on Feature and
                // PeripheralUser.
                registerUser.ApiVersion = "1.0";
                registerUser.DeviceId = canvasSourceUserId;
                // The device name, model, OS version and manufacturer are read from the local
                // SystemInfo on each call, so they reflect the machine at the time of
                // registration.
                registerUser.DeviceName = Presentation.Core.Utilities.SystemInfo.Hostname;
                registerUser.ModelName = Presentation.Core.Utilities.SystemInfo.Computer.Model;
                registerUser.OsVersion = Presentation.Core.Utilities.SystemInfo.OS.VersionString;
                registerUser.Manufacturer = Presentation.Core.Utilities.SystemInfo.Computer.Manufacturer;
                registerUser.Passcode = passcode;
                registerUser.SessionDelegationOption = option;
                registerUser.Language = localCulture;


                // One VideoDisplay is created for each local video source, in the order SystemInfo
                // enumerates them.
                List<VideoDisplay> displaysList = new List<VideoDisplay>();
                foreach (Presentation.Core.Utilities.SystemInfo.VideoSource vs in Presentation.Core.Utilities.SystemInfo.VideoSources)
                {
                    VideoDisplay display = new VideoDisplay
                    {
                        IsPrimary = vs.IsPrimary,
                        Resolution = vs.Resolution.ToString(),
                        Dpi = (long)vs.Dpi.Height,
                    };
                    displaysList.Add(display);
                    // If several displays report primary, the last one wins; with none,
                    // VideoResolution is left at its default.
                    if (display.IsPrimary)
                    {
                        registerUser.VideoResolution = display.Resolution;
                    }
                }
                // ToArray copies the list, so the record holds a fixed array of the displays
                // collected above.
                registerUser.VideoDisplays = displaysList.ToArray();
                // An empty feature list is sent rather than null.
                registerUser.SupportedFeatures = new Feature[] { };

                // The send method takes this wrapper, not the CanvasUser itself.
                CanvasUserInfo info = new CanvasUserInfo();
                info.CanvasUser = registerUser;
    
                Log.Info(Tag, "task.registerCanvasUser  STARTED  system id = " + registerUser.Uuid);
         
                // Registration status follows the exchange: in progress now, Registered on
                // success, Unregistered on any failure or exception.
                _registrationStatus = RegistrationStatus.RegistrationInProgress;

                // Uses the default 31.5-second wait. An error or timeout from the helper is thrown
                // past the branches below and lands in the catch.
                MessageTaskTransaction<CanvasUserInfo, CanvasOperationResult> transaction = MessageTaskTransaction<CanvasUserInfo, CanvasOperationResult>.Execute(
                        info,
                        _canvasMsgHandlerCanvas.SendRegisterCanvasUser,
                        DefaultMessageTaskTimeout
                );
                if (transaction.IsErrored)
                {
                    _registrationStatus = RegistrationStatus.Unregistered; 
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.REGISTER_USER_ERROR, transaction.ErrorMessage);
                }
                if (transaction.IsTimedOut)
                {
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.TIMEOUT, "Register canvas user timed-out.");
                }
                if (!transaction.IsComplete)
                {
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.REGISTER_USER_ERROR, "Register canvas user failed.");
                }

                Log.Info(Tag, String.Format("task.registerCanvasUser  COMPLETE  system id = {0} task= {1}", registerUser.Uuid, transaction));
                
                _registrationStatus = RegistrationStatus.Registered;
                // The receiver's CanvasOperationResult becomes the task's result, which the
                // inherited Execute receives for the caller's onComplete.
                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.registerCanvasUser  EXCEPTION  {0}", ex);
                _registrationStatus = RegistrationStatus.Unregistered;
                throw;
            }
        }


        public void DeRegisterCanvasUser(String receiverStateId, String transactionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            // The two identifiers are forwarded in order. The controller's own ReceiverStateId
            // property is not consulted.
            base.Execute(onComplete, onError, this, new Func<String, String, CanvasUserResponse>(DeRegisterCanvasUserTask), receiverStateId, transactionId);
        }

        /// <summary>
        /// Sends a deregistration for the given receiver state and transaction and returns the
        /// receiver's reply.
        /// </summary>
        private CanvasUserResponse DeRegisterCanvasUserTask(String receiverStateId, String transactionId)
        {
            try
            {
                // Both identifiers come straight from the caller and are sent without any check.
                DeRegisterCanvasUser user = new DeRegisterCanvasUser();
                user.ReceiverStateId = receiverStateId;
                user.TransactionId = transactionId;

                Log.Info(Tag, "task.deregisterCanvasUser  STARTED  receiverStateId= " + receiverStateId + ", transactionId=" + transactionId);
              
                // Registration stays DeregistrationInProgress for the whole exchange, up to 31.5
                // seconds.
                _registrationStatus = RegistrationStatus.DeregistrationInProgress;

                MessageTaskTransaction<DeRegisterCanvasUser, CanvasUserResponse> transaction = MessageTaskTransaction<DeRegisterCanvasUser, CanvasUserResponse>.Execute(
                        user,
                        _canvasMsgHandlerCanvas.SendDeregisterCanvasUser,
                        DefaultMessageTaskTimeout
                );
                if (transaction.IsErrored)
                {
                    // default(RegistrationStatus) is the enum's zero value; whether that equals
                    // Unregistered depends on the enum's declaration order.
                    _registrationStatus = default(RegistrationStatus);
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DEREGISTER_USER_ERROR, transaction.ErrorMessage);
                }
                if (transaction.IsTimedOut)
                {
                    _registrationStatus = default(RegistrationStatus);
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.TIMEOUT, "Deregister canvas user timed-out.");
                }
                if (!transaction.IsComplete)
                {
                    // Unlike the errored and timed-out branches above, this branch names
                    // Unregistered explicitly.
                    _registrationStatus = RegistrationStatus.Unregistered;               
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.DEREGISTER_USER_ERROR, "Deregister canvas user failed.");
                }

                Log.Info(Tag, String.Format("task.deregisterCanvasUser  COMPLETE  receiverStateId= {0} task= {1}", receiverStateId, transaction));

                // Success leaves the status as Registered.
                _registrationStatus = RegistrationStatus.Registered;
                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, String.Format("task.deregisterCanvasUser  EXCEPTION  {0}", ex));
                _registrationStatus = default(RegistrationStatus);
                throw;
            }

        }

        public void GetZalbeRaInformation(String receiverStateId, TaskCompleted<ZalbeRaCanvasController, CanvasZalbeRaReceiverConfig> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            // The receiver state id is the only input forwarded to the task.
            base.Execute(onComplete, onError, this, new Func<String, CanvasZalbeRaReceiverConfig>(GetZalbeRaInformationTask), receiverStateId);
        }

        /// <summary>
        /// Unlike the connect and register tasks, errors and timeouts surface only as exceptions
        /// from the helper, and a response that never completed returns its default value.
        /// </summary>
        private CanvasZalbeRaReceiverConfig GetZalbeRaInformationTask(String receiverStateIdArg)
        {
            try
            {
                CanvasGetZalbeRaInformation ZalbeRaInfoReq = new CanvasGetZalbeRaInformation();
                // This request type uses a lower-case receiverStateId property, unlike the other
                // request messages in this class.
                ZalbeRaInfoReq.receiverStateId = receiverStateIdArg;

                Log.Info(Tag, "task.GetZalbeRaInformation  STARTED  receiverStateId= {0}", receiverStateIdArg);

                MessageTaskTransaction<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig> transaction = MessageTaskTransaction<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig>.Execute(
                        ZalbeRaInfoReq,
                        _canvasMsgHandlerCanvas.SendGetZalbeRaInfo,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, "task.GetZalbeRaInformation  COMPLETE  receiverStateId= {0} task= {1}", receiverStateIdArg, transaction);

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.GetZalbeRaInformation  EXCEPTION  {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// The argument named canvasUserId here arrives in the task as sessionId and is sent as
        /// SourceSessionId.
        /// </summary>
        public void PausePresentation(String receiverStateId, String transactionId, string canvasUserId, TaskCompleted<ZalbeRaCanvasController,CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(PausePresentationTask), receiverStateId, transactionId, canvasUserId);
        }

        /// <summary>
        /// Sends a pause request for one source session with the default wait and returns the
        /// receiver's reply. It leaves the connection and registration fields untouched and does
        /// not check IsConnected first.
        /// </summary>
        private CanvasUserResponse PausePresentationTask(String receiverStateId, String transactionId, string sessionId)
        {
            const string taskName = "PausePresentationTask";
            
            try
            {
                // The request carries the receiver state, the transaction and the source session,
                // the same three fields used by start, stop, mute and unmute.
                CanvasPausePresentation pauseReq = new CanvasPausePresentation();
                pauseReq.ReceiverStateId = receiverStateId;
                pauseReq.TransactionId = transactionId;
                pauseReq.SourceSessionId = sessionId;

                Log.Info(Tag, "task." + taskName + " STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - canvasUserId=" + sessionId);

                MessageTaskTransaction<CanvasPausePresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasPausePresentation, CanvasUserResponse>.Execute(
                        pauseReq,
                        _canvasMsgHandlerCanvas.SendPausePresentation,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - canvasUserId= {3} task= {4}", taskName, receiverStateId, transactionId, sessionId, transaction));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        /// <summary>
        /// The three identifiers are forwarded in order to MutePresentationTask.
        /// </summary>
        public void MutePresentation(String receiverStateId, String transactionId, string sourceSessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(MutePresentationTask), receiverStateId, transactionId, sourceSessionId);
        }

        /// <summary>
        /// Sends a mute request for the given source session with the default 31.5-second wait and
        /// returns the receiver's reply. It changes no controller state.
        /// </summary>
        private CanvasUserResponse MutePresentationTask(String receiverStateId, String transactionId, string sourceSessionId)
        {
            const string taskName = "MutePresentationTask";

            try
            {
                Feature muteFeature = new Feature { ApiVersion = 1, FeatureType = FeatureType.Mute  };
                
                FeatureState muteFeatureState = new FeatureState();
                muteFeatureState.FeatureKey = "muteFeatureKey";
                muteFeatureState.FeatureType = muteFeature; 
                
                // Only the three identifiers go into the request that is actually sent.
                CanvasMutePresentation muteReq = new CanvasMutePresentation();
                muteReq.ReceiverStateId = receiverStateId;
                muteReq.TransactionId = transactionId;
                muteReq.SourceSessionId = sourceSessionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId);

                MessageTaskTransaction<CanvasMutePresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasMutePresentation, CanvasUserResponse>.Execute(
                        muteReq,
                        _canvasMsgHandlerCanvas.SendMutePresentation,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", taskName, receiverStateId, transactionId, transaction));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        /// <summary>
        /// The three identifiers are forwarded in order to UnMutePresentationTask.
        /// </summary>
        public void UnMutePresentation(String receiverStateId, String transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(UnMutePresentationTask), receiverStateId, transactionId, sessionId);
        }

        /// <summary>
        /// Mirrors MutePresentationTask with the unmute request type and send method, using the
        /// same 31.5-second wait.
        /// </summary>
        private CanvasUserResponse UnMutePresentationTask(String receiverStateId, String transactionId, string sessionId)
        {
            const string taskName = "UnMutePresentationTask";
            
            try
            {
                CanvasUnMutePresentation unMuteReq = new CanvasUnMutePresentation();
                unMuteReq.ReceiverStateId = receiverStateId;
                unMuteReq.TransactionId = transactionId;
                unMuteReq.SourceSessionId = sessionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= "  + receiverStateId + " - transactionId= " + transactionId);

                MessageTaskTransaction<CanvasUnMutePresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasUnMutePresentation,CanvasUserResponse>.Execute(
                        unMuteReq,
                        _canvasMsgHandlerCanvas.SendUnMutePresentation,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", taskName, receiverStateId, transactionId, transaction));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        /// <summary>
        /// The three identifiers are forwarded in order to StartPresentationTask.
        /// </summary>
        public void StartPresentation(String receiverStateId, String transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(StartPresentationTask), receiverStateId, transactionId, sessionId);
        }

        /// <summary>
        /// Sends a start request for one source session and returns the receiver's reply. It does
        /// not check the connection status first, so with no connection the failure surfaces only
        /// through the helper.
        /// </summary>
        private CanvasUserResponse StartPresentationTask(String receiverStateIdArg, String transactionId, string sessionId)
        {
            const string taskName = "StartPresentationTask";

            try
            {
                CanvasStartPresentation startPresentReq = new CanvasStartPresentation();
                startPresentReq.ReceiverStateId = receiverStateIdArg;
                startPresentReq.TransactionId = transactionId; 
                startPresentReq.SourceSessionId = sessionId;

                Log.Info(Tag, string.Format("task.{0}  STARTED  receiverStateId= {1} - sessionId= {2}", taskName, 0, 1), receiverStateIdArg, sessionId);

                // Uses the longer 65-second wait instead of the default 31.5 seconds.
                MessageTaskTransaction<CanvasStartPresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasStartPresentation, CanvasUserResponse>.Execute(
                        startPresentReq,
                        _canvasMsgHandlerCanvas.SendStartPresentation,
                        SessionDelegationMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} task= {2}", taskName, 0, 1), receiverStateIdArg, transaction);

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        /// <summary>
        /// The three identifiers are forwarded in order to StopPresentationTask.
        /// </summary>
        public void StopPresentation(String receiverStateId, String transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(StopPresentationTask), receiverStateId, transactionId, sessionId);
        }

        /// <summary>
        /// Sends a stop request for the given source session with the default wait, unlike start,
        /// which waits 65 seconds.
        /// </summary>
        private CanvasUserResponse StopPresentationTask(String receiverStateId, String transactionId, string sessionId)
        {
            const string taskName = "StopPresentationTask";
            
            try
            {
                CanvasStopPresentation stopPresentReq = new CanvasStopPresentation();
                stopPresentReq.ReceiverStateId = receiverStateId;
                stopPresentReq.TransactionId = transactionId;
                stopPresentReq.SourceSessionId = sessionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= " + receiverStateId + " - transactionId " + transactionId + " - sessionId= " + sessionId);

                MessageTaskTransaction<CanvasStopPresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasStopPresentation, CanvasUserResponse>.Execute(
                        stopPresentReq,
                        _canvasMsgHandlerCanvas.SendStopPresentation,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, "task." + taskName + "  COMPLETE  receiverStateId= " + receiverStateId + " - transactionId " + transactionId + " - sessionId= " + sessionId);

                return transaction.Response;
            }

            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }
        /// <summary>
        /// Declared internal, so only code in the same assembly can call it. It takes no session
        /// id, unlike the other presentation calls.
        /// </summary>
        internal void SwapPresentation(String receiverStateId, String transactionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<String, String, CanvasUserResponse>(SwapPresentationTask), receiverStateId, transactionId);
        }

        private CanvasUserResponse SwapPresentationTask(String receiverStateId, String transactionId)
        {
            const string taskName = "SwapPresentationTask";
            
            try
            {
                // The swap request carries only the receiver state and transaction ids, with no
                // source session.
                SwapPresentation swapPresentReq = new SwapPresentation();
                swapPresentReq.ReceiverStateId = receiverStateId;
                swapPresentReq.TransactionId = transactionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= "  + receiverStateId + " - transactionId " + transactionId);

                MessageTaskTransaction<SwapPresentation, CanvasUserResponse> transaction = MessageTaskTransaction<SwapPresentation, CanvasUserResponse>.Execute(
                        swapPresentReq,
                        _canvasMsgHandlerCanvas.SendSwapPresentation,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, "task." + taskName + "  COMPLETE  receiverStateId= " + receiverStateId + " - transactionId " + transactionId);

                return transaction.Response;
            }

            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        // User client method to disconnect from a canvas session
        public void DisconnectCanvasUser(String receiverStateId, String transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<String, String, string, CanvasUserResponse>(DisconnectCanvasUserTask), receiverStateId, transactionId, sessionId);
        }

        /// <summary>
        /// Ends one user's canvas session through a CanvasDisconnect message. It does not close the
        /// channel, so the connection status and ChannelId are left as they were.
        /// </summary>
        private CanvasUserResponse DisconnectCanvasUserTask(String receiverStateId, String transactionId, string sessionId)
        {
            const string taskName = "DisconnectCanvasUserTask";
            try
            {
                CanvasDisconnect disconnReq = new CanvasDisconnect();
                disconnReq.ReceiverStateId = receiverStateId;
                disconnReq.TransactionId = transactionId;
                disconnReq.SourceSessionId = sessionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - sessionId= " + sessionId);

                MessageTaskTransaction<CanvasDisconnect, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasDisconnect, CanvasUserResponse>.Execute(
                        disconnReq,
                        _canvasMsgHandlerCanvas.SendDisconnectCanvasUser,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", taskName, receiverStateId, transactionId, transaction), receiverStateId);

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        public void RenameCanvasUser(String receiverStateId, String transactionId, string sessionId, string userName, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            // Arguments are passed as userName then sessionId to match the task's parameter order,
            // which differs from the public method's order.
            base.Execute(onComplete, onError, this, new Func<String, String, string, string, CanvasUserResponse>(RenameCanvasUserTask), receiverStateId, transactionId, userName, sessionId);
        }

        private CanvasUserResponse RenameCanvasUserTask(String receiverStateId, String transactionId, string userName, string sessionId)
        {
            const string taskName = "RenameCanvasUserTask";
            
            try
            {
                CanvasRenameCanvasUser renameReq = new CanvasRenameCanvasUser();
                renameReq.ReceiverStateId = receiverStateId;
                renameReq.TransactionId = transactionId;
                renameReq.UserName = userName;
                // The session id goes into CanvasUserSessionId rather than SourceSessionId, the
                // same field that RespondToCanvasRequest fills.
                renameReq.CanvasUserSessionId = sessionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - userName= " + userName + " - sessionId= " + sessionId);

                MessageTaskTransaction<CanvasRenameCanvasUser, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasRenameCanvasUser, CanvasUserResponse>.Execute(
                        renameReq,
                        _canvasMsgHandlerCanvas.SendRenameCanvasUser,
                        DefaultMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", taskName, receiverStateId, transactionId, transaction), receiverStateId, transaction);

                return transaction.Response;
            }

            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

        /// <summary>
        /// Both true and false travel through the same request type; the flag alone tells the
        /// receiver which way to switch.
        /// </summary>
        public void SetFullScreenPresentation(String receiverStateId, String transactionId, string sessionId, bool setFullScreen, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<String,String,string, bool, CanvasUserResponse>(SetFullScreenPresentationTask), receiverStateId, transactionId,sessionId, setFullScreen);
        }        
        
        /// <summary>
        /// Sends the full-screen flag for one source session and waits up to 65 seconds, the same
        /// wait used by start and all peripheral calls.
        /// </summary>
        private CanvasUserResponse SetFullScreenPresentationTask(String receiverStateId, String transactionId, string sessionId, bool setFullScreen)
        {
            const string taskName = "SetFullScreenPresentationTask";
            
            try
            {
                CanvasSetFullScreenPresentation setFullScrReq = new CanvasSetFullScreenPresentation();
                setFullScrReq.ReceiverStateId = receiverStateId;
                setFullScrReq.TransactionId = transactionId;
                setFullScrReq.SourceSessionId = sessionId;
                setFullScrReq.SetFullScreen = setFullScreen;

                Log.Info(Tag, string.Format("task.{0}  STARTED  receiverStateId= {1} - transactionId={2} - sessionId = {3} - setFullScreen= {4}", taskName, receiverStateId, transactionId, sessionId, setFullScreen));

                MessageTaskTransaction<CanvasSetFullScreenPresentation, CanvasUserResponse> transaction = MessageTaskTransaction<CanvasSetFullScreenPresentation, CanvasUserResponse>.Execute(
                        setFullScrReq,
                        _canvasMsgHandlerCanvas.SendSetFullScreen,
                        SessionDelegationMessageTaskTimeout
                );

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId={2} - task = {3}", taskName, receiverStateId, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        public void Peripheral_StartRegister(int msgID, String userName, String transactionID, TaskCompleted<ZalbeRaCanvasController, CanvasPeripheralRegisterInfo> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, String, string, CanvasPeripheralRegisterInfo>(Peripheral_StartRegisterTask), msgID, userName, transactionID);
        }

        /// <summary>
        /// The IsConnected check runs inside the task, so it reflects the status at the moment the
        /// task executes, not when Peripheral_StartRegister was called.
        /// </summary>
        private CanvasPeripheralRegisterInfo Peripheral_StartRegisterTask(int msgiD, string userName, string transactionId)
        {
            const string taskName = "Peripheral_StartRegisterTask";
            
            try
            {
                // Peripheral calls check the connection first and fail fast with NO_CONNECT rather
                // than waiting out the 65-second timeout on a closed channel.
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }

                // The peripheral user is identified by the machine id rather than the canvas user
                // id used for registration.
                PeripheralUser peripheralUser = new PeripheralUser
                {
                    ApiVersion = 1,
                    UUID = Crestron.Zalbera.Presentation.Core.Utilities.SystemInfo.Computer.Id,
                    Username = userName
                };
                
                // The register request carries only the transaction id and the peripheral user.
                CanvasPeripheralRegister requestMsg = new CanvasPeripheralRegister
                {
                    TransactionId = transactionId,
                    User = peripheralUser
                };

                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                // Returns CanvasPeripheralRegisterInfo, unlike the other peripheral calls, which
                // return PeripheralTransactionResult or CanvasPeripheralConnectResult.
                MessageTaskTransaction<CanvasPeripheralRegister, CanvasPeripheralRegisterInfo> transaction =
                    MessageTaskTransaction<CanvasPeripheralRegister, CanvasPeripheralRegisterInfo>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralRegister,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        public void Peripheral_StartUnRegister(int msgID, String transactionID, TaskCompleted<ZalbeRaCanvasController, PeripheralTransactionResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, string, PeripheralTransactionResult>(Peripheral_StartUnRegisterTask), msgID, transactionID);
        }

        /// <summary>
        /// Fails with NO_CONNECT unless connected, then sends a request carrying only the
        /// transaction id and returns the receiver's transaction result.
        /// </summary>
        private PeripheralTransactionResult Peripheral_StartUnRegisterTask(int msgiD, string transactionId)
        {
            const string taskName = "Peripheral_StartUnRegisterTask";
            
            try
            {
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }
                
                // The same request type is sent for unregister, HID disconnect and release; the
                // handler's send method decides which message goes out.
                CanvasPeripheralTransactionRequest requestMsg = new CanvasPeripheralTransactionRequest
                {
                    TransactionId = transactionId
                };

                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> transaction =
                    MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralUnRegister,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }
        
        
        public void Peripheral_StartHIDConnect(int msgID, String transactionID, TaskCompleted<ZalbeRaCanvasController, PeripheralTransactionResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, string, PeripheralTransactionResult>(Peripheral_StartHIDConnectTask), msgID, transactionID);
        }

        /// <summary>
        /// Fails with NO_CONNECT unless connected, then waits up to 65 seconds for the HID start
        /// reply.
        /// </summary>
        private PeripheralTransactionResult Peripheral_StartHIDConnectTask(int msgID, string transactionId)
        {
            const string taskName = "Peripheral_StartHIDConnectTask";
            
            try
            {
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }
                
                // HID connect uses its own request type, whereas HID disconnect reuses the generic
                // transaction request.
                CanvasPeripheralHIDRequest requestMsg = new CanvasPeripheralHIDRequest();
                requestMsg.TransactionId = transactionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                MessageTaskTransaction<CanvasPeripheralHIDRequest, PeripheralTransactionResult> transaction =
                    MessageTaskTransaction<CanvasPeripheralHIDRequest, PeripheralTransactionResult>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralStartHID,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;

            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        public void Peripheral_StartHIDDisconnect(int msgID, String transactionID, TaskCompleted<ZalbeRaCanvasController, PeripheralTransactionResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, string, PeripheralTransactionResult>(Peripheral_StartHIDDisconnectTask), msgID, transactionID);
        }

        /// <summary>
        /// Fails with NO_CONNECT unless connected, then sends the generic transaction request
        /// through the stop-HID send method.
        /// </summary>
        private PeripheralTransactionResult Peripheral_StartHIDDisconnectTask(int msgiD, string transactionId)
        {
            const string taskName = "Peripheral_StartHIDDisconnectTask";
            
            try
            {
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }

                CanvasPeripheralTransactionRequest requestMsg = new CanvasPeripheralTransactionRequest();
                requestMsg.TransactionId = transactionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> transaction =
                    MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralStopHID,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        public void Peripheral_StartAcquire(int msgID, String transactionID, TaskCompleted<ZalbeRaCanvasController, CanvasPeripheralConnectResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, string, CanvasPeripheralConnectResult>(Peripheral_StartAcquireTask), msgID, transactionID);
        }

        /// <summary>
        /// Fails with NO_CONNECT unless connected. The acquire reply is typed
        /// CanvasPeripheralConnectResult rather than the plain transaction result.
        /// </summary>
        private CanvasPeripheralConnectResult Peripheral_StartAcquireTask(int msgiD, string transactionId)
        {
            const string taskName = "Peripheral_StartAcquireTask";
            
            try
            {
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }

                // Only the transaction id is set on the conference options; every other member
                // keeps its default value.
                CanvasPeripheralConferenceOptions requestMsg = new CanvasPeripheralConferenceOptions();
                requestMsg.TransactionId = transactionId;

                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                MessageTaskTransaction<CanvasPeripheralConferenceOptions, CanvasPeripheralConnectResult> transaction =
                    MessageTaskTransaction<CanvasPeripheralConferenceOptions, CanvasPeripheralConnectResult>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralAcquire,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        public void Peripheral_StartRelease(int msgID, String transactionID, TaskCompleted<ZalbeRaCanvasController, PeripheralTransactionResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {
            base.Execute(onComplete, onError, this, new Func<int, String, PeripheralTransactionResult>(Peripheral_StartReleaseTask), msgID, transactionID);
        }

        /// <summary>
        /// Fails with NO_CONNECT unless connected, then sends the generic transaction request
        /// through the release send method.
        /// </summary>
        private PeripheralTransactionResult Peripheral_StartReleaseTask(int msgiD, string transactionId)
        {
            const string taskName = "Peripheral_StartReleaseTask";
            
            try
            {
                if (!IsConnected())
                {
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.NO_CONNECT,
                                            $"Canvas disconnected ");
                }
                
                CanvasPeripheralTransactionRequest requestMsg = new CanvasPeripheralTransactionRequest();
                requestMsg.TransactionId = transactionId;
                
                Log.Info(Tag, "task." + taskName + "  STARTED  transactionId=" + transactionId);

                MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult> transaction =
                    MessageTaskTransaction<CanvasPeripheralTransactionRequest, PeripheralTransactionResult>.Execute(
                        requestMsg,
                        _canvasMsgHandlerPeripheral.SendPeripheralRelease,
                        SessionDelegationMessageTaskTimeout
                    );

                Log.Info(Tag,
                    string.Format("task.{0}  COMPLETE  transactionId={1} - task = {2}", taskName, transactionId, 1));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, ex));
                throw;
            }
        }

        /// <summary>
        /// Changes how session requests are delegated for the given receiver state, with the
        /// default 31.5-second wait.
        /// </summary>
        public void UpdateSessionDelegationOption(string receiverStateId, String transactionId, SessionDelegationOption option,
            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<string, String, SessionDelegationOption, CanvasUserResponse>(UpdateSessionDelegationOptionTask), receiverStateId, transactionId, option);
        }

        /// <summary>
        /// Sends the new delegation option for one receiver state with the default wait, and logs
        /// the request object on start and on completion.
        /// </summary>
        private CanvasUserResponse UpdateSessionDelegationOptionTask(string receiverStateId, string transactionId, SessionDelegationOption option)
        {
            const string taskName = "UpdateSessionDelegationOptionTask";
            
            try
            {
                UpdateSessionDelegationOptionRequest update = new UpdateSessionDelegationOptionRequest{ ReceiverStateId = receiverStateId, TransactionId = transactionId, SessionDelegationOption = option};

                Log.Info(Tag, string.Format("task.{0} STARTED: {1}", taskName, update));

                MessageTaskTransaction<UpdateSessionDelegationOptionRequest, CanvasUserResponse> transaction =
                    MessageTaskTransaction<UpdateSessionDelegationOptionRequest, CanvasUserResponse>.Execute(update,
                        _canvasMsgHandlerCanvas.SendUpdateSessionDelegationOption, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE: {1}", taskName, update));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }
        
        /// <summary>
        /// Answers a session request raised through the CanvasRequest event, for the given user
        /// session.
        /// </summary>
        public void RespondToCanvasRequest(string receiverStateId, String transactionId, RequestStatus status, string sessionId,
            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError)
        {            
            base.Execute(onComplete, onError, this, new Func<string, String, RequestStatus,string, CanvasUserResponse>(RespondToCanvasRequestTask), receiverStateId, transactionId, status, sessionId);
        }

        /// <summary>
        /// Sends the caller's RequestStatus for one user session with the default 31.5-second wait
        /// and returns the receiver's reply.
        /// </summary>
        private CanvasUserResponse RespondToCanvasRequestTask(string receiverStateId, string transactionId, RequestStatus status, string sessionId)
        {
            const string taskName = "RespondToCanvasRequestTask";
            
            try
            {
                RespondToCanvasRequest respondTo = new RespondToCanvasRequest { ReceiverStateId = receiverStateId, TransactionId = transactionId, RequestStatus = status, CanvasUserSessionId = sessionId};

                Log.Info(Tag, string.Format("task.{0} STARTED: {1}", taskName, respondTo));

                MessageTaskTransaction<RespondToCanvasRequest, CanvasUserResponse> transaction =
                    MessageTaskTransaction<RespondToCanvasRequest, CanvasUserResponse>.Execute(respondTo,
                        _canvasMsgHandlerCanvas.SendRespondToCanvasRequest, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE: {1}", taskName, respondTo));

                return transaction.Response;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", taskName, 0), ex);
                throw;
            }
        }

           
        #region helpers

        /// <summary>
        /// Wraps one request/response exchange with the receiver as a blocking call: the handler
        /// method is invoked with completion and error callbacks, and the signal inherited from
        /// TaskTransactionBase is set when either callback runs.
        /// </summary>
        private class MessageTaskTransaction<TRequest, TResponse> : TaskTransactionBase
        {
            /// <summary>
            /// Every handler send method used above has this shape: it takes the request, a
            /// completion callback with request and response, and an error callback with request,
            /// code, message and data.
            /// </summary>
            public delegate void Method(TRequest request, Action<TRequest, TResponse> onComplete, Action<TRequest, ErrorCodes, string, object> onError);

            private readonly Method _method;

            /// <summary>
            /// Kept private so callers always go through the overload with a timeout, which is the
            /// one that waits on the signal and converts failures into exceptions.
            /// </summary>
            private static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method)
            {
                // The send has already started by the time this returns, because the constructor
                // calls Run.
                return new MessageTaskTransaction<TRequest, TResponse>(request, method);
            }

            /// <summary>
            /// Blocks the calling thread until the handler calls back or the timeout elapses; the
            /// send itself starts inside the constructor, so the wait only begins after the request
            /// has been handed to the handler. A missed wait marks the transaction TimedOut even if
            /// a reply arrives later. Errors and timeouts are always turned into TaskException
            /// here, so a returned transaction is either Complete or still pending, never errored
            /// or timed out.
            /// </summary>
            public static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method, TimeSpan timeout)
            {
                // Signal comes from TaskTransactionBase. WaitOne(TimeSpan) returns false when the
                // span passes without the signal. For example, with the 31.5-second default, a
                // reply arriving at 40 seconds is too late: WaitOne has already returned false.
                var tx = Execute(request, method);
                if (!tx.Signal.WaitOne(timeout))
                {
                    tx.State = Status.TimedOut;
                }
                // Errors are checked before timeouts, so a transaction in the Errored state is
                // reported by its receiver error code, never as TIMEOUT.
                if (tx.IsErrored)
                {
                    // Internal, AuthorizationFailed and NotAuthorized each map to a distinct
                    // canvas error code; the two authorization cases attach the error data as
                    // AuthorizationRequired, which is null when the receiver sent data of another
                    // type. Any other receiver code becomes ERROR_INVALID_RESPONSE with the raw
                    // error data attached.
                    switch (tx.ErrorCode)
                    {
                        case ErrorCodes.Internal:
                            Log.Error(Tag, "task.message  INTERNAL FAILURE  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, tx.ErrorCode, tx.ErrorMessage, tx.Time);
                            // The raw ErrorData object is attached unchanged, whatever its type.
                            throw new TaskException<Object>(Common.Interfaces.Canvas.ErrorCode.INTERNAL_ERROR, String.Format("Receiver errored on the request (code= {0} message {1})", tx.ErrorCode, tx.ErrorMessage), tx.ErrorData);
                        case ErrorCodes.AuthorizationFailed:
                            Log.Error(Tag, "task.message  AUTHORIZATION FAILED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, tx.ErrorCode, tx.ErrorMessage, tx.Time);
                            // Both authorization cases attach the same AuthorizationRequired data
                            // and differ only in the canvas error code and the message text.
                            throw new TaskException<AuthorizationRequired>(Common.Interfaces.Canvas.ErrorCode.AUTHORIZATION_FAILED, "Incorrect passcode", tx.ToErrorData<AuthorizationRequired>());
                        case ErrorCodes.NotAuthorized:
                            Log.Error(Tag, "task.message  NOT AUTHORIZED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, tx.ErrorCode, tx.ErrorMessage, tx.Time);
                            throw new TaskException<AuthorizationRequired>(Common.Interfaces.Canvas.ErrorCode.AUTHORIZATION_REQUIRED, "Passcode required", tx.ToErrorData<AuthorizationRequired>());
                        default:
                            Log.Error(Tag, "task.message  ERROR  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, tx.ErrorCode, tx.ErrorMessage, tx.Time);
                            throw new TaskException<Object>(Common.Interfaces.Canvas.ErrorCode.ERROR_INVALID_RESPONSE, String.Format("Receiver errored on the request (code= {0} message {1})", tx.ErrorCode, tx.ErrorMessage), tx.ErrorData);
                    }
                }
                // Reached both when the wait expired and when the handler reported
                // ErrorCodes.TimedOut, since OnErrored maps that code to the TimedOut state rather
                // than Error.
                if (tx.IsTimedOut)
                {
                    Log.Error(Tag, "task.message  TIMED_OUT  elapsed= {1}  request= {0}", request, tx.Time);
                    // For a wait that simply expired, ErrorCode and ErrorMessage were never set.
                    // The message then shows the code's default value and empty message text.
                    throw new TaskException(Common.Interfaces.Canvas.ErrorCode.TIMEOUT, String.Format("Failed to get a response from the receiver (code= {0} message {1})", tx.ErrorCode, tx.ErrorMessage));
                }
                // When the callback completed the transaction, Response holds the receiver's reply
                // here.
                return tx;
            }

            private TRequest Request { get; set; }
            public TResponse Response { get; private set; }
            /// <summary>
            /// Private, so callers see receiver error codes only through the exceptions Execute
            /// throws.
            /// </summary>
            private ErrorCodes ErrorCode { get; set; }
            public String ErrorMessage { get; private set; }
            private Object ErrorData { get; set; }

            /// <summary>
            /// The class constraint is required for the as-cast, which yields null when ErrorData
            /// is null or of a different type.
            /// </summary>
            private T ToErrorData<T>() where T : class
            {
                return ErrorData as T;
            }

            /// <summary>
            /// The request goes out as soon as the object is built, so the handler may call back
            /// before the constructor returns; state is only read after the wait in Execute.
            /// </summary>
            private MessageTaskTransaction(TRequest request, Method method)
            {
                // Both fields are assigned before Run, because Run and any immediate callback read
                // them.
                Request = request;
                _method = method;
                Run();
            }

            private void Run()
            {
                // The transaction's own instance methods are passed as callbacks, so the handler
                // keeps a reference to this object until it calls one of them.
                _method(Request, OnCompleted, OnErrored);
            }

            /// <summary>
            /// The using block disposes this transaction once the response and Complete state are
            /// recorded; the signal release relies on that disposal, since nothing else here sets
            /// it.
            /// </summary>
            private void OnCompleted(TRequest request, TResponse response)
            {
                using (this)
                {
                    Response = response;
                    State = Status.Complete;
                }
            }

            private void OnErrored(TRequest request, ErrorCodes code, String message, Object data)
            {
                using (this)
                {
                    // The error details are recorded before the state is set, so anything that
                    // observes the new state also sees the code, message and data.
                    ErrorCode = code;
                    ErrorMessage = message;
                    ErrorData = data;
                    // A receiver-side timeout is reported as TimedOut rather than Error so callers
                    // see the TIMEOUT error code instead of a generic receiver error.
                    State = code.Equals(ErrorCodes.TimedOut) ? Status.TimedOut : Status.Errored;
                }
            }
        }

        #endregion

        #region callbacks


        /// <summary>
        /// peripheral status has changed
        /// a message can contain one or more statuses
        /// notify UX user interface based on status details
        /// </summary>
        /// <param name="msgTypeHandlerPeripheralAPI"></param>
        /// <param name="statusChange"></param>
        private void OnPeripheralStatusChanged(MsgTypeHandlerPeripheralAPI msgTypeHandlerPeripheralAPI, PeripheralStatusChangedEventArgs statusChange)
        {
            Log.Info(Tag, $"OnPeripheralStatusChanged - received: [{statusChange}]");

            // With no subscribers the null-conditional call does nothing. Subscribers run
            // synchronously inside the handler's event, with this controller as the sender.
            PeripheralStatusChanged?.Invoke(this, statusChange);
        }

        private void OnLayoutStatesChangedEvent(MsgTypeHandlerCanvasAPI msgTypeHandlerCanvasApi, StatesChangedEventArgs userStateList)
        {
            Log.Info(Tag, $"OnLayoutStatesChangedEvent - received: [{userStateList}]");

            // Passes the handler's StatesChangedEventArgs through unchanged, with the controller
            // replacing the handler as the sender.
            LayoutStatesChanged?.Invoke(this, userStateList);
        }


        /// <summary>
        /// The sender parameter is typed object here, unlike the other handler callbacks, which
        /// take the handler type.
        /// </summary>
        private void OnCanvasStatusEvent(object sender, CanvasStatusEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasStatusEvent)} - received: [{args}]");

            // Forwards the status arguments unchanged; nothing on the controller is updated from
            // them.
            CanvasStatus?.Invoke(this, args);
        }

        private void OnCanvasRequestEvent(MsgTypeHandlerCanvasAPI sender, CanvasRequestEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasRequestEvent)} - received: [{args}]");

            // Subscribers are expected to answer through RespondToCanvasRequest with the request's
            // ids.
            CanvasRequest?.Invoke(this, args);
        }


        /// <summary>
        /// Only logged, and not re-raised, since this controller exposes no user-list event. Throws
        /// if UserList or Users is null.
        /// </summary>
        private void OnCanvasUserListChanged(MsgTypeHandlerCanvasAPI sender, UserListChangedEventArgs args)
        {
            // The line starts with the receiver state id, and each user then adds its own
            // semicolon-terminated segment.
            StringBuilder builder = new StringBuilder("ReceiverStateId: " + args.ReceiverStateId + ";");

            foreach (User user in args.UserList.Users)
            {
                // For receiver state r with users u1 (id 1) and u2 (id 2), the logged text is
                // "ReceiverStateId: r; User Name: u1, User Id: 1; User Name: u2, User Id: 2".
                builder.Append(" User Name: " + user.CanvasUserName + ", User Id: " + user.Uuid + ";");
            }

            // TrimEnd removes every trailing semicolon, so the log line ends without a separator.
            Log.Info(Tag, "OnCanvasUserListChanged: " + builder.ToString().TrimEnd(';'));           
        }


        /// <summary>
        /// Sender-level connection events are relayed as-is; they do not update the connection
        /// status the Is* methods report.
        /// </summary>
        private void OnSenderConnectEvent(object sender)
        {
            Log.Info(Tag, "OnSenderConnectEvent - received");

            // The sender argument from the sender is dropped, and the controller is passed
            // instead.
            RaiseSenderConnected(this);
        }

        private void OnSenderDisconnectEvent(object sender)
        {
            Log.Info(Tag, "OnSenderDisconnectEvent - received");

            // The connection status field is left unchanged, so IsConnected can still return true
            // after this event.
            RaiseSenderDisconnected(this);
        }

        private void OnSenderErrorEvent(object sender)
        {
            // Only writes a log line; it raises no event and changes no state.
            Log.Info(Tag, "OnSenderErrorEvent - received");
        }

        private void RaiseSenderConnected(object sender)
        {
            // Subscribers receive the controller itself, whatever argument was passed to this
            // method.
            Connected?.Invoke(this);
        }
        

        private void RaiseSenderDisconnected(object sender)
        {
            // Subscribers receive the controller itself, whatever argument was passed to this
            // method.
            Disconnected?.Invoke(this);
        }

             #endregion

        /// <summary>
        /// Zero-valued Disconnected is also the field's default before Initialize runs.
        /// </summary>
        public enum ConnectionStatus
        {
            Disconnected,
            /// <summary>
            /// Only ConnectTask assigns this value, and it does so before anything is sent.
            /// </summary>
            Connecting,
            /// <summary>
            /// Only a ConnectTask that has passed all its checks assigns this value.
            /// </summary>
            Connected,
            /// <summary>
            /// Only DisconnectTask assigns this value, and only while its disconnect exchange is in
            /// flight.
            /// </summary>
            Disconnecting
        }
    }
}
