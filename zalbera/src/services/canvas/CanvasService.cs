/*
 * Drives a canvas controller through a background work queue and turns its callbacks into
 * TaskResult callbacks for callers. Initialize must complete first, storing the controller and
 * hooking its events; ConnectCanvas then connects to the sender's endpoint and on success
 * registers the canvas user, keeping session and receiver state ids for later commands. Each
 * command takes a handle from a shared CommandGuard, opens a transaction keyed by its transaction
 * id with a timeout, and calls the controller. Whichever of a status event, controller failure,
 * direct response or timeout ends the transaction first calls the caller back and releases the
 * handle.
 */
using System;
using System.ComponentModel.Composition;

using Caliburn.Micro;

using zalbera.ViewModels;
using zalbera.Events;
using zalbera.controllers.canvas;
using zalbera.controllers.canvas.messaging;
using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.messaging.data.Enums;
using zalbera.utilities;
using zalbera.services.definitions;
using zalbera.utilities.Threading;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;

// Ignore Spelling: Moderator Canvas

namespace zalbera.services.canvas
{
    /// <summary>
    /// Exported through MEF so other parts can import it. The controller is not created here; it
    /// arrives through the initialize callback. From then on, the fields below are shared between
    /// caller entry points, queued tasks and controller callbacks.
    /// </summary>
    [Export]
    public class CanvasService
    {
        // --------------------------------------------------------------------------
        //  Private data members
        // --------------------------------------------------------------------------

        private readonly CommandGuard _transportsGuard = new CommandGuard();
        /// <summary>
        /// Connect, disconnect, registration and every command post their controller calls here, so
        /// the public methods return before the controller is touched. Each delegate is queued with
        /// its argument array through Queue below.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.service.work");
        /// <summary>
        /// Null until OnCanvasInitializeComplete stores it. The queued tasks call through it
        /// without a null check, so Initialize must have completed before any of them runs.
        /// </summary>
        private ZalbeRaCanvasController _canvasController;
        /// <summary>
        /// Resolved from IoC on the first ConnectCanvas. The connect failure path publishes its
        /// toast and status events through it, so it is set by the time that path can run.
        /// </summary>
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds the endpoint address and passcode source. It is replaced on every ConnectCanvas
        /// and read later by the queued connect task and by the connect completion.
        /// </summary>
        private ZalbeRaService _sender;
        private ConnectionStatus _connectionStatus;
        private bool _isConnectionInProgress;
        /// <summary>
        /// Starts true and is cleared only in OnCanvasInitializeComplete, after the events are
        /// hooked. A failed initialize leaves it true, so IsCanvasReady stays false and a later
        /// Initialize queues another attempt.
        /// </summary>
        private bool _isCanvasInitializing = true;
        /// <summary>
        /// Backs IsClosing. Queue reads it when work is posted.
        /// </summary>
        private bool _cleanupState;
        /// <summary>
        /// The timeout in milliseconds for start and full-screen commands, which wait on the
        /// receiver longer than the 24000 ms default below.
        /// </summary>
        private const int SESSION_DELEGATION_TIMEOUT = 60000;
        /// <summary>
        /// The default transaction timeout is 24000 ms. It applies to every command started without
        /// a custom timeout.
        /// </summary>
        private readonly TransactionManager<TransactionInfo> _transactionManager = new TransactionManager<TransactionInfo>(24000);
        private string _address = string.Empty;
        private string _previousAddress = string.Empty;

        /// <summary>
        /// Log tag passed with every message this class writes.
        /// </summary>
        private static string Tag = "zalbera.services.canvas";
        private string _hostname;
        private string _code = string.Empty;

        /// <summary>
        /// Raised after CanvasUserReceiverStateId has been updated from the controller's layout
        /// event, so handlers already see the new id.
        /// </summary>
        public event Action<StatesChangedEventArgs> LayoutStatesChanged;
        /// <summary>
        /// Forwarded for each status batch from the controller. The same batch then drives
        /// completion of any pending transactions whose ids it carries.
        /// </summary>
        public event Action<CanvasStatusEventArgs> CanvasStatus;
        /// <summary>
        /// Forwarded unchanged from the controller. Answers are sent back through
        /// RespondToCanvasRequest.
        /// </summary>
        public event Action<CanvasRequestEventArgs> CanvasRequest;

        #region Canvas Status Properties
        /// <summary>
        /// The service is ready only after the controller's initialize callback has stored the
        /// controller.
        /// </summary>
        public bool IsCanvasReady => !_isCanvasInitializing && _canvasController != null;
        /// <summary>
        /// True while _cleanupState is set. Queue then discards new work.
        /// </summary>
        public bool IsClosing => _cleanupState;
        /// <summary>
        /// Set true on connect success and false on connect failure or disconnect success. A failed
        /// disconnect leaves it true. DisconnectCanvas checks it before doing anything.
        /// </summary>
        public bool IsCanvasConnected { get; set; }
        /// <summary>
        /// False when no sender has been given yet or the sender's endpoint is null. Otherwise it
        /// returns the endpoint's own flag.
        /// </summary>
        public bool IsCanvasSupported => _sender?.Endpoint != null && _sender.Endpoint.IsCanvasSupported;

        /// <summary>
        /// Null until a registration succeeds. It is then sent with every answer to a canvas
        /// request.
        /// </summary>
        public string CanvasUserSessionId { get; private set; }
        /// <summary>
        /// Set by registration and overwritten by every layout event. The mute and unmute overloads
        /// that take only a session id read it.
        /// </summary>
        public string CanvasUserReceiverStateId { get; private set; }
        /// <summary>
        /// Set to the computer id each time a registration task runs, before the request is sent.
        /// </summary>
        public string CanvasSourceUserId { get; private set; }
        #endregion

        /// <summary>
        /// Work queued after closing begins is silently dropped. Callers get no callback for it.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters)
        {
            // The check happens only when work is posted. Work queued before closing began is not
            // removed here.
            if (!this.IsClosing)
                _work.Queue(onExecute, parameters);
        }

        /// <summary>
        /// Queues controller creation only when not ready. Readiness changes only when the
        /// initialize callback runs, so two calls made before it arrives both queue a creation.
        /// </summary>
        public void Initialize()
        {
            Log.Info(Tag, "InitializeCanvas");
            if (!IsCanvasReady)
            {
                Queue(new Action(CreateCanvasController));
            }
            else
            {
                Log.Info(Tag, "InitializeCanvas - canvas already initialized");
            }
        }

        /// <summary>
        /// Runs on the work queue. It hands both callbacks to the controller singleton, and the
        /// result arrives later through one of them. An exception thrown here is only logged and
        /// leaves the service not ready.
        /// </summary>
        private void CreateCanvasController()
        {
            Log.Info(Tag, "CreateCanvasController");

            try
            {
                Log.Info(Tag, "Create.Canvas.Controller.STARTED");

                // The controller reports back through OnCanvasInitializeComplete or
                // OnCanvasInitializeFailed.
                ZalbeRaCanvasController.Instance.Initialize(OnCanvasInitializeComplete, OnCanvasInitializeFailed);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "Create.Canvas.Controller.EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Stores the controller and hooks its events before clearing the initializing flag.
        /// IsCanvasReady therefore turns true only once events can be received. If a subscription
        /// throws, the flag stays true.
        /// </summary>
        private void OnCanvasInitializeComplete(ZalbeRaCanvasController controller)
        {
            try
            {
                Log.Info(Tag, "OnCanvasInitializeComplete.COMPLETE");

                _canvasController = controller;
                _canvasController.Connected += OnCanvasControllerConnected;
                _canvasController.LayoutStatesChanged += OnLayoutStatesChangedEvent;
                _canvasController.CanvasStatus += OnCanvasStatusEvent;
                _canvasController.CanvasRequest += OnCanvasRequestEvent;
                _isCanvasInitializing = false;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnCanvasInitializeComplete.COMPLETE.EXCEPTION  {0}", ex);
            }
        }

        private void OnCanvasControllerConnected(ZalbeRaCanvasController obj)
        {

        }

        /// <summary>
        /// Only logs. The initializing flag stays true, so IsCanvasReady remains false and a later
        /// Initialize queues another creation.
        /// </summary>
        private void OnCanvasInitializeFailed(ZalbeRaCanvasController sender, ErrorCode code, string message)
        {
            Log.Info(Tag, "OnCanvasInitializeFailed.FAILED");
        }

        /// <summary>
        /// Starts a connect that finishes later. The option passes through the connect task and is
        /// used by registration once the controller reports success.
        /// </summary>
        public void ConnectCanvas(ZalbeRaService sender, SessionDelegationOption option = SessionDelegationOption.Uninitialized)
        {
            // The event aggregator is resolved and subscribed only on the first connect, so
            // repeated connects do not subscribe twice.
            if (_eventAggregator == null)
            {
                _eventAggregator = IoC.Get<IEventAggregator>();
                _eventAggregator.Subscribe(this);
            }

            _sender = sender;
            // Connection runs on the background queue. _sender must be set first because the task
            // reads its endpoint.
            Queue(new Action<SessionDelegationOption>(ConnectCanvasTask), option);
        }

        /// <summary>
        /// Runs on the work queue. If Initialize has not completed, _canvasController is null, and
        /// the resulting exception is only logged; no callback or event reports it.
        /// </summary>
        private void ConnectCanvasTask(SessionDelegationOption option)
        {
            try
            {
                Log.Info(Tag, "OnConnectCanvasTask.STARTED - Connecting canvas using {0} IP address", _sender.Endpoint.Address);
                // Resolved when the task runs, so the settings values at that moment are the ones
                // used.
                var settings = IoC.Get<SettingsViewModel>();

                Log.Info(Tag, "OnConnectCanvasTask: Encrypt Message Channel: {0}, Validate Trusted Certificate: {1} ",
                    settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);
                // Encryption settings must be applied before Connect so the channel is opened with
                // them.
                _canvasController.SetEncryptSetting(settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);


                // The success lambda ignores the controller argument and captures option, so
                // registration uses the option that was given to ConnectCanvas.
                _canvasController.Connect(_sender.Endpoint.Address,
                    controller => OnCanvasConnectComplete(option),
                    OnCanvasConnectFailed);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnConnectCanvasTask.EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Registration is queued with its own guard handle, so this callback returns without
        /// waiting for it.
        /// </summary>
        private void OnCanvasConnectComplete(SessionDelegationOption option)
        {
            try
            {
                Log.Info(Tag, "OnCanvasConnectComplete.COMPLETE");
                IsCanvasConnected = true;

                Log.Info(Tag, "OnCanvasConnectComplete - Issuing Register Canvas User");
                // Registration is issued only after a successful connect. The passcode comes from
                // the sender stored by ConnectCanvas.
                RegisterCanvasUser(_sender.Passcode, option);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnCanvasConnectComplete.COMPLETE.EXCEPTION  {0}", ex);
            }

        }

        /// <summary>
        /// Does not retry. It marks the canvas disconnected and publishes a toast and a connection
        /// status event with the connect-error resource text. The code and message reach only the
        /// log.
        /// </summary>
        private void OnCanvasConnectFailed(ZalbeRaCanvasController sender, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, "OnCanvasConnectFailed.COMPLETE - code: {0}  -  message: {1}", code, message);

                IsCanvasConnected = false;

                // The toast key is "toast.canvas.connect". Its text is the same resource used as
                // the status event's detail below.
                _eventAggregator.Publish(new ToastEvent("toast.canvas.connect", Properties.Resources.AM22_Canvas_Error_Connect));
                _eventAggregator.Publish(new ConnectionStatusEvent(
                    Properties.Resources.connection_status_failed_to_connect,
                    Properties.Resources.AM22_Canvas_Error_Connect));
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnCanvasConnectFailed.COMPLETE.EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// IsCanvasConnected is read on the caller's thread and turns false only when the
        /// controller reports the disconnect. Two calls made before that therefore both queue a
        /// disconnect.
        /// </summary>
        public void DisconnectCanvas()
        {

            // Does nothing unless a connect has completed. No guard handle is taken in that case.
            if (IsCanvasConnected)
            {
                // The handle is taken before queuing and travels with the task into both
                // controller callbacks.
                var handle = StartTaskGuard();
                Queue(new Action<long>(DisconnectCanvasTask), handle);
            }
        }

        /// <summary>
        /// Runs on the work queue. Both callback lambdas capture the handle, so whichever one the
        /// controller calls completes it.
        /// </summary>
        private void DisconnectCanvasTask(long handle)
        {
            try
            {
                Log.Info(Tag, "DisconnectCanvasTask.STARTED");

                _canvasController.Disconnect(
                    controller => OnCanvasDisconnectComplete(handle),
                    (sender, code, message) => OnCanvasDisconnectFailed(handle, code, message));
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "DisconnectCanvasTask.EXCEPTION  {0}", ex);
                // If Disconnect throws synchronously, no callback will come, so the guard is
                // released here.
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Marks the canvas disconnected. The guard is completed in finally even if logging throws.
        /// </summary>
        private void OnCanvasDisconnectComplete(long handle)
        {
            try
            {
                Log.Info(Tag, "OnCanvasDisconnectComplete.COMPLETE");
                IsCanvasConnected = false;

            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnCanvasDisconnectComplete.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Leaves IsCanvasConnected true, so a later DisconnectCanvas tries again.
        /// </summary>
        private void OnCanvasDisconnectFailed(long handle, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, $"OnCanvasDisconnectFailed.COMPLETE -  code = {code}  -  message = {message}");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnCanvasDisconnectComplete.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }


        /// <summary>
        /// Called by OnCanvasConnectComplete with the sender's passcode, and also open to callers.
        /// No transaction is started for registration, so no timeout applies. Its handle is
        /// released only by a controller callback or a synchronous throw.
        /// </summary>
        public void RegisterCanvasUser(string passCode, SessionDelegationOption option = SessionDelegationOption.Uninitialized)
        {
            // The guard handle is taken before queuing, so the command counts as in progress while
            // it waits in the queue.
            Queue(new Action<long, string, SessionDelegationOption>(RegisterCanvasUserTask), StartTaskGuard(), passCode, option);
        }

        /// <summary>
        /// Runs on the work queue. Unlike the presentation commands, the result is stored on the
        /// service instead of being reported to a caller.
        /// </summary>
        private void RegisterCanvasUserTask(long handle, string passCode, SessionDelegationOption option)
        {
            try
            {
                Log.Info(Tag, "RegisterCanvasUserTask.STARTED - Sending request to register canvas user.");
                // The SourceUserId is expected to be unique to the computer.
                CanvasSourceUserId = SystemInfo.Computer.Id;
                // The lambdas ignore the controller argument and pass the captured handle to the
                // completion methods.
                _canvasController.RegisterCanvasUser(passCode, CanvasSourceUserId, option,
                    (s, e) => OnRegisterCanvasUserCompleted(handle, e),
                    (s, c, m) => OnRegisterCanvasUserFailed(handle, c, m));
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "RegisterCanvasUserTask.EXCEPTION  {0}", ex);
                // A synchronous throw means no callback will arrive, so the handle is released
                // here instead.
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Stores the ids from the controller's result. The guard is completed in finally, after
        /// the ids are written.
        /// </summary>
        private void OnRegisterCanvasUserCompleted(long handle, CanvasOperationResult result)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - session ID: '" + result.SessionId + "'" + 
                    "  |  response type: " + result.ResponseType + 
                    "  |  receiver state ID: [" + result.ReceiverStateId + "]");

                // Store Session Id and ReceiverState Id
                CanvasUserSessionId = result.SessionId;
                // Both ids are kept for later commands: the session id is sent with request
                // answers, and the receiver state id with mute and unmute by session.
                CanvasUserReceiverStateId = result.ReceiverStateId;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Leaves CanvasUserSessionId and CanvasUserReceiverStateId at their earlier values.
        /// Nothing beyond the log reports the failure.
        /// </summary>
        private void OnRegisterCanvasUserFailed(long handle, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, $"OnRegisterCanvasUserFailed.COMPLETE - error code: {code}  |  error message: [{message}]");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnRegisterCanvasUserFailed.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Takes the guard handle while the arguments are evaluated and queues the private
        /// overload. Like registration, it starts no transaction and has no timeout.
        /// </summary>
        public void DeregisterCanvasUser(string receiverStateId, string transactionId)
        {
            Queue(new Action<long, string, string>(DeregisterCanvasUser), StartTaskGuard(), receiverStateId, transactionId);
        }

        /// <summary>
        /// Runs on the work queue. Both callbacks carry the ids for logging and the handle for
        /// release.
        /// </summary>
        private void DeregisterCanvasUser(long handle, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "DeregisterCanvasUser.STARTED - Sending request to deregister canvas user " + receiverStateId);

                _canvasController.DeRegisterCanvasUser(receiverStateId, transactionId,
                    (s, r) => OnDeRegisterCanvasUserCompleted(handle, r, receiverStateId, transactionId),
                    (s, c, m) => OnDeRegisterCanvasUserFailed(handle, receiverStateId, transactionId, c, m));
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "RegisterCanvasUserTask.EXCEPTION  {0}", ex);
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Logs the response and completes the guard. No stored id is cleared here.
        /// </summary>
        private void OnDeRegisterCanvasUserCompleted(long handle, CanvasUserResponse result, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - ReceiverStateID: '" + result.ReceiverStateId + "'" + 
                    " |  response type: " + result.ResponseType +
                    "  |  receiver state ID: [" + result.ReceiverStateId + "]");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Logs the ids and the error, then completes the guard in finally.
        /// </summary>
        private void OnDeRegisterCanvasUserFailed(long handle, string receiverStatedId, string transactionId, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, $"{nameof(OnDeRegisterCanvasUserFailed)}.COMPLETE - " +
                    $"receiverStateId: '{receiverStatedId}' | transactionId: '{transactionId}'" +
                    $"  |  error code: {code}  |  error message: [{message}]");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, $"{nameof(OnDeRegisterCanvasUserFailed)}.COMPLETE.EXCEPTION  {{0}}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Unlike the commands, this takes no guard handle and starts no transaction. The caller's
        /// callbacks go straight to the controller, so no timeout from this class applies.
        /// </summary>
        internal void GetZalbeRaReceiverInfo(string receiverStateId, TaskCompleted<object, CanvasZalbeRaReceiverConfig> onComplete, TaskErrored<object> onError)
        {
            Queue(new Action<string, TaskCompleted<object, CanvasZalbeRaReceiverConfig>, TaskErrored<object>>(
                GetZalbeRaReceiverInfoTask), receiverStateId, onComplete, onError);
        }

        private void GetZalbeRaReceiverInfoTask(
            string receiverStateId,
            TaskCompleted<object, CanvasZalbeRaReceiverConfig> onComplete, 
            TaskErrored<object> onError)
        {
            // The controller calls the caller's callbacks directly. This class adds no logging or
            // conversion.
            _canvasController.GetZalbeRaInformation(receiverStateId, onComplete, onError);
        }

        /// <summary>
        /// Try* variants queue the command only when the guard grants a handle. The plain variant
        /// below always takes one.
        /// </summary>
        internal bool TryPausePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // When the guard refuses, nothing is queued and false tells the caller the command was
            // not sent. No callback follows in that case.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    PausePresentationTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike TryPausePresentation, this does not ask first. The handle from StartTaskGuard is
        /// taken while the arguments are evaluated, before Queue runs.
        /// </summary>
        internal void PausePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                PausePresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Runs on the work queue and follows the sequence the other command tasks share: build the
        /// TransactionInfo, start the transaction, build the inner callbacks, then call the
        /// controller. With the default handler flag, controller success only logs; the outcome
        /// comes from a status event, a controller failure or the 24000 ms timeout.
        /// </summary>
        private void PausePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            // The transaction id must be the one the receiver echoes in its status event, since
            // OnCanvasStatusEvent looks the transaction up by that id alone.
            var tranInfo = new TransactionInfo(transactionId, handle);

            // The transaction is started before the controller call so a status event arriving
            // quickly can find it.
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "PausePresentationTask");

            // Built after StartTransaction, so the handlers act on a transaction that is already
            // registered.
            var onInnerComplete = InnerCompleteHandler(tranInfo, "PausePresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "PausePresentationTask");
            try
            {
                _canvasController.PausePresentation(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                // A synchronous throw from the controller ends the started transaction through
                // the failure handler, which releases the guard only once.
                Log.Error(Tag, "PausePresentationTask.EXCEPTION  {0}", ex);
                // The MethodInvocationException code reaches the caller as UnexpectedError with
                // E10001, through GetTaskResult.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        /// <summary>
        /// Same refusal rule as TryPausePresentation: false means nothing was queued.
        /// </summary>
        internal bool TryMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    MutePresentationTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the receiver state id last stored from registration or a layout event, with a newly
        /// generated transaction id.
        /// </summary>
        internal void MutePresentation(string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // The new transaction id is made on the caller's thread. The caller sees it only as
            // TaskResult.TransactionId in the callbacks.
            MutePresentation(CanvasUserReceiverStateId, GetNewTransactionId(sessionId), sessionId, onComplete, onError);
        }

        /// <summary>
        /// Takes the receiver state id and transaction id from the caller. The transaction id is
        /// the key that status events must match.
        /// </summary>
        internal void MutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                MutePresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Same sequence as PausePresentationTask, with the default timeout. Controller success
        /// only logs, and the outcome waits for a status event.
        /// </summary>
        private void MutePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "MutePresentationTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "MutePresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "MutePresentationTask");
            try
            {
                _canvasController.MutePresentation(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "MutePresentationTask.EXCEPTION  {0}", ex);
                // A synchronous throw goes through the same failure path and reaches the caller as
                // E10001.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TryUnMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    UnMutePresentationTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of the short mute overload: it uses the stored receiver state id and a newly
        /// generated transaction id.
        /// </summary>
        internal void UnMutePresentation(string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            UnMutePresentation(CanvasUserReceiverStateId, GetNewTransactionId(sessionId), sessionId, onComplete, onError);
        }

        /// <summary>
        /// The handle is taken as an argument to Queue, before the task runs.
        /// </summary>
        internal void UnMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                UnMutePresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Same sequence as MutePresentationTask, using the controller's unmute call.
        /// </summary>
        private void UnMutePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "UnMutePresentationTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "UnMutePresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "UnMutePresentationTask");
            try
            {
                _canvasController.UnMutePresentation(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "UnMutePresentationTask.EXCEPTION  {0}", ex);
                // Reported to the caller as E10001, like the other command tasks.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TryStartPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    StartPresentationTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void StartPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Takes a handle without asking the guard first, unlike TryStartPresentation.
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                StartPresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// A status event arriving after 60000 ms finds the transaction closed. The caller has by
        /// then received the TimeOut result, and the late event is only logged.
        /// </summary>
        private void StartPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            // Starting a presentation uses the longer 60000 ms timeout.
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "StartPresentationTask", SESSION_DELEGATION_TIMEOUT);

            var onInnerComplete = InnerCompleteHandler(tranInfo, "StartPresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "StartPresentationTask");
            try
            {
                _canvasController.StartPresentation(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "StartPresentationTask.EXCEPTION  {0}", ex);
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TryStopPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                     StopPresentationTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void StopPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                StopPresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Uses the default timeout. The outcome comes from a status event, a controller failure or
        /// the timeout.
        /// </summary>
        private void StopPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, 
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "StopPresentationTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "StopPresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "StopPresentationTask");

            try
            {
                _canvasController.StopPresentation(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "StopPresentationTask.EXCEPTION  {0}", ex);
                // Reported to the caller as E10001.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TryDisconnectCanvasUser(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                     DisconnectCanvasUserTask), handle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void DisconnectCanvasUser(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                DisconnectCanvasUserTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Sends the controller's user-disconnect request under a transaction. Unlike
        /// DisconnectCanvas, it leaves IsCanvasConnected alone and has a timeout.
        /// </summary>
        private void DisconnectCanvasUserTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "DisconnectCanvasUserTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "DisconnectCanvasUserTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "DisconnectCanvasUserTask");

            try
            {
                _canvasController.DisconnectCanvasUser(receiverStateId, transactionId, sessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "DisconnectCanvasUserTask.EXCEPTION  {0}", ex);
                // Reported to the caller as E10001.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TryRenameCanvasUser(string receiverStateId, string transactionId, string sessionId, 
            string userName, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, string, OuterTaskCompleted<TaskResult>, 
                    OuterTaskErrored<TaskResult>>(
                    RenameCanvasUserTask), handle, receiverStateId, transactionId, sessionId, userName, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void RenameCanvasUser(string receiverStateId, string transactionId, string sessionId, 
            string userName, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, string, 
                OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                RenameCanvasUserTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, userName, onComplete, onError);
        }

        /// <summary>
        /// Same sequence as the other commands. userName is passed to the controller unchanged.
        /// </summary>
        private void RenameCanvasUserTask(long handle, string receiverStateId, string transactionId, 
            string sessionId, string userName,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "RenameCanvasUserTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "RenameCanvasUserTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "RenameCanvasUserTask");

            try
            {
                _canvasController.RenameCanvasUser(receiverStateId, transactionId, sessionId, userName, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "RenameCanvasUserTask.EXCEPTION  {0}", ex);
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        internal bool TrySetFullScreenPresentation(string receiverStateId, string transactionId, string sessionId, bool setFullScreen, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, string, bool, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    SetFullScreenPresentationTask), handle, receiverStateId, transactionId, sessionId, setFullScreen, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void SetFullScreenPresentation(string receiverStateId, string transactionId, string sessionId, bool setFullScreen, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, string, bool, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                SetFullScreenPresentationTask), StartTaskGuard(), receiverStateId, transactionId, sessionId, setFullScreen, onComplete, onError);
        }

        /// <summary>
        /// setFullScreen is passed to the controller unchanged. The transaction uses the 60000 ms
        /// timeout, so the caller hears of a timeout only after that wait.
        /// </summary>
        private void SetFullScreenPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, bool setFullScreen,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            // Full-screen changes use the longer 60000 ms timeout.
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "SetFullScreenPresentationTask", SESSION_DELEGATION_TIMEOUT);

            var onInnerComplete = InnerCompleteHandler(tranInfo, "SetFullScreenPresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "SetFullScreenPresentationTask");

            try
            {
                _canvasController.SetFullScreenPresentation(receiverStateId, transactionId, sessionId, setFullScreen, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "SetFullScreenPresentationTask.EXCEPTION  {0}", ex);
                // Reported to the caller as E10001.
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        /// <summary>
        /// Swap carries no session id, so neither overload takes one.
        /// </summary>
        internal bool TrySwapPresentation(string receiverStateId, string transactionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    SwapPresentationTask), handle, receiverStateId, transactionId, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void SwapPresentation(string receiverStateId, string transactionId, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, 
               OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(SwapPresentationTask),
               StartTaskGuard(), receiverStateId, transactionId, onComplete, onError);
        }

        /// <summary>
        /// Default timeout. The controller call has no session id argument, unlike the other
        /// presentation commands.
        /// </summary>
        private void SwapPresentationTask(long handle, string receiverStateId, string transactionId,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "SwapPresentationTask");

            var onInnerComplete = InnerCompleteHandler(tranInfo, "SwapPresentationTask");
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "SwapPresentationTask");

            try
            {
                _canvasController.SwapPresentation(receiverStateId, transactionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "SwapPresentationTask.EXCEPTION  {0}", ex);
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        /// <summary>
        /// Logs the response and completes the guard in finally.
        /// </summary>
        private void OnSwapPresentationCompleted(long handle, CanvasUserResponse result, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - ReceiverStateID: '" + result.ReceiverStateId + "'" +
                    " |  response type: " + result.ResponseType + "  |  receiver state ID: [" + result.ReceiverStateId + "]");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Logs the ids and the error, then completes the guard in finally.
        /// </summary>
        private void OnSwapPresentationFailed(long handle, string receiverStatedId, string transactionId, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, $"{nameof(OnSwapPresentationFailed)}.COMPLETE - " +
                    $"receiverStateId: '{receiverStatedId}' | transactionId: '{transactionId}'" +
                    $"  |  error code: {code}  |  error message: [{message}]");
            }
            catch (Exception ex)
            {
                Log.Error(Tag, $"{nameof(OnSwapPresentationFailed)}.COMPLETE.EXCEPTION  {{0}}", ex);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        internal bool TryUpdateSessionDelegationOption(string receiverStateId, string transactionId, SessionDelegationOption option, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            // Refusal returns false with nothing queued.
            if (TryStartTaskGuard(out var handle))
            {
                Queue(new Action<long, string, string, SessionDelegationOption, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                    UpdateSessionDelegationOptionTask), handle, receiverStateId, transactionId, option, onComplete, onError);
                return true;
            }
            return false;
        }

        internal void UpdateSessionDelegationOption(string receiverStateId, string transactionId, SessionDelegationOption option, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, SessionDelegationOption, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(
                UpdateSessionDelegationOptionTask), StartTaskGuard(), receiverStateId, transactionId, option, onComplete, onError);
        }

        /// <summary>
        /// Public, unlike most task methods. The transaction ends on the controller's direct
        /// success response, so a later status event with the same id finds it closed and only logs
        /// a warning.
        /// </summary>
        public void UpdateSessionDelegationOptionTask(long handle, string receiverStateId, string transactionId, SessionDelegationOption option,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "UpdateSessionDelegationOptionTask");

            // This command reports the receiver's direct response to the caller instead of waiting
            // for a status event.
            var onInnerComplete = InnerCompleteHandler(tranInfo, "UpdateSessionDelegationOptionTask", true);
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "UpdateSessionDelegationOptionTask");

            try
            {
                // The option is passed to the controller unchanged.
                _canvasController.UpdateSessionDelegationOption(receiverStateId, transactionId, option, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "UpdateSessionDelegationOptionTask.EXCEPTION  {0}", ex);
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        /// <summary>
        /// There is no Try variant, so a guard handle is always taken.
        /// </summary>
        internal void RespondToCanvasRequest(string receiverStateId, string transactionId, RequestStatus requestStatus, OuterTaskCompleted<TaskResult> onComplete, OuterTaskErrored<TaskResult> onError)
        {
            Queue(new Action<long, string, string, 
                RequestStatus, OuterTaskCompleted<TaskResult>, OuterTaskErrored<TaskResult>>(RespondToCanvasRequestTask), 
                StartTaskGuard(), receiverStateId, transactionId, requestStatus, onComplete, onError);
        }

        /// <summary>
        /// Public, like the delegation task. It ends on the controller's direct response instead of
        /// a status event.
        /// </summary>
        public void RespondToCanvasRequestTask(
            long handle, string receiverStateId, string transactionId, RequestStatus status,
            OuterTaskCompleted<TaskResult> onOuterComplete, OuterTaskErrored<TaskResult> onOuterError)
        {
            var tranInfo = new TransactionInfo(transactionId, handle);

            StartTransaction(tranInfo, onOuterComplete, onOuterError, "RespondToCanvasRequestTask");

            // This command reports the receiver's direct response to the caller, like the
            // delegation update.
            var onInnerComplete = InnerCompleteHandler(tranInfo, "RespondToCanvasRequestTask", true);
            var onInnerError = InnerFailureHandler(tranInfo, onOuterError, "RespondToCanvasRequestTask");

            try
            {
                // Sends the session id stored at registration. If registration has not completed,
                // that value is unset.
                _canvasController.RespondToCanvasRequest(receiverStateId, transactionId, status, CanvasUserSessionId, onInnerComplete, onInnerError);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "RespondToCanvasRequestTask.EXCEPTION  {0}", ex);
                onInnerError(_canvasController, ErrorCode.MethodInvocationException, ex.Message);
            }
        }

        #region Canvas Multiple Users Callbacks

        /// <summary>
        /// Stores the id before invoking subscribers, so a handler that calls the short mute or
        /// unmute overloads already uses the new id.
        /// </summary>
        private void OnLayoutStatesChangedEvent(object sender, StatesChangedEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnLayoutStatesChangedEvent)} - received: [{args}]");
            // Layout events refresh the stored receiver state id, which later commands reuse by
            // default.
            CanvasUserReceiverStateId = args.ReceiverStateId;
            LayoutStatesChanged?.Invoke(args);
        }
        /// <summary>
        /// Statuses in the batch are handled one at a time, so one event can finish several
        /// transactions.
        /// </summary>
        private void OnCanvasStatusEvent(object sender, CanvasStatusEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasStatusEvent)} - received: [{args}]");
            // Subscribers see the raw status before the per-transaction callbacks run.
            CanvasStatus?.Invoke(args);

            foreach (var status in args.Status)
            {
                // The TransactionInfo is built from the id alone so it can be used as a lookup
                // key. Status events carry no guard handle; the handle comes back from the stored
                // transaction in tranInfo.
                var tranId = new TransactionInfo(status.TransactionId);

                // Any status other than Success takes the failure branch, including TimeOut and
                // UnexpectedError.
                if (status.Status == ZalbeRaCanvasStatusCode.Success)
                {
                    Log.Info(Tag, "OnCanvasStatusEvent - Round trip to receiver completed with success status event. TransactionId: " + status.TransactionId + "]");

                    // CompleteWithSuccess returns null once the transaction has already ended, by
                    // timeout or an earlier callback. The outer callback and the guard release
                    // then run only for the first finisher, so each guard handle is completed
                    // once.
                    var onComplete = _transactionManager.CompleteWithSuccess<OuterTaskCompleted<TaskResult>>(
                        tranId, out var tranInfo);

                    if (onComplete != null)
                    {
                        try
                        {
                            // Built from the status fields. Codes that do not parse are handled as
                            // GetTaskResult describes.
                            var canvasStatusEvent = GetTaskResult(status);
                            Log.Info(Tag, $"TaskResult: {canvasStatusEvent}");
                            onComplete(canvasStatusEvent);
                        }
                        finally
                        {
                            // The guard is released in finally so an exception thrown by the
                            // caller's callback cannot leave the handle held.
                            CompleteTaskGuard(tranInfo.GuardHandle);
                        }
                    }
                    else
                    {
                        Log.Warn(Tag, "OnCanvasStatusEvent - Transaction Manager appears to have timed out before the success status event was received. TransactionId: " + status.TransactionId + "]");
                    }
                }
                else
                {
                    Log.Error(Tag, "OnCanvasStatusEvent - Round trip to receiver completed with failure status event. TransactionId: " + status.TransactionId + "]");
                    // Same rule as the success path: only the first finisher of the transaction
                    // calls back and releases the guard.
                    var onError = _transactionManager.CompleteWithFailure<OuterTaskErrored<TaskResult>>(
                        tranId, out var tranInfo);

                    // Unlike the success branch, a transaction that was already closed is not
                    // logged here.
                    if (onError != null)
                    {
                        try
                        {
                            var canvasStatusEvent = GetTaskResult(status);
                            Log.Error(Tag, $"TaskResult: {canvasStatusEvent}");
                            onError(canvasStatusEvent);
                        }
                        finally
                        {
                            CompleteTaskGuard(tranInfo.GuardHandle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only logs and forwards. The service itself does not answer the request.
        /// </summary>
        private void OnCanvasRequestEvent(object sender, CanvasRequestEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasRequestEvent)} - received: [{args}]");
            CanvasRequest?.Invoke(args);
        }

        #endregion

        #region Utilities 
        /// <summary>
        /// Example: StatusCode "E1008" parses to ZalbeRaStatusCode.E1008, and ReceiverCode and
        /// UserMessage come from Item1 and Item2 of that registry entry. Parsing is case-sensitive,
        /// so "e1008" fails.
        /// </summary>
        private TaskResult GetTaskResult(CanvasStatus canvasStatus)
        {
            // When parsing fails, statusCode keeps the enum's default value. That default is then
            // used as the registry key below.
            if (!Enum.TryParse(canvasStatus.StatusCode, out ZalbeRaStatusCode statusCode))
            {
                Log.Info(Tag, "GetTaskResult - Unknown CanvasStatus code: " + canvasStatus.StatusCode);
            }

            return new TaskResult
            {
                TransactionId = canvasStatus.TransactionId,
                RequestByUuid = canvasStatus.RequestByUuid,
                RequestForUuid = canvasStatus.RequestForUuid,
                CanvasStatusCode = canvasStatus.Status,
                StatusCode = statusCode,
                ReceiverCode = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[statusCode].Item1,
                UserMessage = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[statusCode].Item2
            };
        }

        /// <summary>
        /// Used for direct controller responses. CanvasStatusCode is Uninitialized because no
        /// status event is involved, and the response's StatusCode is used without parsing.
        /// </summary>
        private TaskResult GetTaskResult(CanvasUserResponse response)
        {
            return new TaskResult
            {
                TransactionId = response.TransactionId,
                CanvasStatusCode = ZalbeRaCanvasStatusCode.Uninitialized,
                StatusCode = response.StatusCode,
                ReceiverCode = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[response.StatusCode].Item1,
                UserMessage = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[response.StatusCode].Item2
            };
        }

        /// <summary>
        /// Used for timeouts and controller failures, where the codes are chosen here rather than
        /// read from the receiver.
        /// </summary>
        private TaskResult GetTaskResult(TransactionInfo tranInfo,
            ZalbeRaCanvasStatusCode canvasStatusCode,
            ZalbeRaStatusCode statusCode)
        {
            return new TaskResult
            {
                TransactionId = tranInfo.TransactionId,
                CanvasStatusCode = canvasStatusCode,
                StatusCode = statusCode,
                ReceiverCode = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[statusCode].Item1,
                UserMessage = ZalbeRaStatus.StatusCodeToStatusInformationRegistry[statusCode].Item2
            };
        }

        /// <summary>
        /// Maps a controller ErrorCode to a result. Codes not given a case keep UnexpectedError and
        /// E1001. An ErrorCode value missing from the switch throws ArgumentOutOfRangeException.
        /// </summary>
        private TaskResult GetTaskResult(TransactionInfo transactionInfo, ErrorCode errorCode)
        {
            // Defaults kept by every case below that does not override them.
            var canvasStatusCode = ZalbeRaCanvasStatusCode.UnexpectedError;
            var statusCode = ZalbeRaStatusCode.E1001;
            switch (errorCode)
            {
                // None and Null are both treated as success with E1000.
                case ErrorCode.None:
                    canvasStatusCode = ZalbeRaCanvasStatusCode.Success;
                    statusCode = ZalbeRaStatusCode.E1000;
                    break;

                case ErrorCode.Null:
                    canvasStatusCode = ZalbeRaCanvasStatusCode.Success;
                    statusCode = ZalbeRaStatusCode.E1000;
                    break;

                // Only the status code changes, so the canvas status code stays UnexpectedError.
                // Example: NotSupported gives UnexpectedError with E1008.
                case ErrorCode.NotSupported:
                    statusCode = ZalbeRaStatusCode.E1008;
                    break;

                // This is the code the command tasks use for a synchronous throw from the
                // controller.
                case ErrorCode.MethodInvocationException:
                    statusCode = ZalbeRaStatusCode.E10001;
                    break;

                case ErrorCode.ConnectFailed:
                    statusCode = ZalbeRaStatusCode.E10002;
                    break;

                case ErrorCode.InvalidConnectState:
                    statusCode = ZalbeRaStatusCode.E10005;
                    break;

                case ErrorCode.DisconnectFailed:
                    statusCode = ZalbeRaStatusCode.E10007;
                    break;

                case ErrorCode.InvalidDisconnectState:
                    statusCode = ZalbeRaStatusCode.E10006;
                    break;

                case ErrorCode.LoginRequired:
                    statusCode = ZalbeRaStatusCode.E10003;
                    break;

                case ErrorCode.LoginRejected:
                    statusCode = ZalbeRaStatusCode.E10004;
                    break;

                // Note that a controller TimedOut becomes UnexpectedError with E1013. A
                // transaction-manager timeout also uses E1013, but with the TimeOut canvas code.
                case ErrorCode.TimedOut:
                    statusCode = ZalbeRaStatusCode.E1013;
                    break;

                // These codes deliberately fall through to the generic UnexpectedError and E1001
                // pair.
                case ErrorCode.NoActiveSender:
                case ErrorCode.PropertyUpdateException:
                case ErrorCode.PropertyNotChanged:
                case ErrorCode.PropertyOutOfRange:
                case ErrorCode.PropertyNotSettable:
                case ErrorCode.InvalidServiceState:
                case ErrorCode.InitializationError:
                case ErrorCode.ServiceUnitialized:
                case ErrorCode.QueryFailed:
                case ErrorCode.DiscoverFailed:
                case ErrorCode.LoginFailed:
                case ErrorCode.InvalidLoginState:
                case ErrorCode.LoggedOut:
                case ErrorCode.InvalidLogoutState:
                case ErrorCode.PlayFailed:
                case ErrorCode.InvalidPlayState:
                case ErrorCode.PauseFailed:
                case ErrorCode.InvalidPauseState:
                case ErrorCode.StopFailed:
                case ErrorCode.InvalidStopState:
                case ErrorCode.ModeratorMode:
                case ErrorCode.UnSecureChannel:
                case ErrorCode.CertificateFailed:
                case ErrorCode.InvalidCertificate:
                case ErrorCode.SecureChannelFailed:
                case ErrorCode.CanvasDisconnectFailed:
                case ErrorCode.CanvasDeregisterFailed:
                    break;
                // Shares E10002 with ConnectFailed.
                case ErrorCode.CanvasConnectFailed:
                    statusCode = ZalbeRaStatusCode.E10002;
                    break;
                case ErrorCode.CanvasRegisterFailed:
                    statusCode = ZalbeRaStatusCode.E10008;
                    break;
                // Adding a value to ErrorCode without adding a case here makes error handling
                // throw.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Both registry lookups use the chosen statusCode to fill ReceiverCode and
            // UserMessage.
            return GetTaskResult(transactionInfo, canvasStatusCode, statusCode);
        }

        /// <summary>
        /// Transaction ids are the session id, a '|' and a fresh GUID, for example
        /// "s1|&lt;guid&gt;". Every call yields a new id.
        /// </summary>
        internal string GetNewTransactionId(string sessionId)
        {
            // A null sessionId gives "|" followed by the GUID, since string concatenation treats
            // null as empty.
            return sessionId + '|' + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns false without a handle when the guard refuses. The Try* command methods then
        /// queue nothing and report false to the caller.
        /// </summary>
        private bool TryStartTaskGuard(out long handle)
        {
            // Used by every Try* command method.
            return _transportsGuard.TryExecute(out handle);
        }

        /// <summary>
        /// Execute always yields a handle. The plain command methods take it on the caller's thread
        /// before queuing, and the handle stays held until a completion, failure or timeout path
        /// completes it.
        /// </summary>
        private long StartTaskGuard() => _transportsGuard.Execute();

        /// <summary>
        /// Each finishing path calls this in a finally block, so a throwing callback does not keep
        /// the handle.
        /// </summary>
        private void CompleteTaskGuard(long handle) => _transportsGuard.Complete(handle);

        /// <summary>
        /// Registers the transaction with a timeout: customTimeout when given, otherwise the
        /// manager's default (24000 ms as constructed). When the manager times out, the caller gets
        /// an E1013 TimeOut result, and the command's guard handle is released in the finally
        /// block.
        /// </summary>
        private void StartTransaction(TransactionInfo transactionInfo,
                OuterTaskCompleted<TaskResult> onOuterComplete,
                OuterTaskErrored<TaskResult> onOuterError,
                string taskName,
                int? customTimeout = null)
        {
            // Example: StartPresentationTask passes 60000, so outerTimeout is 60000.
            // PausePresentationTask passes nothing and gets the manager's default.
            int outerTimeout = customTimeout ?? _transactionManager.GetDefaultTimeout();
 
            // The manager keeps the outer callbacks. CompleteWithSuccess and CompleteWithFailure
            // hand them back to whichever path ends the transaction first.
            _transactionManager.StartTransaction(
                transactionInfo,
                onOuterComplete, 
                onOuterError,
                (transInfo, taskError) => 
                {
                    try
                    {
                        var msg = "StartTransaction-Transaction Manager timed out on task " + taskName + ". TransactionId: "
                           + transactionInfo.TransactionId + "]";
                        Log.Error(Tag, msg);
                        // transInfo is the stored transaction passed in by the manager. The guard
                        // handle is taken from the captured transactionInfo, which carries the
                        // same handle.
                        TaskResult taskResult = GetTaskResult(
                            transInfo,
                            ZalbeRaCanvasStatusCode.TimeOut, 
                            ZalbeRaStatusCode.E1013);
                        // The caller gets a TimeOut result with E1013 through its error callback.
                        onOuterError(taskResult);
                    }
                    finally
                    {
                        CompleteTaskGuard(transactionInfo.GuardHandle);
                    }
                },
                outerTimeout);
        }

        /// <summary>
        /// Builds the controller's success callback for one transaction. taskName is used only in
        /// log text.
        /// </summary>
        private TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> InnerCompleteHandler(
            TransactionInfo transactionId,
            string taskName,
            bool callOuterCompleteHandler = false)
        {
            // The returned delegate captures the TransactionInfo and the flag. Most tasks leave
            // the flag false.
            return (ZalbeRaCanvasController source, CanvasUserResponse result) =>
            {
                // The transaction is closed on the success callback only when the outer handler is
                // called; other tasks wait for their status event. Only tasks created with
                // callOuterCompleteHandler true pass the response to the caller.
                if (callOuterCompleteHandler)
                {
                    // The overload without an out value is enough here, because the handle comes
                    // from the captured TransactionInfo.
                    var onComplete = _transactionManager.CompleteWithSuccess<OuterTaskCompleted<TaskResult>>(transactionId);
                    Log.Info(Tag, $"{taskName} - Receiver called back with success. TransactionId: {transactionId}]");
                    // Null means a timeout or status event already ended the transaction. Then
                    // nothing is reported or released here.
                    if (onComplete != null)
                    {
                        try
                        {
                            // Built from the controller's direct response, with CanvasStatusCode
                            // set to Uninitialized.
                            var taskResult = GetTaskResult(result);
                            Log.Info(Tag, $"TaskResult: {taskResult}");
                            onComplete(taskResult);
                        }
                        finally
                        {
                            CompleteTaskGuard(transactionId.GuardHandle);
                        }
                    }
                }
                else
                {
                    // The transaction stays open and waits for its status event or timeout.
                    Log.Info(Tag, $"{taskName} - Receiver called back with initial success. TransactionId: {transactionId}]");
                }
            };
        }

        /// <summary>
        /// Builds the controller's failure callback. It converts the ErrorCode into a TaskResult
        /// for the caller and releases the guard only if the transaction was still open.
        /// </summary>
        private TaskErrored<ZalbeRaCanvasController> InnerFailureHandler(
            TransactionInfo transactionInfo,
            OuterTaskErrored<TaskResult> onOuterError,
            string taskName)
        {
            // The returned delegate captures the TransactionInfo and the caller's error callback.
            return (ZalbeRaCanvasController source, ErrorCode code, string message) =>
            {
                Log.Error(Tag, taskName + " - Receiver failed to process the request. TransactionId: " + transactionInfo.TransactionId + "]");
                // The value returned here only tells whether the transaction was still open. Null
                // means a timeout or a status event already finished it and released the guard, so
                // nothing more is done.
                var onError = _transactionManager.CompleteWithFailure<OuterTaskErrored<TaskResult>>(
                    transactionInfo);
                if (onError != null)
                {
                    try
                    {
                        // Example: ErrorCode.TimedOut becomes UnexpectedError with E1013, and
                        // LoginRejected becomes UnexpectedError with E10004.
                        var error = GetTaskResult(transactionInfo, code);
                        // Calls the captured outer error callback, which is the same one given to
                        // StartTransaction.
                        onOuterError(error);
                    }
                    finally
                    {
                        CompleteTaskGuard(transactionInfo.GuardHandle);
                    }
                }
            };
        }
        #endregion
    }
}
