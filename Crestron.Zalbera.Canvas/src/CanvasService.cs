/*
 * Wraps a canvas controller in a lazily created singleton. Public calls queue work on one
 * BackgroundTaskQueue, and each task calls the controller with inner callbacks. Initialization is
 * queued first and blocks until the controller reports back. Guarded commands take a CommandGuard
 * handle before queueing and register the caller's outer callbacks in a TransactionManager under
 * their transaction id. The handle is released when the transaction ends through a status event,
 * an inner failure, a timeout or a throwing controller call. Controller events are raised again as
 * this service's own events, and layout events also refresh the cached receiver state id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using CSharp.Toolkit.Tasks;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Logger;
using static Crestron.Zalbera.Presentation.Core.Utilities.SystemInfo;
using Crestron.Zalbera.Service;
using Crestron.Zalbera.Common;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;

namespace Crestron.Zalbera.Canvas
{
    /// <summary>
    /// Exposes connection, user registration, presentation commands and peripheral commands through
    /// one instance, reached only through Instance because the constructor is private.
    /// </summary>
    public class CanvasService : ICanvasServicePeripheralExt
    {
        // Static references to singleton members
        private static string Tag = "zalbera.services.canvas";
        /// <summary>
        /// Lock taken only while creating _instance in the Instance getter.
        /// </summary>
        private static readonly object LockObject = new object();
        
        /// <summary>
        /// Hands out long handles for guarded commands. A handle from StartTaskGuard or
        /// TryStartTaskGuard is later passed to CompleteTaskGuard by a completion callback, a
        /// failure callback, a timeout handler or a catch block.
        /// </summary>
        private readonly CommandGuard _transportsGuard = new CommandGuard();
        /// <summary>
        /// Every task runs on this queue, and only Queue adds work to it.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.service.work");
        /// <summary>
        /// Holds the caller's outer callbacks for each pending transaction until a status event, an
        /// inner failure or a timeout takes them out. It is constructed with 24000, and
        /// StartTransaction asks it for its default timeout unless a custom timeout is given.
        /// </summary>
        private readonly TransactionManager<TransactionInfo> _transactionManager = new TransactionManager<TransactionInfo>(24000);
        
        /// <summary>
        /// Stays null until OnCanvasInitializeComplete runs. A task that reaches it earlier, or
        /// after a failed initialize, throws NullReferenceException, which the tasks with a try
        /// block catch.
        /// </summary>
        private ZalbeRaCanvasController _canvasController;
        
        /// <summary>
        /// Set by ConnectCanvas on the caller's thread. It supplies the endpoint address for
        /// Connect, the passcode for registration and the answer for IsCanvasSupported.
        /// </summary>
        private ZalbeRaService _sender;
        private ConnectionStatus _connectionStatus;
        private string _address = string.Empty;
        private string _previousAddress = string.Empty;
        private string _code = string.Empty;
        private bool _isConnectionInProgress;
        /// <summary>
        /// Read through IsClosing. While it is true, Queue discards every new task.
        /// </summary>
        private bool _cleanupState = false;

        /// <summary>
        /// Timeout used only by the StartPresentation and SetFullScreenPresentation transactions.
        /// Every other guarded command uses the manager's default timeout.
        /// </summary>
        private const int SESSION_DELEGATION_TIMEOUT = 60000;

        private String _hostname = null;

        /// <summary>
        /// Written once, under LockObject, by the Instance getter.
        /// </summary>
        private static CanvasService _instance = null;
        
        private CanvasService() { }

        /// <summary>
        /// Double-checked lazy creation. Only the thread that actually creates the instance calls
        /// Initialize, so the controller setup is queued once.
        /// </summary>
        public static CanvasService Instance
        {
            get
            {
                // Once the instance exists, this check lets callers skip the lock.
                if (_instance == null)
                {
                    lock (LockObject)
                    {
                        // Two threads can both pass the outer check. Only the first one to take
                        // the lock sees null here and creates the instance.
                        if (_instance == null)
                        {
                            _instance = new CanvasService();
                            // Initialize queues CreateCanvasController. Any command queued
                            // afterwards runs after it on the same queue, which waits for the
                            // initialize callback that sets _canvasController.
                            _instance.Initialize();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Reports _cleanupState. When it is true, new commands are dropped by Queue.
        /// </summary>
        public bool IsClosing { get { return _cleanupState; } }
        
        /// <summary>
        /// Set to true in OnCanvasConnectComplete and to false after a failed connect or a
        /// completed disconnect. DisconnectCanvas returns early while it is false. The setter is
        /// public, so outside code can change it too.
        /// </summary>
        public bool IsCanvasConnected { get; set; }

        public bool IsCanvasSupported
        {
            // Returns false before any ConnectCanvas call, because _sender is still null, and also
            // when the sender has no endpoint. Otherwise it returns the endpoint's own flag.
            get { return _sender?.Endpoint != null && _sender.Endpoint.IsCanvasSupported; }
        }

        /// <summary>
        /// Filled from the registration result and passed to the controller by
        /// RespondToCanvasRequestTask.
        /// </summary>
        public string CanvasUserSessionId { get; private set; }

        /// <summary>
        /// Filled from the registration result and overwritten by each layout-state event. The
        /// short MutePresentation and UnMutePresentation overloads read it when they are called.
        /// </summary>
        public string CanvasUserReceiverStateId { get; private set; }

        /// <summary>
        /// Set to Computer.Id each time a registration task runs, before the controller is asked to
        /// register.
        /// </summary>
        public string CanvasSourceUserId { get; private set; }

        #region Events

        /// <summary>
        /// Raised from OnLayoutStatesChangedEvent after CanvasUserReceiverStateId has been updated.
        /// </summary>
        public event Action<StatesChangedEventArgs> LayoutStatesChanged;

        /// <summary>
        /// Raised for every controller status event, before any pending transaction is matched.
        /// </summary>
        public event Action<CanvasStatusEventArgs> CanvasStatus;

        /// <summary>
        /// Raised unchanged for each controller canvas request.
        /// </summary>
        public event Action<CanvasRequestEventArgs> CanvasRequest;

        /// <summary>
        /// Raised unchanged for each controller peripheral status change.
        /// </summary>
        public event Action<PeripheralStatusChangedEventArgs> PeripheralStatusChanged;

        #endregion

        #region ICanvasServicePeripheral

        #region ICanvasServiceAdapter Methods

        /// <summary>
        /// The parameters are passed to the delegate by position, so their order must match the
        /// delegate's type arguments rather than the public method's signature. For example,
        /// RegisterCanvasUser queues its values as handle, passCode, option, userName,
        /// localCulture.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters)
        {
            if (!IsClosing) _work.Queue(onExecute, parameters);
        }

        /// <summary>
        /// Called only from the Instance getter, right after the singleton is created.
        /// </summary>
        private void Initialize()
        {
            Log.Info(Tag, "InitializeCanvas");

            // Creating the controller is queued rather than run inline, so the thread that reads
            // Instance does not wait for the controller.
            Queue(new Action(CreateCanvasController));
        }

        /// <summary>
        /// Runs as the first task on the work queue. It hands two callbacks to the controller
        /// singleton's Initialize and blocks until one of them runs.
        /// </summary>
        private void CreateCanvasController()
        {
            Log.Info(Tag, "CreateCanvasController");

            try
            {
                Log.Info(Tag, "Create.Canvas.Controller.STARTED");

                // The work queue waits for the controller's callback, so a command queued behind
                // this task finds _canvasController set.
                using (var initialized = new ManualResetEvent(false))
                {
                    // Both callbacks set the event. The wait therefore ends on failure as well as
                    // on success, and the matching handler has already run by then.
                    ZalbeRaCanvasController.Instance.Initialize(
                        c => { OnCanvasInitializeComplete(c); initialized.Set(); },
                        (c, code, message) => { OnCanvasInitializeFailed(c, code, message); initialized.Set(); });
                    // WaitOne has no timeout. If neither callback runs, this task and everything
                    // queued behind it keep waiting.
                    initialized.WaitOne();
                }
            }
            catch (Exception e)
            {
                // An exception from Initialize is only logged. _canvasController stays null.
                Log.Error(Tag, "Create.Canvas.Controller.EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Stores the controller and subscribes this service's handlers to its five events. It runs
        /// once, through the Initialize callback.
        /// </summary>
        private void OnCanvasInitializeComplete(ZalbeRaCanvasController controller)
        {
            try
            {
                Log.Info(Tag, "OnCanvasInitializeComplete.COMPLETE");

                // This must be assigned before the subscriptions below, which dereference
                // _canvasController.
                _canvasController = controller;

                _canvasController.Connected += OnCanvasControllerConnected;
                _canvasController.LayoutStatesChanged += OnLayoutStatesChangedEvent;
                _canvasController.CanvasStatus += OnCanvasStatusEvent;
                _canvasController.CanvasRequest += OnCanvasRequestEvent;
                _canvasController.PeripheralStatusChanged += OnPeripheralStatusChanged;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnCanvasInitializeComplete.COMPLETE.EXCEPTION  {0}", e);
            }
        }
        
        private void OnCanvasControllerConnected(ZalbeRaCanvasController obj)
        {
            
        }

        /// <summary>
        /// Only logs the failure. The code and message are not recorded, and _canvasController
        /// stays null.
        /// </summary>
        private void OnCanvasInitializeFailed(ZalbeRaCanvasController sender, ErrorCode code, string message)
        {
            Log.Info(Tag, "OnCanvasInitializeFailed.FAILED");
        }

        #endregion

        #region Canvas Connect Commands

        /// <summary>Connect to canvas
        ///     <para>  
        ///         Use this method to connect to the remote receiver using canvas.
        ///     </para><br />
        ///     <param name="sender"></param>
        ///     <param name="option"></param>
        ///     <param name="encryptMessageChannel"></param>
        ///     <param name="validateTrustedCertificate"></param>
        ///     <param name="userName"></param>
        ///     <param name="localCulture"></param>
        ///     <param name="onErrored"></param>
        ///     <param name="onSuccess"></param>
        /// </summary>
        public void ConnectCanvas(
            ZalbeRaService sender,
            bool encryptMessageChannel,
            bool validateTrustedCertificate,
            string userName,
            string localCulture,
            SessionDelegationOption option = SessionDelegationOption.Uninitialized,
            TaskErrored<CanvasService> onErrored = null,
            TaskCompleted<CanvasService> onSuccess = null)
        {
            // The sender is assigned immediately, not in the task. A second ConnectCanvas call
            // made before the first task runs replaces the sender that the first task will read.
            _sender = sender;
            // The option moves to the first position here, to match ConnectCanvasTask's parameter
            // order.
            Queue(new Action<SessionDelegationOption, bool, bool, string, string, TaskErrored<CanvasService>, TaskCompleted<CanvasService>>(ConnectCanvasTask),
                  option,
                  encryptMessageChannel, validateTrustedCertificate, userName, localCulture, onErrored, onSuccess);
        }

        /// <summary>
        /// Applies the encryption settings and starts the controller connect. The connect result
        /// arrives through the two callbacks, which forward the captured arguments and the caller's
        /// callbacks.
        /// </summary>
        private void ConnectCanvasTask(SessionDelegationOption option, bool encryptMessageChannel, bool validateTrustedCertificate, string userName, string localCulture, TaskErrored<CanvasService> onErrored, TaskCompleted<CanvasService> onCompleted)
        {
            try
            {
                // Dereferences _sender.Endpoint. A missing sender or endpoint throws here and ends
                // in the catch, which reports CONNECT_ERROR.
                Log.Info(Tag, "OnConnectCanvasTask.STARTED - Connecting canvas using {0} IP address", _sender.Endpoint.Address);

                Log.Info(Tag, "OnConnectCanvasTask: Encrypt Message Channel: {0}, Validate Trusted Certificate: {1} ",
                             encryptMessageChannel, validateTrustedCertificate);

                // Called before Connect, so the settings are already in place when the connection
                // is made.
                _canvasController.SetEncryptSetting(encryptMessageChannel, validateTrustedCertificate);

                // The callbacks capture option, userName, localCulture and the caller's callbacks,
                // because the connect result comes back after this method has returned.
                _canvasController.Connect(
                    _sender.Endpoint.Address,
                    new TaskCompleted<ZalbeRaCanvasController>(
                        c =>
                        {
                            OnCanvasConnectComplete(option, userName, localCulture, onCompleted);
                        }),
                    new TaskErrored<ZalbeRaCanvasController>(
                        (s, c, m) =>
                        {
                            OnCanvasConnectFailed(s, c, m, onErrored);
                        }));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnConnectCanvasTask.EXCEPTION  {0}", e);
                // The caller's error callback receives CONNECT_ERROR and the exception message.
                // This is the only place in the class that reports CONNECT_ERROR.
                onErrored?.Invoke(this, ErrorCode.CONNECT_ERROR, e.Message);
            }
        }

        /// <summary>
        /// Marks the canvas connected and queues user registration with the sender's passcode. It
        /// then reports success to the caller, before the queued registration has run.
        /// </summary>
        private void OnCanvasConnectComplete(SessionDelegationOption option, string userName, string localCulture, TaskCompleted<CanvasService> onCompleted)
        {
            try
            {
                Log.Info(Tag, "OnCanvasConnectComplete.COMPLETE");
                
                IsCanvasConnected = true;

                Log.Info(Tag, "OnCanvasConnectComplete - Issuing Register Canvas User");

                // This queues the registration and returns. Its result is stored later in
                // CanvasUserSessionId and CanvasUserReceiverStateId and is never passed to
                // onCompleted.
                RegisterCanvasUser(_sender.Passcode, userName, localCulture, option);
                
                // An exception thrown by the caller's callback is caught and logged by the catch
                // below.
                onCompleted?.Invoke(this);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnCanvasConnectComplete.COMPLETE.EXCEPTION  {0}", e);
            }
        }
        
        /// <summary>
        /// Marks the canvas disconnected and tells the caller. It then queues a guarded disconnect
        /// task to reset the controller.
        /// </summary>
        private void OnCanvasConnectFailed(ZalbeRaCanvasController sender, ErrorCode code, string message, TaskErrored<CanvasService> onErrored)
        {
            try
            {
                Log.Info(Tag, "OnCanvasConnectFailed.COMPLETE - code: {0}  -  message: {1}", code, message);
            
                IsCanvasConnected = false;

                // The caller is notified before the cleanup disconnect is queued, so the callback
                // runs before that task starts.
                onErrored?.Invoke(this, code, message);

                // Attempt to disconnect to cleanup the canvas SDK
                Queue(new Action<long>(DisconnectCanvasTask), StartTaskGuard());
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnCanvasConnectFailed.COMPLETE.EXCEPTION  {0}", e);
            }
        }
        
        /// <summary>Disconnect from canvas
        ///     <para>  
        ///         Use this method to disconnect from the remote receiver.
        ///     </para><br />
        /// </summary>
        public void DisconnectCanvas()
        {
            // Check to see if canvas is disconnected
            if (!IsCanvasConnected)
                return;

            // The guard handle is taken on the caller's thread before queueing. It is released by
            // one of the disconnect callbacks, or by the catch if Disconnect throws.
            Queue(new Action<long>(DisconnectCanvasTask), StartTaskGuard());
        }

        /// <summary>
        /// Passes the handle into both controller callbacks, so whichever one runs releases it.
        /// </summary>
        private void DisconnectCanvasTask(long handle)
        { 
            try
            {
                Log.Info(Tag, "DisconnectCanvasTask.STARTED");

                _canvasController.Disconnect(
                     new TaskCompleted<ZalbeRaCanvasController>(
                        s =>
                        {
                            OnCanvasDisconnectComplete(handle);
                        }),
                    new TaskErrored<ZalbeRaCanvasController>(
                        (s, c, m) =>
                        {
                            OnCanvasDisconnectFailed(handle, c, m);
                        }));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "DisconnectCanvasTask.EXCEPTION  {0}", e);
                // When Disconnect throws, neither callback runs, so the guard is released here
                // instead.
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// The finally block releases the guard even when logging or the state change throws.
        /// </summary>
        private void OnCanvasDisconnectComplete(long handle)
        {
            try
            {
                Log.Info(Tag, "OnCanvasDisconnectComplete.COMPLETE");

                IsCanvasConnected = false;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnCanvasDisconnectComplete.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Only logs the failure. IsCanvasConnected keeps its current value, and the finally block
        /// releases the guard.
        /// </summary>
        private void OnCanvasDisconnectFailed(long handle, ErrorCode code, string message)
        {
            try
            {
                // Since this method is just cleanup, we will not call into public APIs that or will callbacks into the public call 
                // (IE: OnDisconnect..) because those cause Zalbera native library callbacks that block
                Log.Info(Tag, string.Format("OnCanvasDisconnectFailed.COMPLETE -  code = {0}  -  message = {1}", code, message));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnCanvasDisconnectComplete.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region Canvas User Commands

        /// <summary>Register the canvas user
        ///     <para>  
        ///         Use this method to register the canvas user on the connected native receiver. 
        ///     </para><br />
        ///     <param name="passCode"></param>
        ///     <param name="userName"></param>
        ///     <param name="localCulture"></param>
        ///     <param name="option"></param>
        /// </summary>
        public void RegisterCanvasUser(string passCode, string userName, string localCulture, SessionDelegationOption option = SessionDelegationOption.Uninitialized)
        {
            // The guard is taken on the caller's thread. Note that the delegate order puts option
            // before userName and localCulture.
            Queue(new Action<long, string, SessionDelegationOption, string, string>(RegisterCanvasUserTask),
                  StartTaskGuard(), passCode, option, userName, localCulture);
        }

        /// <summary>
        /// Stamps the source user id and asks the controller to register. The result callback and
        /// the error callback both lead to a method that releases the guard.
        /// </summary>
        private void RegisterCanvasUserTask(long handle, string passCode, SessionDelegationOption option, string userName, string localCulture)
        {
            try
            {
                Log.Info(Tag, "RegisterCanvasUserTask.STARTED - Sending request to register canvas user.");

                // Set before the controller call, so the new id is kept even if registration then
                // fails.
                CanvasSourceUserId = Computer.Id;

                _canvasController.RegisterCanvasUser(passCode, CanvasSourceUserId, option, userName, localCulture,
                    new TaskCompleted<ZalbeRaCanvasController, CanvasOperationResult>((s, e) =>
                    {
                        OnRegisterCanvasUserCompleted(handle, e);
                    }),
                    new TaskErrored<ZalbeRaCanvasController>((s, c, m) =>
                    {
                        OnRegisterCanvasUserFailed(handle, c, m);
                    }));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "RegisterCanvasUserTask.EXCEPTION  {0}", e);
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Caches the session id and receiver state id returned by the receiver. If result is null,
        /// the log line throws and the ids keep their old values, but the guard is still released.
        /// </summary>
        private void OnRegisterCanvasUserCompleted(long handle, CanvasOperationResult result)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - session ID: '" + result.SessionId + "'  |  response type: " + result.ResponseType.ToString() + "  |  receiver state ID: [" + result.ReceiverStateId + "]");

                // Later read by RespondToCanvasRequestTask.
                CanvasUserSessionId = result.SessionId;
                // May be replaced later by any layout-state event.
                CanvasUserReceiverStateId = result.ReceiverStateId;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Only logs the failure. The cached session and receiver state ids keep their previous
        /// values.
        /// </summary>
        private void OnRegisterCanvasUserFailed(long handle, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, string.Format("OnRegisterCanvasUserFailed.COMPLETE - error code: {0}  |  error message: [{1}]", code, message));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnRegisterCanvasUserFailed.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>Deregister the canvas user
        ///     <para>  
        ///         Use this method to deregister the canvas user on the connected native receiver.
        ///     </para><br />
        ///     <param name="receiverStateId"></param>
        ///     <param name="transactionId"></param>
        /// </summary>
        public void DeregisterCanvasUser(string receiverStateId, string transactionId)
        {
            // The Action<long, string, string> delegate type selects the private overload that
            // takes a handle, not this public two-string one.
            Queue(new Action<long, string, string>(DeregisterCanvasUser),
                  StartTaskGuard(), receiverStateId, transactionId);
        }

        /// <summary>
        /// Asks the controller to deregister the user. The captured receiver state id and
        /// transaction id are passed along to whichever callback runs.
        /// </summary>
        private void DeregisterCanvasUser(long handle, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "DeregisterCanvasUser.STARTED - Sending request to deregister canvas user " + receiverStateId);

                // The controller's method is spelled DeRegisterCanvasUser.
                _canvasController.DeRegisterCanvasUser(receiverStateId, transactionId, 
                   new TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse>((s, r) =>
                   {
                       OnDeRegisterCanvasUserCompleted(handle, r, receiverStateId, transactionId);
                   }),
                   new TaskErrored<ZalbeRaCanvasController>((s, c, m) =>
                   {
                       OnDeRegisterCanvasUserFailed(handle, receiverStateId, transactionId, c, m);
                   }));
            }
            catch (Exception e)
            {
                Log.Error(Tag, "RegisterCanvasUserTask.EXCEPTION  {0}", e);
                CompleteTaskGuard(handle);
            }
        }
        
        /// <summary>
        /// Only logs the response. The guard is released in finally, and nothing is reported to any
        /// caller.
        /// </summary>
        private void OnDeRegisterCanvasUserCompleted(long handle, CanvasUserResponse result, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - ReceiverStateID: '" + result.ReceiverStateId + "' |  response type: " + result.ResponseType + "  |  receiver state ID: [" + result.ReceiverStateId + "]");
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        /// <summary>
        /// Only logs the failure details, then releases the guard in finally.
        /// </summary>
        private void OnDeRegisterCanvasUserFailed(long handle, string receiverStatedId, string transactionId, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, string.Format("{0}.COMPLETE - receiverStateId: '{1}' | transactionId: '{2}'  |  error code: {3}  |  error message: [{4}]", 
                    "OnDeRegisterCanvasUserFailed", receiverStatedId, transactionId, code, message));
            }
            catch (Exception e)
            {
                Log.Error(Tag, string.Format("{0}.COMPLETE.EXCEPTION  {1}", "OnDeRegisterCanvasUserFailed", 0), e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }
        #endregion

        #region Canvas Request Commands
        //==========================================

        public void GetZalbeRaReceiverInfo(string receiverStateId, TaskCompleted<object, CanvasZalbeRaReceiverConfig> onComplete, TaskErrored<object> onError)
        {
            // Takes no guard and starts no transaction. The caller's callbacks are handed straight
            // to the controller.
            Queue(new Action<string, TaskCompleted<object, CanvasZalbeRaReceiverConfig>, TaskErrored<object>>(GetZalbeRaReceiverInfoTask), receiverStateId, onComplete, onError);
        }

        private void GetZalbeRaReceiverInfoTask(string receiverStateId, TaskCompleted<object, CanvasZalbeRaReceiverConfig> onComplete, TaskErrored<object> onError)
        {
            // There is no try block here, so an exception from the controller leaves this method
            // and is not reported to onError.
            _canvasController.GetZalbeRaInformation(receiverStateId, onComplete, onError);
        }

        #endregion

        #region PausePresentation Commands
        /// <summary>
        /// The Try variants differ from the plain ones in one way: they ask the guard with
        /// TryExecute. On refusal they queue nothing and return false. True means a handle was
        /// granted and Queue was called.
        /// </summary>
        internal bool TryPausePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(PausePresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Takes its handle from the guard's Execute and queues without checking any result.
        /// </summary>
        public void PausePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(PausePresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);

        }

        /// <summary>
        /// Every transaction-based task follows the same order: register the outer callbacks under
        /// the transaction id, build the inner handlers, then call the controller. Registering
        /// first means even a status event that arrives straight after the call finds its
        /// callbacks.
        /// </summary>
        private void PausePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            // The guard handle travels inside the TransactionInfo. Whichever path ends the
            // transaction reads it back from there.
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "PausePresentationTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "PausePresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "PausePresentationTask");

            try
            {
                // The immediate reply only logs. The outer callbacks fire later, from the status
                // event, an inner failure or the timeout.
                _canvasController.PausePresentation(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region MutePresentation Commands

        /// <summary>
        /// Public, unlike TryPausePresentation and TryStartPresentation, which are internal.
        /// </summary>
        public bool TryMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(MutePresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Fills in the cached receiver state id and a new transaction id. For example, sessionId
        /// "s1" gives a transaction id of "s1|" followed by a new 36-character Guid.
        /// </summary>
        public void MutePresentation(string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            // The receiver state id is read now, on the caller's thread. A layout event that
            // arrives before the task runs does not change the value already queued.
            MutePresentation(CanvasUserReceiverStateId, GetNewTransactionId(sessionId), sessionId, onComplete, onError);
        }

        /// <summary>
        /// Full form. The caller supplies the receiver state id and transaction id itself, and the
        /// guard handle is taken before queueing.
        /// </summary>
        public void MutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(MutePresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);

        }


        /// <summary>
        /// Uses the manager's default timeout, because no custom timeout is passed to
        /// StartTransaction.
        /// </summary>
        private void MutePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId,
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "MutePresentationTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "MutePresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "MutePresentationTask");

            try
            {
                // If this call throws, the catch below releases the guard. The transaction
                // registered above stays in the manager.
                _canvasController.MutePresentation(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region UnMutePresentation Commands

        /// <summary>
        /// Same guard check as the other Try variants: it returns false without queueing when
        /// TryExecute refuses a handle.
        /// </summary>
        public bool TryUnMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(UnMutePresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Like the short MutePresentation overload, it takes the receiver state id from the last
        /// registration or layout event.
        /// </summary>
        public void UnMutePresentation(string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            UnMutePresentation(CanvasUserReceiverStateId, GetNewTransactionId(sessionId), sessionId, onComplete, onError);
        }

        /// <summary>
        /// Full form with a caller-supplied receiver state id and transaction id.
        /// </summary>
        public void UnMutePresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(UnMutePresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);

        }

        /// <summary>
        /// Uses the default timeout, and a COMPLETE status event ends its transaction.
        /// </summary>
        private void UnMutePresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "UnMutePresentationTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "UnMutePresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "UnMutePresentationTask");

            try
            {
                _canvasController.UnMutePresentation(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region StartPresentation Commands

        /// <summary>
        /// Internal Try variant. It takes a handle with TryExecute and queues only when one is
        /// granted.
        /// </summary>
        internal bool TryStartPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(StartPresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// The handle comes from the guard's Execute before queueing.
        /// </summary>
        public void StartPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(StartPresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);

        }


        /// <summary>
        /// The only presentation command besides SetFullScreenPresentation that waits
        /// SESSION_DELEGATION_TIMEOUT instead of the default.
        /// </summary>
        private void StartPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            // The custom timeout replaces the default in StartTransaction. For example, 60000 is
            // passed here where PausePresentationTask passes nothing.
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "StartPresentationTask", SESSION_DELEGATION_TIMEOUT);

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "StartPresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "StartPresentationTask");

            try
            {
                _canvasController.StartPresentation(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region StopPresentation Commands

        /// <summary>
        /// Returns false and queues nothing when the guard refuses a handle.
        /// </summary>
        public bool TryStopPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(StopPresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Guard handle taken before queueing, with no result checked.
        /// </summary>
        public void StopPresentation(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(StopPresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Default timeout. It ends through a status event, an inner failure or the timeout.
        /// </summary>
        private void StopPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "StopPresentationTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "StopPresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "StopPresentationTask");

            try
            {
                _canvasController.StopPresentation(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch 
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                 CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region DisconnectCanvasUser Commands

        /// <summary>
        /// Works on the canvas user's session through a transaction. It is separate from
        /// DisconnectCanvas and does not change IsCanvasConnected.
        /// </summary>
        public bool TryDisconnectCanvasUser(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(DisconnectCanvasUserTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, onComplete, onError);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Plain variant. The handle comes from Execute.
        /// </summary>
        public void DisconnectCanvasUser(string receiverStateId, string transactionId, string sessionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(DisconnectCanvasUserTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, onComplete, onError);
        }

        /// <summary>
        /// Same transaction pattern, with the default timeout.
        /// </summary>
        private void DisconnectCanvasUserTask(long handle, string receiverStateId, string transactionId, string sessionId, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "DisconnectCanvasUserTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "DisconnectCanvasUserTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "DisconnectCanvasUserTask");

            try
            {
                _canvasController.DisconnectCanvasUser(receiverStateId, transactionId, sessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region RenameCanvasUser Commands

        /// <summary>
        /// userName is queued after sessionId, matching RenameCanvasUserTask's parameter order.
        /// </summary>
        public bool TryRenameCanvasUser(string receiverStateId, string transactionId, string sessionId,
                                         string userName, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(RenameCanvasUserTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, userName, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plain variant. The handle is taken before queueing.
        /// </summary>
        public void RenameCanvasUser(string receiverStateId, string transactionId, string sessionId, string userName, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(RenameCanvasUserTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, userName, onComplete, onError);
        }

        /// <summary>
        /// Passes the new user name to the controller. Completion follows the same status-event
        /// path as the other commands.
        /// </summary>
        private void RenameCanvasUserTask(long handle, string receiverStateId, string transactionId, string sessionId, string userName, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "RenameCanvasUserTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "RenameCanvasUserTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "RenameCanvasUserTask");

            try
            {
                _canvasController.RenameCanvasUser(receiverStateId, transactionId, sessionId, userName, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }
        
        #endregion

        #region SetFullScreenPresentation Commands

        /// <summary>
        /// The setFullScreen flag is queued after sessionId, in the order
        /// SetFullScreenPresentationTask expects.
        /// </summary>
        public bool TrySetFullScreenPresentation(string receiverStateId, string transactionId, string sessionId,
                                            bool setFullScreen, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, string, bool, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(SetFullScreenPresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, sessionId, setFullScreen, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plain variant of the full-screen command.
        /// </summary>
        public void SetFullScreenPresentation(string receiverStateId, string transactionId, string sessionId, bool setFullScreen,
                                OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, string, bool, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(SetFullScreenPresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, sessionId, setFullScreen, onComplete, onError);
        }

        /// <summary>
        /// Uses SESSION_DELEGATION_TIMEOUT instead of the manager default.
        /// </summary>
        private void SetFullScreenPresentationTask(long handle, string receiverStateId, string transactionId, string sessionId, bool setFullScreen, OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "SetFullScreenPresentationTask", SESSION_DELEGATION_TIMEOUT);

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "SetFullScreenPresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "SetFullScreenPresentationTask");

            try
            {
                _canvasController.SetFullScreenPresentation(receiverStateId, transactionId, sessionId, setFullScreen, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region SwapPresentation Commands

        /// <summary>
        /// Unlike the other commands, it takes no session id. The controller call gets only the
        /// receiver state id and transaction id.
        /// </summary>
        public bool TrySwapPresentation(string receiverStateId, string transactionId, 
                    OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(SwapPresentationTask),
                    taskGuardHandle, receiverStateId, transactionId, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plain variant. The handle comes from Execute.
        /// </summary>
        public void SwapPresentation(string receiverStateId, string transactionId, OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(SwapPresentationTask),
                StartTaskGuard(), receiverStateId, transactionId, onComplete, onError);
        }

        /// <summary>
        /// Same transaction pattern as the other commands, without a session id.
        /// </summary>
        private void SwapPresentationTask(long handle, string receiverStateId, string transactionId, 
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "SwapPresentationTask");

            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "SwapPresentationTask");
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "SwapPresentationTask");

            try
            {
                _canvasController.SwapPresentation(receiverStateId, transactionId, innerOnComplete, innerOnError);
            }
            catch 
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        private void OnSwapPresentationCompleted(long handle, CanvasUserResponse result, string receiverStateId, string transactionId)
        {
            try
            {
                Log.Info(Tag, "OnRegisterCanvasUserCompleted.COMPLETE - ReceiverStateID: '" + result.ReceiverStateId + "' |  response type: " + result.ResponseType + "  |  receiver state ID: [" + result.ReceiverStateId + "]");
            }
            catch (Exception e)
            {
                Log.Error(Tag, "OnRegisterCanvasUserCompleted.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }

        private void OnSwapPresentationFailed(long handle, string receiverStatedId, string transactionId, ErrorCode code, string message)
        {
            try
            {
                Log.Info(Tag, string.Format("{0}.COMPLETE - receiverStateId: '{1}' | transactionId: '{2}'  |  error code: {3}  |  error message: [{4}]", 
                    "OnSwapPresentationFailed", receiverStatedId, transactionId, code, message));
            }
            catch (Exception e)
            {
                Log.Error(Tag, string.Format("{0}.COMPLETE.EXCEPTION  {1}", "OnSwapPresentationFailed", 0), e);
            }
            finally
            {
                CompleteTaskGuard(handle);
            }
        }
        
        #endregion

        #region UpdateSessionDelegationOption Commands

        /// <summary>
        /// Returns false and queues nothing when the guard refuses a handle.
        /// </summary>
        public bool TryUpdateSessionDelegationOption(string receiverStateId, string transactionId, SessionDelegationOption option,
                                         OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            long taskGuardHandle;
            if (TryStartTaskGuard(out taskGuardHandle))
            {
                Queue(new Action<long, string, string, SessionDelegationOption, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(UpdateSessionDelegationOptionTask),
                    taskGuardHandle, receiverStateId, transactionId, option, onComplete, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plain variant of the session-delegation update.
        /// </summary>
        public void UpdateSessionDelegationOption(string receiverStateId, string transactionId, SessionDelegationOption option,
                                OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, SessionDelegationOption, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(UpdateSessionDelegationOptionTask),
                StartTaskGuard(), receiverStateId, transactionId, option, onComplete, onError);
        }

        /// <summary>
        /// Public, like RespondToCanvasRequestTask. Passing true to InnerCompleteHandler ends the
        /// transaction on the controller's immediate reply instead of waiting for a status event.
        /// </summary>
        public void UpdateSessionDelegationOptionTask(long handle, string receiverStateId, string transactionId, SessionDelegationOption option,
                    OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "UpdateSessionDelegationOptionTask");

			// Contemplated waiting for the outer complete handler to be called as was done with transactions that timeout.
			// However, reverted to the prior behavior to prevent deadlocks.
            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "UpdateSessionDelegationOptionTask", true);
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "UpdateSessionDelegationOptionTask");

            try
            {
                // The inner complete handler built above completes the transaction, reports
                // success and releases the guard as soon as the controller replies.
                _canvasController.UpdateSessionDelegationOption(receiverStateId, transactionId, option, innerOnComplete, innerOnError);
            }
            catch 
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region Respond To Canvas Request Commands

        /// <summary>
        /// Has no Try variant. The guard handle is always requested with Execute.
        /// </summary>
        public void RespondToCanvasRequest(string receiverStateId, string transactionId, RequestStatus requestStatus,
            OuterTaskCompleted<CanvasTaskResult> onComplete, OuterTaskErrored<CanvasTaskResult> onError)
        {
            Queue(new Action<long, string, string, RequestStatus, OuterTaskCompleted<CanvasTaskResult>, OuterTaskErrored<CanvasTaskResult>>(RespondToCanvasRequestTask),
                StartTaskGuard(), receiverStateId, transactionId, requestStatus, onComplete, onError);
        }

        /// <summary>
        /// Ends its transaction on the controller's immediate reply, like
        /// UpdateSessionDelegationOptionTask.
        /// </summary>
        public void RespondToCanvasRequestTask(long handle, string receiverStateId, string transactionId, RequestStatus status,
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError)
        {
            TransactionInfo tranInfo = new TransactionInfo(transactionId, handle);
            StartTransaction(tranInfo, onOuterComplete, onOuterError, "RespondToCanvasRequestTask");

            // Contemplated waiting for the outer complete handler to be called as was done with transactions that timeout.
            // However, reverted to the prior behavior to prevent deadlocks.
            TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> innerOnComplete = InnerCompleteHandler(tranInfo, "RespondToCanvasRequestTask", true);
            TaskErrored<ZalbeRaCanvasController> innerOnError = InnerFailureHandler(tranInfo, onOuterError, "RespondToCanvasRequestTask");

            try
            {
                // CanvasUserSessionId is read when the task runs, not when it was queued, so a
                // registration that completes in between changes the value sent.
                _canvasController.RespondToCanvasRequest(receiverStateId, transactionId, status, CanvasUserSessionId, innerOnComplete, innerOnError);
            }
            catch
            {
                // This will prevent hanging messages caused by double scenarios or exceptions thrown from this call, although unlikely.
                CompleteTaskGuard(handle);
            }
        }

        #endregion

        #region Canvas Event Handlers

        /// <summary>
        /// Just pass event info along
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="args"></param>
        void OnPeripheralStatusChanged(ZalbeRaCanvasController arg1, PeripheralStatusChangedEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnPeripheralStatusChanged)} - received: [{args}]");
            // Raised on whichever thread the controller uses for its events.
            PeripheralStatusChanged?.Invoke(args);
        }

        /// <summary>
        /// Just cache the receiver state ID and pass event info along
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnLayoutStatesChangedEvent(object sender, StatesChangedEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnLayoutStatesChangedEvent)} - received: [{args}]");

            // Updated before the event is raised, so a handler that calls the short Mute or UnMute
            // overloads already sees the new id.
            CanvasUserReceiverStateId = args.ReceiverStateId;

            LayoutStatesChanged?.Invoke(args);
        }

        /// <summary>
        /// Handle the status event by finding the related transaction in the transaction manager
        /// to call back any registered OnComplete or OnError handler and then clean it up.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnCanvasStatusEvent(object sender, CanvasStatusEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasStatusEvent)} - received: [{args}]");

            CanvasStatus?.Invoke(args);

            // find transactionId in transaction manager to call back any registered OnComplete or OnError 
            // handlers that are waiting for the completion of the canvas round trip to complete through a status event
            
            TransactionInfo tranInfo, ti;
            // One event can carry several statuses, and each is matched to its own transaction
            // independently.
            foreach (CanvasStatus status in args.Status)
            {
                // Built from the transaction id alone, as the lookup key. The guard handle comes
                // from the stored entry returned in ti.
                tranInfo = new TransactionInfo(status.TransactionId);

                // Any status other than COMPLETE takes the failure branch below.
                if (status.Status == ZalbeRaCanvasStatusCode.COMPLETE)
                {
                    // transaction successful
                    Log.Info(Tag, "OnCanvasStatusEvent - Round trip to receiver completed with success status event. TransactionId: " + status.TransactionId + "]");

                    // Returns null when no pending entry matches the id, for example after a
                    // timeout ended it or for an id this service never started. In that case no
                    // guard is released here.
                    OuterTaskCompleted<CanvasTaskResult> onComplete = _transactionManager.CompleteWithSuccess<OuterTaskCompleted<CanvasTaskResult>>(tranInfo, out ti);
                    if (onComplete != null)
                    {
                        try
                        {
                            CanvasTaskResult taskResult = GetTaskResult(status);

                            Log.Info(Tag, string.Format("CanvasTaskResult: {0}", taskResult));

                            // If the caller's callback throws, the exception leaves this handler,
                            // but the finally block still releases the guard.
                            onComplete(taskResult);
                        }
                        finally
                        {
                            CompleteTaskGuard(ti.GuardHandle);
                        }
                    }
                    else
                    {
                        Log.Warn(Tag, "OnCanvasStatusEvent - Transaction Manager appears to have timed out before the success status event was received. TransactionId: " + status.TransactionId + "]");
                    }
                }
                else
                {
                    // transaction failed
                    Log.Error(Tag, "OnCanvasStatusEvent - Round trip to receiver completed with failure status event. TransactionId: " + status.TransactionId + "]");

                    // Unlike the success branch, a failure status that finds no pending
                    // transaction is not logged separately.
                    OuterTaskErrored<CanvasTaskResult> onError = _transactionManager.CompleteWithFailure<OuterTaskErrored<CanvasTaskResult>>(tranInfo, out ti);
                    if (onError != null)
                    {
                        try
                        {
                            CanvasTaskResult taskResult = GetTaskResult(status);

                            Log.Error(Tag, string.Format("CanvasTaskResult: {0}", taskResult));

                            // The caller receives the failure status, with the parsed status code
                            // from GetTaskResult.
                            onError(taskResult);
                        }
                        finally
                        {
                            CompleteTaskGuard(ti.GuardHandle);
                        }
                    }
                }

            }

        }

        private void OnCanvasRequestEvent(object sender, CanvasRequestEventArgs args)
        {
            Log.Info(Tag, $"{nameof(OnCanvasRequestEvent)} - received: [{args}]");

            CanvasRequest?.Invoke(args);
        }

        #endregion

        #region Get TaskResult objects
        
        /// <summary>
        /// Builds the result for a status event. The string status code is parsed into
        /// ZalbeRaStatusCode.
        /// </summary>
        private CanvasTaskResult GetTaskResult(CanvasStatus canvasStatus)
        {
            ZalbeRaStatusCode statusCode;

            // Enum.TryParse is case-sensitive here and sets statusCode to the enum's default value
            // on failure. A numeric string parses even when no named member has that value.
            if (!Enum.TryParse(canvasStatus.StatusCode, out statusCode))
            {
                Log.Info(Tag, "GetTaskResult - Unknown CanvasStatus code: " + canvasStatus.StatusCode);
            }
            CanvasTaskResult taskResult = new CanvasTaskResult
            {
                TransactionId = canvasStatus.TransactionId,
                RequestByUuid = canvasStatus.RequestByUuid,
                RequestForUuid = canvasStatus.RequestForUuid,
                CanvasStatusCode = canvasStatus.Status,
                StatusCode = statusCode
            };
            return taskResult;
        }

        /// <summary>
        /// Result for the controller's immediate reply. It is marked IN_PROGRESS because the
        /// receiver has only acknowledged the request.
        /// </summary>
        private CanvasTaskResult GetTaskResult(CanvasUserResponse response)
        {
            CanvasTaskResult taskResult = new CanvasTaskResult
            {
                TransactionId = response.TransactionId,
                CanvasStatusCode = ZalbeRaCanvasStatusCode.IN_PROGRESS,
                StatusCode = response.StatusCode
            };
            return taskResult;
        }

        /// <summary>
        /// Result built only from the transaction id and the given codes, with no request UUIDs. It
        /// is used for timeouts and mapped errors.
        /// </summary>
        private CanvasTaskResult GetTaskResult(TransactionInfo tranInfo, ZalbeRaCanvasStatusCode canvasStatusCode, ZalbeRaStatusCode statusCode)
        {
            CanvasTaskResult taskResult = new CanvasTaskResult
            {
                TransactionId = tranInfo.TransactionId,
                CanvasStatusCode = canvasStatusCode,
                StatusCode = statusCode
            };
            return taskResult;
        }

        /// <summary>
        /// Maps a controller error code to a result. It starts from FAILED and BAD_PARAMETER and
        /// changes only what each case sets. For example, TimedOut gives FAILED with
        /// OPERATION_TIMEOUT, while CanvasDeregisterFailed keeps FAILED with BAD_PARAMETER.
        /// </summary>
        private CanvasTaskResult GetTaskResult(TransactionInfo transactionInfo, ErrorCode errorCode)
        {
            ZalbeRaCanvasStatusCode status = ZalbeRaCanvasStatusCode.FAILED;
            ZalbeRaStatusCode zalbeRaStatusCode = ZalbeRaStatusCode.BAD_PARAMETER;

            switch (errorCode)
            {
                // Both None and Null count as success, so the result becomes COMPLETE with
                // SUCCESS.
                case ErrorCode.None:
                case ErrorCode.Null:
                    status = ZalbeRaCanvasStatusCode.COMPLETE;
                    zalbeRaStatusCode = ZalbeRaStatusCode.SUCCESS;
                    break;
                case ErrorCode.NotSupported:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E1008;
                    break;
                case ErrorCode.MethodInvocationException:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10001;
                    break;
                case ErrorCode.ConnectFailed:
                case ErrorCode.CanvasConnectFailed:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10002;
                    break;
                case ErrorCode.InvalidConnectState:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10005;
                    break;
                case ErrorCode.DisconnectFailed:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10007;
                    break;
                case ErrorCode.InvalidDisconnectState:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10006;
                    break;
                case ErrorCode.LoginRequired:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10003;
                    break;
                case ErrorCode.LoginRejected:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10004;
                    break;
                case ErrorCode.TimedOut:
                    zalbeRaStatusCode = ZalbeRaStatusCode.OPERATION_TIMEOUT;
                    break;
                case ErrorCode.CanvasRegisterFailed:
                    zalbeRaStatusCode = ZalbeRaStatusCode.E10008;
                    break;
                // Each code listed from here down keeps the BAD_PARAMETER default.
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
                case ErrorCode.CertificateFailed:
                case ErrorCode.InvalidCertificate:
                case ErrorCode.SecureChannelFailed:
                case ErrorCode.UnSecureChannel:
                case ErrorCode.CanvasDisconnectFailed:
                case ErrorCode.CanvasDeregisterFailed:
                    break;
                default:
                    // An ErrorCode value not listed above throws. Inside InnerFailureHandler this
                    // skips onOuterError, but the finally block still releases the guard.
                    throw new System.ArgumentOutOfRangeException();
            }

            return GetTaskResult(transactionInfo, status, zalbeRaStatusCode);
        }
        #endregion

        #region Peripheral Methods

        /// <summary>Start Register the canvas peripheral user
        ///     <para>  
        ///         Use this method to start register the canvas peripheral user on the connected native receiver. 
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="userName"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_Register(int msgID, string userName, TaskCompleted<object, CanvasPeripheralRegisterInfo> onComplete, TaskErrored<object> onError)
        {
            // Peripheral commands take no guard and start no transaction. The caller's callbacks
            // go straight to the controller.
            Queue(new Action<int, string, TaskCompleted<object, CanvasPeripheralRegisterInfo>, TaskErrored<object>>(Peripheral_StartRegisterTask), msgID, userName, onComplete, onError);
        }

        private void Peripheral_StartRegisterTask(int msgID, string userName, TaskCompleted<object, CanvasPeripheralRegisterInfo> onComplete, TaskErrored<object> onError)
        {
            // The transaction id is built when the task runs. For example, msgID 7 gives "7|"
            // followed by a new Guid.
            _canvasController.Peripheral_StartRegister(msgID, userName, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        /// <summary>Unregister the canvas peripheral user
        ///     <para>  
        ///         Use this method to unregister the canvas peripheral user on the connected native receiver.
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_UnRegister(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // Queued without a guard, like the other peripheral commands.
            Queue(new Action<int, TaskCompleted<object, PeripheralTransactionResult>, TaskErrored<object>>(Peripheral_StartUnRegisterTask), msgID, onComplete, onError);
        }

        private void Peripheral_StartUnRegisterTask(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // A new transaction id is made from msgID for each call.
            _canvasController.Peripheral_StartUnRegister(msgID, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        /// <summary>Connect the HID
        ///     <para>  
        ///         Use this method to connect the HID on the connected native receiver.
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_HIDConnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // Queued without a guard or transaction.
            Queue(new Action<int, TaskCompleted<object, PeripheralTransactionResult>, TaskErrored<object>>(Peripheral_StartHIDConnectTask), msgID, onComplete, onError);
        }

        private void Peripheral_StartHIDConnectTask(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // The transaction id is derived from msgID, as in the other peripheral tasks.
            _canvasController.Peripheral_StartHIDConnect(msgID, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        /// <summary>Disconnect the HID
        ///     <para>  
        ///         Use this method to disconnect the HID on the connected native receiver.
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_HIDDisconnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // Queued without a guard or transaction.
            Queue(new Action<int, TaskCompleted<object, PeripheralTransactionResult>, TaskErrored<object>>(Peripheral_StartHIDDisconnectTask), msgID, onComplete, onError);
        }

        private void Peripheral_StartHIDDisconnectTask(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // The transaction id is derived from msgID when the task runs.
            _canvasController.Peripheral_StartHIDDisconnect(msgID, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        /// <summary>Acquire HID and CAMERA devices
        ///     <para>  
        ///         Use this method to acquire HID and CAMERA devices on the connected native receiver.
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_AcquireDevices(int msgID, TaskCompleted<object, CanvasPeripheralConnectResult> onComplete, TaskErrored<object> onError)
        {
            // Queued without a guard. The controller's result type differs from the other
            // peripheral commands.
            Queue(new Action<int, TaskCompleted<object, CanvasPeripheralConnectResult>, TaskErrored<object>>(Peripheral_StartAcquireTask), msgID, onComplete, onError);
        }

        private void Peripheral_StartAcquireTask(int msgID, TaskCompleted<object, CanvasPeripheralConnectResult> onComplete, TaskErrored<object> onError)
        {
            // The transaction id is derived from msgID when the task runs.
            _canvasController.Peripheral_StartAcquire(msgID, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        /// <summary>Release HID and CAMERA devices
        ///     <para>  
        ///         Use this method to Release HID and CAMERA devices on the connected native receiver.
        ///     </para><br />
        ///     <param name="msgID"></param>
        ///     <param name="onComplete"></param>
        ///     <param name="onError"></param>
        /// </summary>
        public void Peripheral_ReleaseDevices(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // Queued without a guard or transaction.
            Queue(new Action<int, TaskCompleted<object, PeripheralTransactionResult>, TaskErrored<object>>(Peripheral_StartReleaseTask), msgID, onComplete, onError);
        }

        private void Peripheral_StartReleaseTask(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError)
        {
            // The transaction id is derived from msgID when the task runs.
            _canvasController.Peripheral_StartRelease(msgID, GetNewTransactionId(msgID.ToString()), onComplete, onError);
        }

        #endregion
        
        #region Command Guards

        /// <summary>
        /// Joins the given prefix and a new Guid with "|". A null sessionId gives "|" followed by
        /// the Guid, because string concatenation treats null as empty.
        /// </summary>
        public string GetNewTransactionId(string sessionId)
        {
            return sessionId + "|" + Guid.NewGuid();
        }

        /// <summary>
        /// Returns whether the guard granted a handle. Only the Try variants use this path.
        /// </summary>
        private bool TryStartTaskGuard(out long handle)
        {
            return _transportsGuard.TryExecute(out handle);
        }

        /// <summary>
        /// Used by every plain command. Its return value is queued as the handle without being
        /// checked.
        /// </summary>
        private long StartTaskGuard()
        {
            return _transportsGuard.Execute();
        }

        /// <summary>
        /// Hands the handle back to the guard. Every guarded path calls this in a finally or catch
        /// block.
        /// </summary>
        private void CompleteTaskGuard(long handle)
        {
            _transportsGuard.Complete(handle);
        }


        /// <summary>
        /// Registers the outer callbacks, a timeout handler and a timeout for the transaction. The
        /// timeout handler reports TASK_TIMED_OUT with OPERATION_TIMEOUT through onOuterError, then
        /// releases the guard.
        /// </summary>
        private void StartTransaction(TransactionInfo transactionInfo,
            OuterTaskCompleted<CanvasTaskResult> onOuterComplete, OuterTaskErrored<CanvasTaskResult> onOuterError, string taskName, int? customTimeout = null)
        {
            // A null customTimeout falls back to the manager default. For example,
            // PausePresentationTask passes nothing, while StartPresentationTask passes 60000.
            int timeout = customTimeout == null ? _transactionManager.GetDefaultTimeout() : customTimeout.Value;

            _transactionManager.StartTransaction(transactionInfo, onOuterComplete, onOuterError,
                (transInfo, taskError) =>
                {
                    try
                    {
                        // This handler is called when the transaction fails with a timeout error
                        string msg = "StartTransaction-Transaction Manager timed out on task " + taskName + ". TransactionId: " + transactionInfo.TransactionId + "]";
                        Log.Error(Tag, msg);

                        // The result uses the TransactionInfo the manager passes back, while the
                        // guard handle below comes from the captured transactionInfo.
                        CanvasTaskResult canvasResult = GetTaskResult(transInfo, ZalbeRaCanvasStatusCode.TASK_TIMED_OUT, ZalbeRaStatusCode.OPERATION_TIMEOUT);

                        // onOuterError is not null-checked. A null callback throws here, and the
                        // finally block still releases the guard.
                        onOuterError(canvasResult);
                    }
                    finally
                    {
                        CompleteTaskGuard(transactionInfo.GuardHandle);
                    }
                }, timeout);
        }

        /// <summary>
        /// Builds the success handler for a controller reply. The parameter is a TransactionInfo
        /// despite its name.
        /// </summary>
        private TaskCompleted<ZalbeRaCanvasController, CanvasUserResponse> InnerCompleteHandler(
            TransactionInfo transactionId,
            string taskName, bool callOuterCompleteHandler = false)
        {
            return (ZalbeRaCanvasController source, CanvasUserResponse result) =>
            {
                // Only the deregister-style flows pass true, and they report success on the
                // immediate reply. Every other command leaves the pending transaction in place here
                // and waits for a COMPLETE status event in OnCanvasStatusEvent, or for the
                // timeout, so a status event arriving after the reply still finds its handler.
                if (callOuterCompleteHandler)
                {
                    // Returns null when the transaction has already ended by timeout, failure or
                    // status event. The guard is then left to whichever path ended it.
                    OuterTaskCompleted<CanvasTaskResult> onComplete = _transactionManager.CompleteWithSuccess<OuterTaskCompleted<CanvasTaskResult>>(transactionId);
                    if (onComplete == null)
                        return;

                    Log.Info(Tag, $"{taskName} - Receiver called back with success. TransactionId: { transactionId}]");

                    try
                    {
                        // Uses the reply overload, so callers of these flows receive IN_PROGRESS
                        // with the reply's status code.
                        CanvasTaskResult taskResult = GetTaskResult(result);

                        Log.Info(Tag, string.Format("CanvasTaskResult: {0}", taskResult));

                        onComplete(taskResult);
                    }
                    finally
                    {
                        CompleteTaskGuard(transactionId.GuardHandle);
                    }
                }
                else
                {
                    // The transaction stays pending, so the guard is released later by the status
                    // event or the timeout.
                    Log.Info(Tag, $"{taskName} - Receiver called back with initial success. TransactionId: { transactionId}]");
                }
            };
        }

        /// <summary>
        /// Builds the failure handler for a controller call. If the transaction is still pending,
        /// it fails it, reports the mapped error code to the caller and releases the guard.
        /// </summary>
        private TaskErrored<ZalbeRaCanvasController> InnerFailureHandler(
            TransactionInfo transactionInfo,
            OuterTaskErrored<CanvasTaskResult> onOuterError,
            string taskName)
        {
            return (ZalbeRaCanvasController source, ErrorCode code, string message) =>
            {
                Log.Error(Tag, taskName + " - Receiver failed to process the request. TransactionId: " + transactionInfo.TransactionId + "]");

                // A null return means a timeout or status event already ended the transaction.
                // Nothing is reported, and the guard is not released a second time.
                if (_transactionManager.CompleteWithFailure<OuterTaskErrored<CanvasTaskResult>>(transactionInfo) != null)
                {
                    try
                    {
                        // This mapping throws for error codes it does not list. onOuterError is
                        // then skipped, but the finally block still releases the guard.
                        CanvasTaskResult taskResult = GetTaskResult(transactionInfo, code);

                        onOuterError(taskResult);
                    }
                    finally
                    {
                        CompleteTaskGuard(transactionInfo.GuardHandle);
                    }
                }
            };
        }
        
        #endregion

        #endregion ICanvasServicePeripheral
    }
}
