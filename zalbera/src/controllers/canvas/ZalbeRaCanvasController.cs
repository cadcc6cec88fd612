/*
 * A singleton controller drives one canvas messaging channel and the receiver requests sent over
 * it. InitializeTask must run first: it wires the shared ZalbeRaCanvasSender to a new
 * AmCanvasJsonMsgHandler and subscribes to both objects' events. After that, ConnectTask opens a
 * channel, RegisterCanvasUserTask announces this machine, and the presentation and user tasks each
 * send one request. Every public method hands its private task to the base class's Execute with
 * the caller's completion and error callbacks. Each task blocks inside MessageTaskTransaction
 * until the handler answers or a timeout passes. The tasks share _connectionStatus,
 * _registrationStatus and _channelId, and handler and sender events are re-raised with the
 * controller as sender.
 */
#region Imports

using System;
using System.Text;
using CSharp.Toolkit.Logging;
using zalbera.controllers.canvas.messaging;
using zalbera.services;
using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.messaging.data.Enums;
using zalbera.services.definitions;

#endregion

namespace zalbera.controllers.canvas {
    /// <summary>
    /// Derives from ComponentModel, which supplies the Execute overloads that run each task and
    /// report through the TaskCompleted and TaskErrored callbacks.
    /// </summary>
    public class ZalbeRaCanvasController : zalbera.services.ComponentModel {
        #region Fields

        /// <summary>
        /// Connection life cycle stored in _connectionStatus. Disconnected is the first member, so
        /// it is also the value the field holds before InitializeTask sets it.
        /// </summary>
        public enum ConnectionStatus {
            Disconnected,
            Connecting,
            Connected,
            Disconnecting
        }

        /// <summary>
        /// Created eagerly when the type is initialized. The constructor is private, so Instance is
        /// the only way to reach the controller.
        /// </summary>
        private static readonly ZalbeRaCanvasController _instance = new ZalbeRaCanvasController();
        private const string Tag = "zalbera.canvas";
        /// <summary>
        /// Only used to derive DefaultMessageTaskTimeout.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// 30 s plus 1.5 s gives 31.5 s. This is how long MessageTaskTransaction.Execute blocks for
        /// most requests before marking them timed out.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTaskTimeout = DefaultMessageTimeout + TimeSpan.FromSeconds(1.5);
        /// <summary>
        /// Longer 65 s wait, used only by StartPresentationTask and SetFullScreenPresentationTask.
        /// </summary>
        private static readonly TimeSpan SessionDelegationMessageTaskTimeout = TimeSpan.FromSeconds(65);

        private TimeSpan _timeout = TimeSpan.FromSeconds(45);
        /// <summary>
        /// Process-wide sender singleton. InitializeTask attaches this controller's events and
        /// message handler to it.
        /// </summary>
        private readonly ZalbeRaCanvasSender _canvasSender = ZalbeRaCanvasSender.Instance;
        /// <summary>
        /// Holds the channel id the receiver returns from a successful connect. DisconnectTask
        /// sends it and then always resets it to empty.
        /// </summary>
        private string _channelId = String.Empty;
        private ZalbeRaCanvasEndpoint _canvasEndpoint;
        private AmCanvasJsonMsgHandler _canvasMsgHandler;
        /// <summary>
        /// Moves through Registering, Registered, Deregistering, Unregistered and Unknown as the
        /// register and deregister tasks run. ConnectTask and DisconnectTask failures force it back
        /// to Unregistered.
        /// </summary>
        private RegistrationStatus _registrationStatus = RegistrationStatus.Unregistered;
        /// <summary>
        /// Written only inside the connect and disconnect tasks and InitializeTask. The Is* methods
        /// below read it.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private string _currentUser = "";
        private string _receiverStateId = "";
        private string _sessionId = "";
        private bool _encryptChannel;
        private bool _validateServerCert;

        #endregion

        #region Singleton

        /// <summary>
        /// Passes Tag to the base class, the same tag used for every log line here.
        /// </summary>
        private ZalbeRaCanvasController()
            : base(Tag) {
        }

        /// <summary>
        /// The single shared controller. All callers use the same state and channel.
        /// </summary>
        public static ZalbeRaCanvasController Instance {
            get { return _instance; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the shared sender reports a connection, not when ConnectTask finishes. The
        /// handler passes the controller itself.
        /// </summary>
        public event Action<ZalbeRaCanvasController> Connected;
        public event Action<ZalbeRaCanvasController> Disconnected;
        /// <summary>
        /// These three events re-raise the message handler's events, replacing the sender with this
        /// controller.
        /// </summary>
        public event Action<ZalbeRaCanvasController, StatesChangedEventArgs> LayoutStatesChanged;
        public event Action<ZalbeRaCanvasController, CanvasStatusEventArgs> CanvasStatus;
        public event Action<ZalbeRaCanvasController, CanvasRequestEventArgs> CanvasRequest;

        #endregion

        #region Properties

        /// <summary>
        /// Each of these four checks compares the current _connectionStatus with one value. No
        /// locking is involved, so the result is a snapshot.
        /// </summary>
        public bool IsConnected() {
            return _connectionStatus == ConnectionStatus.Connected;
        }

        public bool IsConnecting() {
            return _connectionStatus == ConnectionStatus.Connecting;
        }

        public bool IsDisconnected() {
            return _connectionStatus == ConnectionStatus.Disconnected;
        }

        public bool IsDisconnecting() {
            return _connectionStatus == ConnectionStatus.Disconnecting;
        }

        /// <summary>
        /// The private setter is used by ConnectTask. DisconnectTask writes the backing field
        /// directly.
        /// </summary>
        public string ChannelId {
            get { return _channelId; }
            private set { _channelId = value; }
        }

        public string CurrentUser {
            get { return _currentUser; }
            private set { _currentUser = value; }
        }

        public string ReceiverStateId {
            get { return _receiverStateId; }
            private set { _receiverStateId = value; }
        }

        public string SessionId {
            get { return _sessionId; }
            private set { _sessionId = value; }
        }

        /// <summary>
        /// Set by SetEncryptSetting and read by ConnectTask when it creates the channel.
        /// </summary>
        public bool EncryptChannel {
            get { return _encryptChannel; }
            private set { _encryptChannel = value; }
        }

        public bool ValidateServerCertificate {
            get { return _validateServerCert; }
            private set { _validateServerCert = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing. All setup for this controller is done by InitializeTask.
        /// </summary>
        protected override void EnsureLoaded() {
        }

        //----------------------------------------------------------------------------------------------------

        public void Initialize(TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Must complete before any other operation, because the message handler that every
            // request task uses is created in InitializeTask.
            Execute(false, onComplete, onError, this, (Action) InitializeTask);
        }

        //----------------------------------------------------------------------------------------------------

        private void InitializeTask() {
            // Any exception is logged and rethrown so Execute can report it through onError.
            try {
                Log.Info(Tag, "task.initialize  STARTED");

                // create a bridge and start listening for a request.
                _canvasEndpoint = new ZalbeRaCanvasEndpoint(this);

                // The shared sender is initialized before its events are hooked and before the
                // handler is registered on it.
                _canvasSender.Initialize();

                // Both statuses are reset, so re-initializing puts the controller back to
                // Disconnected and Unregistered.
                _registrationStatus = RegistrationStatus.Unregistered;
                _connectionStatus = ConnectionStatus.Disconnected;

                // Subscriptions are added with += on the sender singleton, so each further
                // Initialize adds one more handler per event and Connected or Disconnected would
                // then fire once per added handler.
                _canvasSender.Connected += OnSenderConnectEvent;
                _canvasSender.Disconnected += OnSenderDisconnectEvent;

                // A new handler is created and initialized before being registered with the sender
                // below. All Send* methods used by the tasks belong to this instance.
                _canvasMsgHandler = new AmCanvasJsonMsgHandler();
                _canvasMsgHandler.Initialize();

                // register the ZalbeRa Json message handler
                _canvasSender.RegisterMessageHandler(_canvasMsgHandler);

                // Handler notifications are forwarded to this controller's public events by the
                // On*Event methods near the end of the class.
                _canvasMsgHandler.LayoutStatesChanged += OnLayoutStatesChangedEvent;
                _canvasMsgHandler.CanvasStatus += OnCanvasStatusEvent;
                _canvasMsgHandler.CanvasRequest += OnCanvasRequestEvent;

                // The user list change is only logged. No public event corresponds to it.
                _canvasMsgHandler.UserListChanged += OnCanvasUserListChanged;

                Log.Info(Tag, "task.initialize  COMPLETE");
            } catch (Exception ex) {
                // Logs the failure with its exception, then rethrows it unchanged.
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void SetEncryptSetting(bool encChannel, bool validateServerCert) {
            // Only affects channels created later. ConnectTask reads _encryptChannel at the moment
            // it calls CreateChannel.
            _encryptChannel = encChannel;
            _validateServerCert = validateServerCert;
        }

        //----------------------------------------------------------------------------------------------------

        public void Connect(string address, TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Runs ConnectTask with the address. Success or a TaskException is reported through
            // the callbacks.
            Execute(onComplete, onError, this, (Action<string>) ConnectTask, address);
        }

        private void ConnectTask(string address) {
            // Set before any work so that DisconnectTask, seeing Connecting, refuses instead of
            // sending a disconnect for a channel that does not exist yet.
            _connectionStatus = ConnectionStatus.Connecting;

            try {
                // CreateChannel returns the channel id or an empty string on failure. The
                // encryption flag comes from SetEncryptSetting.
                var channelId = _canvasSender.CreateChannel(address, 58887, _encryptChannel);
                // An empty id ends the connect before any message is sent. The outer catch logs
                // again and rethrows this TaskException.
                if (channelId == string.Empty) {
                    _connectionStatus = ConnectionStatus.Disconnected;
                    Log.Error(Tag, "task.connectCanvas - Unable to create channel");
                    throw new TaskException(ErrorCode.CanvasConnectFailed, "Unable to create channel");
                }

                // Sends the connect request over the new channel and blocks up to 31.5 s. Execute
                // already throws for errored and timed-out replies, so normal failures arrive in
                // the catch below.
                var transaction = MessageTaskTransaction<CanvasConnectRequest, CanvasConnectResponse>
                    .Execute(new CanvasConnectRequest { ChannelId = channelId }, _canvasMsgHandler.SendConnectCanvas, DefaultMessageTaskTimeout);

                // Each failed check below resets both statuses before throwing, so a failed
                // connect never leaves the controller in Connecting.
                if (transaction.IsErrored) {
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasConnectFailed, transaction.ErrorMessage);
                }

                // Each failed check also uses its own ErrorCode, TimedOut here versus
                // CanvasConnectFailed, so callers can tell the cases apart.
                if (transaction.IsTimedOut) {
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(ErrorCode.TimedOut, "Connect canvas timed-out.");
                }

                // Covers a transaction that ended neither errored, timed out nor complete.
                if (!transaction.IsComplete) {
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasConnectFailed, "Connect canvas user failed.");
                }
                // The receiver can answer successfully yet refuse. Its Reason text becomes the
                // exception message.
                if (!transaction.Response.Connected) {
                    _connectionStatus = ConnectionStatus.Disconnected;
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.connectCanvas - failed: {0} | task: {1}", transaction.Response.Reason, transaction);
                    throw new TaskException(ErrorCode.CanvasConnectFailed, transaction.Response.Reason);
                }

                // The stored id is the one in the receiver's response, not the id CreateChannel
                // returned. Later disconnects use this value.
                ChannelId = transaction.Response.ChannelId;

                Log.Info(Tag, "task.connectCanvas  COMPLETE  channelId= {0} task= {1}", channelId, transaction);
                // Connected is set only after every check has passed.
                _connectionStatus = ConnectionStatus.Connected;

            } catch (Exception ex) {
                // Any exception, including the TaskExceptions thrown above, resets both statuses
                // and is rethrown to Execute.
                Log.Error(Tag, "task.registerCanvasUser  EXCEPTION  {0}", ex);
                _connectionStatus = ConnectionStatus.Disconnected;
                _registrationStatus = RegistrationStatus.Unregistered;
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void Disconnect(TaskCompleted<ZalbeRaCanvasController> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Runs DisconnectTask through the base Execute. Disconnecting while already
            // disconnected completes without sending anything.
            Execute(onComplete, onError, this, (Action) DisconnectTask);
        }

        private void DisconnectTask() {
            try {
                // Which branch runs depends on the current status. Connected falls to the default
                // branch, the only one that sends a request.
                switch (_connectionStatus) {
                    // Both transitional states throw without changing _connectionStatus. The catch
                    // still marks the registration Unregistered, and finally still clears
                    // _channelId.
                    case ConnectionStatus.Connecting: {
                        throw new TaskException(ErrorCode.InvalidConnectState, "Controller is stuck in the connecting state");
                    }
                    case ConnectionStatus.Disconnecting: {
                        throw new TaskException(ErrorCode.InvalidDisconnectState, "Controller is stuck in the disconnecting state");
                    }
                    // Already disconnected: returns without error. The finally block still clears
                    // _channelId.
                    case ConnectionStatus.Disconnected: {
                        return;
                    }
                    // Reached only when the status is Connected.
                    default: {
                        // Without a channel id there is nothing to address. The status is forced
                        // to Disconnected before throwing.
                        if (_channelId == string.Empty) {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            Log.Error(Tag, "task.connectCanvas - Unable to disconnect channel - null ChannelID");
                            throw new TaskException(ErrorCode.CanvasDisconnectFailed, "Unable to disconnect channel - null ChannelID");
                        }

                        // Marks the transition so a second DisconnectTask started meanwhile throws
                        // InvalidDisconnectState.
                        _connectionStatus = ConnectionStatus.Disconnecting;

                        MessageTaskTransaction<CanvasDisconnectReq, CanvasDisconnectResp> transaction;
                        // The outer catch does not reset _connectionStatus, so this inner catch is
                        // what keeps a throwing Execute, for example on timeout or receiver error,
                        // from leaving the state at Disconnecting.
                        try {
                            transaction = MessageTaskTransaction<CanvasDisconnectReq, CanvasDisconnectResp>
                                .Execute(new CanvasDisconnectReq {ChannelId = _channelId}, _canvasMsgHandler.SendDisconnectCanvas, DefaultMessageTaskTimeout);
                        } catch {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            throw;
                        }
                        // Each check below mirrors ConnectTask. It resets both statuses, logs the
                        // transaction and throws its own error code.
                        if (transaction.IsErrored) {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            _registrationStatus = RegistrationStatus.Unregistered;
                            Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                            throw new TaskException(ErrorCode.CanvasDisconnectFailed, transaction.ErrorMessage);
                        }

                        if (transaction.IsTimedOut) {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            _registrationStatus = RegistrationStatus.Unregistered;
                            Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                            throw new TaskException(ErrorCode.TimedOut, "Disconnect canvas timed-out.");
                        }

                        if (!transaction.IsComplete) {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            _registrationStatus = RegistrationStatus.Unregistered;
                            Log.Error(Tag, "task.disconnectCanvas  {0}", transaction);
                            throw new TaskException(ErrorCode.CanvasDisconnectFailed, "Disconnect canvas failed.");
                        }
                        // A completed reply whose ClosedCleanly is false still counts as a
                        // failure. The receiver's Reason becomes the message.
                        if (!transaction.Response.ClosedCleanly) {
                            _connectionStatus = ConnectionStatus.Disconnected;
                            _registrationStatus = RegistrationStatus.Unregistered;
                            Log.Error(Tag, "task.disconnectCanvas - failed: {0} | task: {1}", transaction.Response.Reason, transaction);
                            throw new TaskException(ErrorCode.CanvasDisconnectFailed, transaction.Response.Reason);
                        }

                        Log.Info(Tag, "task.disconnectCanvas  COMPLETE  channelId= {0} task= {1}", _channelId, transaction);

                        // Only a clean close reaches this line. The registration status is left as
                        // it was.
                        _connectionStatus = ConnectionStatus.Disconnected;
                        break;
                    }
                }
            } catch (Exception ex) {
                // Every failure path, including the transitional-state throws, ends with the
                // registration Unregistered.
                Log.Error(Tag, "task.registerCanvasUser  EXCEPTION  {0}", ex);
                _registrationStatus = RegistrationStatus.Unregistered;
                throw;
            }
            finally {
                // Runs on success, early return and failure alike, so after any DisconnectTask the
                // channel id is empty and a later disconnect takes the empty-id branch.
                _channelId = string.Empty;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void RegisterCanvasUser(string passcode, string canvasSourceUserId, SessionDelegationOption option, TaskCompleted<ZalbeRaCanvasController, CanvasOperationResult> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // The TaskCompleted callback receives the receiver's CanvasOperationResult.
            Execute(onComplete, onError, this, (Func<string, string, SessionDelegationOption, CanvasOperationResult>) RegisterCanvasUserTask, passcode, canvasSourceUserId, option);
        }

        private CanvasOperationResult RegisterCanvasUserTask(string passcode, string canvasSourceUserId, SessionDelegationOption option) {
            try {
                // The user name and culture come from the settings view model resolved through
                // Caliburn.Micro's IoC container at call time.
                var settingsViewModel = Caliburn.Micro.IoC.Get<zalbera.ViewModels.SettingsViewModel>();

                // The caller's canvasSourceUserId fills both Uuid and DeviceId. Host, model, OS
                // and manufacturer come from SystemInfo, and the feature list is sent empty.
                var user = new CanvasUser {
                    UserName = settingsViewModel.UserName,
                    Uuid = canvasSourceUserId,
                    ApiVersion = "1.0",
                    DeviceId = canvasSourceUserId,
                    DeviceName = zalbera.utilities.SystemInfo.Hostname,
                    ModelName = zalbera.utilities.SystemInfo.Computer.Model,
                    OsVersion = zalbera.utilities.SystemInfo.OS.VersionString,
                    Manufacturer = zalbera.utilities.SystemInfo.Computer.Manufacturer,
                    Passcode = passcode,
                    SessionDelegationOption = option,
                    Language = settingsViewModel.SelectedCulture.CultureInfo.Name,
                    SupportedFeatures = new Feature[] { }
                };

                // Builds one VideoDisplay per SystemInfo video source, in enumeration order.
                var videoDisplays = new System.Collections.Generic.List<VideoDisplay>();
                // Dpi is the source's Dpi height cast to long. Resolution is the source's
                // Resolution turned into a string.
                foreach (zalbera.utilities.SystemInfo.VideoSource videoSource in zalbera.utilities.SystemInfo.VideoSources) {
                    var videoDisplay = new VideoDisplay {
                        IsPrimary = videoSource.IsPrimary,
                        Resolution = videoSource.Resolution.ToString(),
                        Dpi = (long) videoSource.Dpi.Height
                    };
                    videoDisplays.Add(videoDisplay);
                    // VideoResolution copies the primary display's resolution. If several sources
                    // are primary the last one wins, and if none is primary it is not set here.
                    if (videoDisplay.IsPrimary) {
                        user.VideoResolution = videoDisplay.Resolution;
                    }
                }
                // Stored as an array, even when it is empty.
                user.VideoDisplays = videoDisplays.ToArray();
                
                // The user object is wrapped in CanvasUserInfo, the request type
                // SendRegisterCanvasUser takes.
                var canvasUserInfo = new CanvasUserInfo {CanvasUser = user};

                Log.Info(Tag, "task.registerCanvasUser  STARTED  system id = " + user.Uuid);
                // Set just before sending. Every outcome below replaces it with Registered or
                // Unregistered.
                _registrationStatus = RegistrationStatus.Registering;

                // Blocks up to 31.5 s. A wrong or missing passcode surfaces from Execute as
                // LoginRejected or LoginRequired, carrying AuthorizationRequired data.
                var transaction = MessageTaskTransaction<CanvasUserInfo, CanvasOperationResult>
                    .Execute(canvasUserInfo, _canvasMsgHandler.SendRegisterCanvasUser, DefaultMessageTaskTimeout);

                if (transaction.IsErrored) {
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasRegisterFailed, transaction.ErrorMessage);
                }

                if (transaction.IsTimedOut) {
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.TimedOut, "Register canvas user timed-out.");
                }

                // Covers a transaction that ended neither errored, timed out nor complete, and
                // marks the registration Unregistered.
                if (!transaction.IsComplete) {
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.registerCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasRegisterFailed, "Register canvas user failed.");
                }

                Log.Info(Tag, string.Format("task.registerCanvasUser  COMPLETE  system id = {0} task= {1}", user.Uuid, transaction));
                // Registered only after a complete reply. The response object is returned
                // unchanged to the completion callback.
                _registrationStatus = RegistrationStatus.Registered;
                return transaction.Response;
            } catch (Exception ex) {
                // Exceptions from Execute land here too, so every failure leaves the registration
                // Unregistered.
                Log.Error(Tag, "task.registerCanvasUser  EXCEPTION  {0}", ex);
                _registrationStatus = RegistrationStatus.Unregistered;
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void DeRegisterCanvasUser(string receiverStateId, string transactionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Forwards the receiver state and transaction ids to the task unchanged.
            Execute(onComplete, onError, this, (Func<string, string, CanvasUserResponse>) DeRegisterCanvasUserTask, receiverStateId, transactionId);
        }

        private CanvasUserResponse DeRegisterCanvasUserTask(string receiverStateId, string transactionId) {
            try {
                var deregisterRequest = new DeRegisterCanvasUser {ReceiverStateId = receiverStateId, TransactionId = transactionId};

                Log.Info(Tag, "task.deregisterCanvasUser  STARTED  receiverStateId= " + receiverStateId + ", transactionId=" + transactionId);
                // Set before sending. Failures below set Unregistered or Unknown.
                _registrationStatus = RegistrationStatus.Deregistering;

                var transaction = MessageTaskTransaction<DeRegisterCanvasUser, CanvasUserResponse>
                    .Execute(deregisterRequest, _canvasMsgHandler.SendDeregisterCanvasUser, DefaultMessageTaskTimeout);

                // An errored or timed-out deregistration leaves the receiver-side result
                // uncertain, which is why these branches set Unknown.
                if (transaction.IsErrored) {
                    _registrationStatus = RegistrationStatus.Unknown;
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasDeregisterFailed, transaction.ErrorMessage);
                }

                if (transaction.IsTimedOut) {
                    _registrationStatus = RegistrationStatus.Unknown;
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.TimedOut, "Deregister canvas user timed-out.");
                }

                if (!transaction.IsComplete) {
                    // This value is short-lived: the TaskException thrown next is caught below,
                    // and the catch sets Unknown, so every failure of this task ends as Unknown.
                    _registrationStatus = RegistrationStatus.Unregistered;
                    Log.Error(Tag, "task.deregisterCanvasUser  {0}", transaction);
                    throw new TaskException(ErrorCode.CanvasDeregisterFailed, "Deregister canvas user failed.");
                }

                Log.Info(Tag, string.Format("task.deregisterCanvasUser  COMPLETE  receiverStateId= {0} task= {1}", receiverStateId, transaction));
                _registrationStatus = RegistrationStatus.Registered;
                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.deregisterCanvasUser  EXCEPTION  {0}", ex));
                // Overrides whatever status the failing branch set.
                _registrationStatus = RegistrationStatus.Unknown;
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void GetZalbeRaInformation(string receiverStateId, TaskCompleted<ZalbeRaCanvasController, CanvasZalbeRaReceiverConfig> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Passes the receiver state id to the task. The completion callback receives the
            // receiver's configuration object.
            Execute(onComplete, onError, this, (Func<string, CanvasZalbeRaReceiverConfig>) GetZalbeRaInformationTask, receiverStateId);
        }

        private CanvasZalbeRaReceiverConfig GetZalbeRaInformationTask(string receiverStateIdArg) {
            try {
                var canvasGetZalbeRaInformation = new CanvasGetZalbeRaInformation { receiverStateId = receiverStateIdArg };

                Log.Info(Tag, "task.GetZalbeRaInformation  STARTED  receiverStateId= {0}", receiverStateIdArg);

                // This task relies entirely on Execute throwing for errored or timed-out replies
                // and makes no IsComplete check before returning Response.
                var transaction = MessageTaskTransaction<CanvasGetZalbeRaInformation, CanvasZalbeRaReceiverConfig>
                    .Execute(canvasGetZalbeRaInformation, _canvasMsgHandler.SendGetZalbeRaInfo, DefaultMessageTaskTimeout);

                Log.Info(Tag, "task.GetZalbeRaInformation  COMPLETE  receiverStateId= {0} task= {1}", receiverStateIdArg, transaction);

                // The registration and connection statuses are not touched by this query.
                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, "task.GetZalbeRaInformation  EXCEPTION  {0}", ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void PausePresentation(string receiverStateId, string transactionId, string canvasUserId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // The caller's canvasUserId becomes the task's sessionId and is sent as
            // SourceSessionId.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) PausePresentationTask, receiverStateId, transactionId, canvasUserId);
        }

        /// <summary>
        /// Like the other presentation tasks, this sends one request, waits up to 31.5 s and
        /// returns the receiver's CanvasUserResponse. The rethrown exception carries the receiver's
        /// error through Execute.
        /// </summary>
        private CanvasUserResponse PausePresentationTask(string receiverStateId, string transactionId, string sessionId) {
            try {
                var canvasPausePresentation = new CanvasPausePresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sessionId };

                Log.Info(Tag, "task.PausePresentationTask STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - canvasUserId=" + sessionId);

                var transaction = MessageTaskTransaction<CanvasPausePresentation, CanvasUserResponse>
                    .Execute(canvasPausePresentation, _canvasMsgHandler.SendPausePresentation, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - canvasUserId= {3} task= {4}", 
                    "PausePresentationTask", receiverStateId, transactionId, sessionId, transaction));

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "PausePresentationTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void MutePresentation(string receiverStateId, string transactionId, string sourceSessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Arguments keep the public order: receiver state id, transaction id, then source
            // session id.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) MutePresentationTask, receiverStateId, transactionId, sourceSessionId);
        }

        /// <summary>
        /// The request sent is CanvasMutePresentation built from the three ids. The status fields
        /// are not changed.
        /// </summary>
        private CanvasUserResponse MutePresentationTask(string receiverStateId, string transactionId, string sourceSessionId) {
            try {
                var feature = new Feature {ApiVersion = 1, FeatureType = FeatureType.Mute};

                new FeatureState {FeatureKey = "muteFeatureKey", FeatureType = feature};
                var presentationRequest = new CanvasMutePresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sourceSessionId };

                Log.Info(Tag, "task.MutePresentationTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId);

                var transaction = MessageTaskTransaction<CanvasMutePresentation, CanvasUserResponse>
                    .Execute(presentationRequest, _canvasMsgHandler.SendMutePresentation, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}"
                    , "MutePresentationTask", receiverStateId, transactionId, transaction));

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "MutePresentationTask", ex));
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void UnMutePresentation(string receiverStateId, string transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Same shape as MutePresentation but sends CanvasUnMutePresentation.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) UnMutePresentationTask, receiverStateId, transactionId, sessionId);
        }

        private CanvasUserResponse UnMutePresentationTask(string receiverStateId, string transactionId, string sessionId) {
            try {
                // The sessionId argument is sent as SourceSessionId, as in the other presentation
                // requests.
                var unMutePresentation = new CanvasUnMutePresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sessionId };

                Log.Info(Tag, "task.UnMutePresentationTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId);

                var transaction = MessageTaskTransaction<CanvasUnMutePresentation, CanvasUserResponse>
                    .Execute(unMutePresentation, _canvasMsgHandler.SendUnMutePresentation, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}"
                    , "UnMutePresentationTask", receiverStateId, transactionId, transaction));

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "UnMutePresentationTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void StartPresentation(string receiverStateId, string transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Uses the same three ids as the other presentation calls. The task waits longer than
            // most.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) StartPresentationTask, receiverStateId, transactionId, sessionId);
        }

        private CanvasUserResponse StartPresentationTask(string receiverStateIdArg, string transactionId, string sessionId) {
            try {
                var canvasStartPresentation = new CanvasStartPresentation { ReceiverStateId = receiverStateIdArg, TransactionId = transactionId, SourceSessionId = sessionId };

                Log.Info(Tag, string.Format("task.{0}  STARTED  receiverStateId= {1} - sessionId= {2}", "StopPresentationTask", 0, 1), receiverStateIdArg, sessionId);

                // Uses the 65 s SessionDelegationMessageTaskTimeout instead of 31.5 s, so the
                // caller can be blocked for over a minute before a TimedOut TaskException.
                var transaction = MessageTaskTransaction<CanvasStartPresentation, CanvasUserResponse>
                    .Execute(canvasStartPresentation, _canvasMsgHandler.SendStartPresentation, SessionDelegationMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} task= {2}", "StopPresentationTask", 0, 1), receiverStateIdArg, transaction);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "StopPresentationTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void StopPresentation(string receiverStateId, string transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Runs StopPresentationTask with the three ids in the same order.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) StopPresentationTask, receiverStateId, transactionId, sessionId);
        }

        private CanvasUserResponse StopPresentationTask(string receiverStateId, string transactionId, string sessionId) {
            try {
                var canvasStopPresentation = new CanvasStopPresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sessionId };

                Log.Info(Tag, "task.StopPresentationTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId " + transactionId + " - sessionId= " + sessionId);

                // Waits the default 31.5 s. A timeout or receiver error propagates as a
                // TaskException from Execute.
                var transaction = MessageTaskTransaction<CanvasStopPresentation, CanvasUserResponse>
                    .Execute(canvasStopPresentation, _canvasMsgHandler.SendStopPresentation, DefaultMessageTaskTimeout);

                Log.Info(Tag, "task.StopPresentationTask  COMPLETE  receiverStateId= " + receiverStateId + " - transactionId " + transactionId + " - sessionId= " + sessionId);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "StopPresentationTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        internal void SwapPresentation(string receiverStateId, string transactionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Internal, unlike the other operations. It takes only the receiver state and
            // transaction ids, with no session id.
            Execute(onComplete, onError, this, (Func<string, string, CanvasUserResponse>) SwapPresentationTask, receiverStateId, transactionId);
        }

        private CanvasUserResponse SwapPresentationTask(string receiverStateId, string transactionId) {
            try {
                // The request type is SwapPresentation, distinct from this controller's
                // SwapPresentation method of the same name.
                var canvasSwapPresentation = new SwapPresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId };

                Log.Info(Tag, "task.SwapPresentationTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId " + transactionId);

                var transaction = MessageTaskTransaction<SwapPresentation, CanvasUserResponse>
                    .Execute(canvasSwapPresentation, _canvasMsgHandler.SendSwapPresentation, DefaultMessageTaskTimeout);

                Log.Info(Tag, "task.SwapPresentationTask  COMPLETE  receiverStateId= " + receiverStateId + " - transactionId " + transactionId);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "SwapPresentationTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void DisconnectCanvasUser(string receiverStateId, string transactionId, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Sends a disconnect for one canvas user. It does not touch this controller's channel
            // or _connectionStatus, unlike Disconnect.
            Execute(onComplete, onError, this, (Func<string, string, string, CanvasUserResponse>) DisconnectCanvasUserTask, receiverStateId, transactionId, sessionId);
        }

        private CanvasUserResponse DisconnectCanvasUserTask(string receiverStateId, string transactionId, string sessionId) {
            try {
                // The session id is sent as SourceSessionId to pick the user to drop.
                var canvasDisconnect = new CanvasDisconnect { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sessionId };

                Log.Info(Tag, "task.DisconnectCanvasUserTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - sessionId= " + sessionId);

                var transaction = MessageTaskTransaction<CanvasDisconnect, CanvasUserResponse>
                    .Execute(canvasDisconnect, _canvasMsgHandler.SendDisconnectCanvasUser, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", "DisconnectCanvasUserTask", receiverStateId, transactionId, transaction), receiverStateId);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "DisconnectCanvasUserTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void RenameCanvasUser(string receiverStateId, string transactionId, string sessionId, string userName, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // The public signature takes sessionId before userName, but the Execute arguments are
            // reordered to userName then sessionId to match RenameCanvasUserTask's parameters.
            // Keep both in step when editing either.
            Execute(onComplete, onError, this, (Func<string, string, string, string, CanvasUserResponse>) RenameCanvasUserTask, receiverStateId, transactionId, userName, sessionId);
        }

        /// <summary>
        /// The session id goes to CanvasUserSessionId, not SourceSessionId as in the presentation
        /// requests.
        /// </summary>
        private CanvasUserResponse RenameCanvasUserTask(string receiverStateId, string transactionId, string userName, string sessionId) {
            try {
                var canvasRenameCanvasUser = new CanvasRenameCanvasUser { ReceiverStateId = receiverStateId, TransactionId = transactionId, UserName = userName, CanvasUserSessionId = sessionId };

                Log.Info(Tag, "task.RenameCanvasUserTask  STARTED  receiverStateId= " + receiverStateId + " - transactionId= " + transactionId + " - userName= " + userName + " - sessionId= " + sessionId);

                var transaction = MessageTaskTransaction<CanvasRenameCanvasUser, CanvasUserResponse>
                    .Execute(canvasRenameCanvasUser, _canvasMsgHandler.SendRenameCanvasUser, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE  receiverStateId= {1} - transactionId= {2} - task= {3}", "RenameCanvasUserTask", receiverStateId, transactionId, transaction), receiverStateId, transaction);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "RenameCanvasUserTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void SetFullScreenPresentation(string receiverStateId, string transactionId, string sessionId, bool setFullScreen, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // The bool is passed through unchanged, so the same call both enters and leaves full
            // screen.
            Execute(onComplete, onError, this, (Func<string, string, string, bool, CanvasUserResponse>) SetFullScreenPresentationTask, receiverStateId, transactionId, sessionId, setFullScreen);
        }

        private CanvasUserResponse SetFullScreenPresentationTask(string receiverStateId, string transactionId, string sessionId, bool setFullScreen) {
            try {
                var setFullScreenPresentation = new CanvasSetFullScreenPresentation { ReceiverStateId = receiverStateId, TransactionId = transactionId, SourceSessionId = sessionId, SetFullScreen = setFullScreen };

                Log.Info(Tag, "task.{0}  STARTED  receiverStateId= {1} - transactionId={2} - sessionId = {3} - setFullScreen= {4}", "SetFullScreenPresentationTask", receiverStateId, transactionId, sessionId, setFullScreen);

                // Shares the 65 s timeout with StartPresentationTask.
                var transaction = MessageTaskTransaction<CanvasSetFullScreenPresentation, CanvasUserResponse>
                    .Execute(setFullScreenPresentation, _canvasMsgHandler.SendSetFullScreen, SessionDelegationMessageTaskTimeout);

                Log.Info(Tag, "task.{0}  COMPLETE  receiverStateId= {1} - transactionId={2} - task = {3}", "SetFullScreenPresentationTask", receiverStateId, transactionId, 1);

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, "task.{0}  EXCEPTION  {1}", "SetFullScreenPresentationTask", ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void UpdateSessionDelegationOption(string receiverStateId, string transactionId, SessionDelegationOption option, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Sends a new SessionDelegationOption for an existing receiver state. The value at
            // registration came from RegisterCanvasUserTask.
            Execute(onComplete, onError, this, (Func<string, string, SessionDelegationOption, CanvasUserResponse>) UpdateSessionDelegationOptionTask, receiverStateId, transactionId, option);
        }

        private CanvasUserResponse UpdateSessionDelegationOptionTask(string receiverStateId, string transactionId, SessionDelegationOption option) {
            try {
                // The request object itself is logged at start and at completion.
                var updateSessionDelegationOptionRequest = new UpdateSessionDelegationOptionRequest { ReceiverStateId = receiverStateId, TransactionId = transactionId, SessionDelegationOption = option };

                Log.Info(Tag, string.Format("task.{0} STARTED: {1}", "UpdateSessionDelegationOptionTask", updateSessionDelegationOptionRequest));

                var transaction = MessageTaskTransaction<UpdateSessionDelegationOptionRequest, CanvasUserResponse>
                    .Execute(updateSessionDelegationOptionRequest, _canvasMsgHandler.SendUpdateSessionDelegationOption, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE: {1}", "UpdateSessionDelegationOptionTask", updateSessionDelegationOptionRequest));

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "UpdateSessionDelegationOptionTask", 0), ex);
                throw;
            }
        }

        //----------------------------------------------------------------------------------------------------

        public void RespondToCanvasRequest(string receiverStateId, string transactionId, RequestStatus status, string sessionId, TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> onComplete, TaskErrored<ZalbeRaCanvasController> onError) {
            // Argument order: receiver state, transaction, status, then the user's session id.
            Execute(onComplete, onError, this, (Func<string, string, RequestStatus, string, CanvasUserResponse>) RespondToCanvasRequestTask, receiverStateId, transactionId, status, sessionId);
        }

        private CanvasUserResponse RespondToCanvasRequestTask(string receiverStateId, string transactionId, RequestStatus status, string sessionId) {
            try {
                // Sends the caller's RequestStatus, as the answer to an earlier request, with the
                // requesting user's session id in CanvasUserSessionId.
                var updateSessionDelegationOptionRequest = new RespondToCanvasRequest { ReceiverStateId = receiverStateId, TransactionId = transactionId, RequestStatus = status, CanvasUserSessionId = sessionId };

                Log.Info(Tag, string.Format("task.{0} STARTED: {1}", "RespondToCanvasRequestTask", updateSessionDelegationOptionRequest));

                var transaction = MessageTaskTransaction<RespondToCanvasRequest, CanvasUserResponse>
                    .Execute(updateSessionDelegationOptionRequest, _canvasMsgHandler.SendRespondToCanvasRequest, DefaultMessageTaskTimeout);

                Log.Info(Tag, string.Format("task.{0}  COMPLETE: {1}", "RespondToCanvasRequestTask", updateSessionDelegationOptionRequest));

                return transaction.Response;
            } catch (Exception ex) {
                Log.Error(Tag, string.Format("task.{0}  EXCEPTION  {1}", "RespondToCanvasRequestTask", 0), ex);
                throw;
            }
        }

        #region Json Message Handler

        /// <summary>
        /// Runs one request through a handler Send* method and turns its asynchronous completion or
        /// error callback into a blocking result or a TaskException. The constructor starts the
        /// send at once, and the public Execute waits on the base class's Signal.
        /// </summary>
        private class MessageTaskTransaction<TRequest, TResponse> : TaskTransactionBase {
            /// <summary>
            /// Shape shared by every handler Send* method: the request, a completion callback with
            /// the response, and an error callback with code, message and extra data.
            /// </summary>
            public delegate void Method(TRequest request, Action<TRequest, TResponse> onComplete, Action<TRequest, ErrorCodes, string, object> onError);

            private readonly Method _method;

            /// <summary>
            /// Constructing the transaction also sends the request, because the constructor calls
            /// Run.
            /// </summary>
            private static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method) {
                return new MessageTaskTransaction<TRequest, TResponse>(request, method);
            }

            /// <summary>
            /// Sends, waits up to the timeout, and then either returns the transaction or throws.
            /// Callers only get a transaction back when it is neither errored nor timed out.
            /// </summary>
            public static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method, TimeSpan timeout) {
                var task = MessageTaskTransaction<TRequest, TResponse>.Execute(request, method);

                // If no signal arrives in time, the state is forced to TimedOut here. A callback
                // that arrives later will still overwrite the state.
                if (!task.Signal.WaitOne(timeout))
                    task.State = Status.TimedOut;

                // The receiver's error code chooses the TaskException. Internal,
                // AuthorizationFailed and NotAuthorized have their own mappings, and every other
                // code falls through to ConnectFailed.
                if (task.IsErrored) {
                    switch (task.ErrorCode) {
                        // Receiver-side internal errors become MethodInvocationException, with the
                        // raw error data attached.
                        case ErrorCodes.Internal: {
                            Log.Error(Tag, "task.message  INTERNAL FAILURE  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                                 request, task.ErrorCode, task.ErrorMessage, task.Time);

                            throw new TaskException<object>(zalbera.services.definitions.ErrorCode.MethodInvocationException, string.Format("Receiver errored on the request (code= {0} message {1})", task.ErrorCode,
                                task.ErrorMessage), task.ErrorData);
                        }
                        // A rejected passcode maps to LoginRejected. The error data is passed on
                        // only if it is an AuthorizationRequired instance, otherwise null.
                        case ErrorCodes.AuthorizationFailed: {
                            Log.Error(Tag, "task.message  AUTHORIZATION FAILED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                                 request, task.ErrorCode, task.ErrorMessage, task.Time);

                            throw new TaskException<AuthorizationRequired>(zalbera.services.definitions.ErrorCode.LoginRejected, "Incorrect passcode", task.ToErrorData<AuthorizationRequired>());
                        }
                        // Missing authorization maps to LoginRequired, so the caller can prompt
                        // for a passcode and retry.
                        case ErrorCodes.NotAuthorized: {
                            Log.Error(Tag, "task.message  NOT AUTHORIZED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                                 request, task.ErrorCode, task.ErrorMessage, task.Time);

                            throw new TaskException<AuthorizationRequired>(zalbera.services.definitions.ErrorCode.LoginRequired, "Passcode required", task.ToErrorData<AuthorizationRequired>());
                        }
                    }

                    // Catch-all for any other error code. It is reported as ConnectFailed, with
                    // the code and message in the text.
                    Log.Error(Tag, "task.message  ERROR  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                         request, task.ErrorCode, task.ErrorMessage, task.Time);

                    throw new TaskException<object>(zalbera.services.definitions.ErrorCode.ConnectFailed, string.Format("Receiver errored on the request (code= {0} message {1})", task.ErrorCode,
                        task.ErrorMessage), task.ErrorData);
                }

                // Reached both for a local wait timeout and for a receiver-reported TimedOut code,
                // which OnErrored records as a TimedOut state rather than Errored.
                if (task.IsTimedOut) {
                    Log.Error(Tag, "task.message  TIMED_OUT  elapsed= {1}  request= {0}", request, task.Time);

                    throw new TaskException(zalbera.services.definitions.ErrorCode.TimedOut, string.Format("Failed to get a response from the receiver (code= {0} message {1})", task.ErrorCode, task.ErrorMessage));
                }

                // A returned transaction may still be incomplete. Callers such as ConnectTask
                // check IsComplete themselves.
                return task;
            }

            #region Properties

            /// <summary>
            /// Kept so Run can pass the original request to the handler.
            /// </summary>
            private TRequest Request { get; set; }
            public TResponse Response { get; private set; }

            private ErrorCodes ErrorCode { get; set; }
            public string ErrorMessage { get; private set; }
            private Object ErrorData { get; set; }

            /// <summary>
            /// Returns null when ErrorData is absent or of another type.
            /// </summary>
            private T ToErrorData<T>() where T : class {
                return ErrorData as T;
            }

            #endregion

            #region Methods

            /// <summary>
            /// The request is stored before Run. A handler that calls back synchronously therefore
            /// finishes the transaction before the constructor returns.
            /// </summary>
            private MessageTaskTransaction(TRequest request, Method method) {
                Request = request;
                _method = method;

                Run();
            }

            private void Run() {
                // The handler receives this transaction's own callbacks, so its reply updates this
                // instance.
                _method(Request, OnCompleted, OnErrored);
            }

            private void OnCompleted(TRequest request, TResponse response) {
                // Records the response and Complete state, then disposes the transaction through
                // TaskTransactionBase at the end of the using block.
                using (this) {
                    Response = response;
                    State = Status.Complete;
                }
            }

            /// <summary>
            /// Stores all error details before setting the state, so a reader that sees the new
            /// state also finds the code, message and data.
            /// </summary>
            private void OnErrored(TRequest request, ErrorCodes code, string message, object data) {
                using (this) {
                    ErrorCode = code;
                    ErrorMessage = message;
                    ErrorData = data;
                    // A TimedOut code from the receiver becomes the TimedOut state. Execute then
                    // throws the TimedOut TaskException instead of an error mapping.
                    State = code == ErrorCodes.TimedOut ? Status.TimedOut : Status.Errored;
                }
            }

            #endregion
        }

        #endregion

        #region Bridge Notifications

        /// <summary>
        /// Logs the state list and forwards it to LayoutStatesChanged subscribers, with this
        /// controller replacing the handler as sender.
        /// </summary>
        private void OnLayoutStatesChangedEvent(AmCanvasJsonMsgHandler amCanvasJsonMsgHandler, StatesChangedEventArgs userStateList) {
            Log.Info(Tag, string.Format("OnLayoutStatesChangedEvent - received: [{0}]", userStateList));

            // The null check skips raising the event when nobody has subscribed.
            if (LayoutStatesChanged != null) {
                LayoutStatesChanged(this, userStateList);
            }
        }

        /// <summary>
        /// Same forwarding for canvas status. The sender is typed as object here, unlike the other
        /// handler callbacks.
        /// </summary>
        private void OnCanvasStatusEvent(object sender, CanvasStatusEventArgs args) {
            Log.Info(Tag, string.Format("{0} - received: [{1}]", "OnCanvasStatusEvent", args));

            if (CanvasStatus != null) {
                CanvasStatus(this, args);
            }
        }

        /// <summary>
        /// Forwards incoming canvas requests. A subscriber can answer one through
        /// RespondToCanvasRequest.
        /// </summary>
        private void OnCanvasRequestEvent(AmCanvasJsonMsgHandler sender, CanvasRequestEventArgs args) {
            Log.Info(Tag, string.Format("{0} - received: [{1}]", "OnCanvasRequestEvent", args));

            if (CanvasRequest != null) {
                CanvasRequest(this, args);
            }
        }

        /// <summary>
        /// Only logs the new user list. It assumes args.UserList.Users is not null.
        /// </summary>
        private void OnCanvasUserListChanged(AmCanvasJsonMsgHandler sender, UserListChangedEventArgs args) {
            // For receiver R with one user A whose id is 1, the string becomes "ReceiverStateId:
            // R; User Name: A, User Id: 1;" and the final TrimEnd removes the trailing semicolon.
            var sb = new StringBuilder("ReceiverStateId: " + args.ReceiverStateId + ";");

            foreach (var user in args.UserList.Users) {
                sb.Append(" User Name: " + user.CanvasUserName + ", User Id: " + user.Uuid + ";");
            }

            Log.Info(Tag, "OnCanvasUserListChanged: " + sb.ToString().TrimEnd(';'));
        }

        //-------------------------------

        private void OnSenderConnectEvent(object sender) {
            Log.Info(Tag, "OnSenderConnectEvent - received");

            // Connection events from the shared sender pass through RaiseSenderConnected, which
            // always uses this controller as the event sender.
            RaiseSenderConnected(this);
        }

        private void OnSenderDisconnectEvent(object sender) {
            Log.Info(Tag, "OnSenderDisconnectEvent - received");

            RaiseSenderDisconnected(this);
        }

        /// <summary>
        /// Only logs. It raises no event.
        /// </summary>
        private void OnSenderErrorEvent(object sender) {
            Log.Info(Tag, "OnSenderErrorEvent - received");
        }

        /// <summary>
        /// The sender parameter is ignored. Subscribers always receive the controller instance.
        /// </summary>
        private void RaiseSenderConnected(object sender) {
            if (Connected != null) {
                Connected(this);
            }
        }

        private void RaiseSenderDisconnected(object sender) {
            if (Disconnected != null) {
                Disconnected(this);
            }
        }

        #endregion
    }

    #endregion
}
