/*
 * Runs the sending side of an m360 client: settings and commands arriving as observables become
 * calls on the static M360Tx API and on the managed presenter, and the resulting client status is
 * published as a stream. Settings and commands are handled one at a time on a command scheduler.
 * Native status callbacks and the events the command handlers raise are merged, mapped to client
 * events and folded on a separate event scheduler into a ClientStatus, which is then paired with
 * the previous one as a ClientStatusMessage. Each command handler reads the latest message to
 * decide whether its native call is allowed and pushes an event only when that call reports
 * success. Login builds a session request and blocks on the native callback through a private
 * transaction helper, retrying once when the receiver asks for authorization.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core;
using m360.net.client.status;
using m360.net.ipc.commands;
using m360.net.ipc.settings;
using m360.net.ipc.status;
using m360.net.messaging;
using m360.net.messaging.data;
using m360.net.messaging.error;
using m360.net.messaging.sender;
using m360.net.messaging.session;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using Size = m360.net.messaging.data.Size;
using CanvasErrorCode = Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Zalbera.Tests")]

namespace m360.net.client
{
    /// <summary>
    /// Owns the subscriptions, schedulers, presenter and native status hook it sets up in the
    /// constructor, and releases the subscriptions, presenter and status hook in Dispose.
    /// </summary>
    internal class M360Client : ComponentModel, IDisposable
    {
        private const string TAG = "m360.client";

        /// <summary>
        /// Raw codes from M360Tx.StatusChanged; only codes for which CanMapToClientEvent holds
        /// reach the status fold.
        /// </summary>
        private readonly Subject<M360Tx.StatusCodes> _m360EventFlow = new Subject<M360Tx.StatusCodes>();
        /// <summary>
        /// Events raised by the client itself: Loaded at the end of construction, and one event
        /// after each successful native call in OnMessageCommand.
        /// </summary>
        private readonly Subject<ClientEvent> _commandEventFlow = new Subject<ClientEvent>();

        /// <summary>
        /// Does nothing here; all setup happens in the constructor.
        /// </summary>
        protected override void EnsureLoaded()
        {
        }

        /// <summary>
        /// Backed by a connected BehaviorSubject, so a new subscriber at once gets the current
        /// message, or ClientStatusMessage.Default before any event.
        /// </summary>
        public IObservable<ClientStatusMessage> StatusUpdate { get; }

        #region Fields

        /// <summary>
        /// Keeps the receiver's authorization challenge between logins: SendSessionRequest stores
        /// it from error data and Authorize turns the pincode into the request's Authorization
        /// value.
        /// </summary>
        private readonly PasscodeAuthorization _authorization = new PasscodeAuthorization();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly M360.Managed.M360ManagedPresenter _presenter = M360.Managed.M360ManagedPresenter.Create();
        /// <summary>
        /// Single-threaded queue shared by settings and commands, so OnMessageSettings and
        /// OnMessageCommand never run at the same time, and a blocking login holds back later
        /// commands.
        /// </summary>
        private readonly IScheduler _commandScheduler = new EventLoopScheduler();
        /// <summary>
        /// A second single-threaded queue, so status folding keeps running while a command blocks
        /// the command scheduler.
        /// </summary>
        private readonly IScheduler _eventScheduler = new EventLoopScheduler();

        #endregion

        #region Constructor
        public M360Client(IObservable<ClientSettingsMessage> settings, IObservable<ClientCommand> commands)
            : base("M360Client")
        {
            // ObserveOn serializes both sources, DistinctUntilChanged drops an event equal to the
            // one just before it (two Playing events in a row fold once), and Scan applies each
            // event to the running status, starting from ClientStatus.Initial.
            var clientStatusFlow = _commandEventFlow
                .Merge(_m360EventFlow
                    .Where((status) => status.CanMapToClientEvent())
                    .Select((status) => status.ToClientEvent()))
                .ObserveOn(_eventScheduler)
                .DistinctUntilChanged()
                .Scan(ClientStatus.Initial,
                    (current, e) => current.Update(e))
                .Multicast(new BehaviorSubject<ClientStatus>(ClientStatus.Initial));

            // Connecting now starts the fold before anyone subscribes, so the Loaded event raised
            // at the end of the constructor is kept as the current status.
            clientStatusFlow.Connect();

            // Distinct drops any status value already seen before, by the type's equality; each
            // new message is built from the previous message's To and the new status, so handlers
            // read the latest state as status.To.
            var clientEventFlow = clientStatusFlow
                .ObserveOn(_eventScheduler)
                .Distinct()
                .Scan(ClientStatusMessage.Default,
                    (current, @new) => new ClientStatusMessage(current.To, @new))
                .Multicast(new BehaviorSubject<ClientStatusMessage>(ClientStatusMessage.Default));

            clientEventFlow.Connect();
            StatusUpdate = clientEventFlow;

            // Because StatusUpdate always holds a value, WithLatestFrom pairs every settings
            // message with the current status instead of dropping it.
            _disposables.Add(
                settings.ObserveOn(_commandScheduler)
                    .WithLatestFrom(StatusUpdate, (setting, status) => new { Settings = setting, Status = status })
                    .Subscribe(message => OnMessageSettings(message.Settings, message.Status), OnMessageCommandError,
                        OnMessageCommandComplete)
            );
            // CombineLatest emits only after settings has produced a value, so a command arriving
            // before the first settings message is dropped by WithLatestFrom; a later command uses
            // the newest settings and status.
            _disposables.Add(
                commands.ObserveOn(_commandScheduler)
                    .WithLatestFrom(settings.CombineLatest(clientEventFlow, (setting, status) => new { Settings = setting, Status = status }),
                        (command, update) => new { Command = command, update.Settings, update.Status })
                    .Subscribe(
                        (message) => OnMessageCommand(message.Command, message.Settings, message.Status),
                        OnMessageCommandError, OnMessageCommandComplete)
            );

            // Native callbacks are attached only after both pipelines are connected, so a status
            // change arriving now goes into a live fold.
            M360Tx.StatusChanged += M360TxOnStatusChanged;
            M360Tx.TransportCommandRequested += OnTransportCommandRequested;

            _commandEventFlow.OnNext(ClientEvent.Loaded);
        }

        public void Dispose()
        {
            M360Tx.StatusChanged -= M360TxOnStatusChanged;
            _disposables?.Dispose();
            _presenter?.Dispose();
        }

        /// <summary>
        /// Only the status code is forwarded; the data pointer is ignored, and ObserveOn moves the
        /// code off the native callback's thread.
        /// </summary>
        private void M360TxOnStatusChanged(M360Tx.StatusCodes status, IntPtr data) => _m360EventFlow.OnNext(status);
        #endregion

        #region Methods

        /// <summary>
        /// Each transport command request from the native side is logged and answered with
        /// RuntimeError and an empty message; no command is carried out.
        /// </summary>
        private void OnTransportCommandRequested(M360Tx.RequestTransaction<TransportCommandRequest, TransportCommandResponse> transaction)
        {
            var cmd = transaction.Request.Command;
            Logger.Log.Warn(TAG, $"OnTransportCommandRequested  {cmd}");
            transaction.Error(ErrorCodes.RuntimeError, "");
        }

        /// <summary>
        /// Runs for each settings message and again before each start, so the native video
        /// properties and the presenter follow the latest settings.
        /// </summary>
        private void OnMessageSettings(ClientSettingsMessage settings, ClientStatusMessage status)
        {
            Logger.Log.Warn(TAG, $"settings= {settings.To}  status= {status.To}");
            M360Tx.DeviceId = settings.To.DeviceId;
            M360Tx.SetVideoProperties(settings.To.Fps, settings.To.Width, settings.To.Height, settings.To.Bitrate,
                settings.To.KeyInterval, settings.To.BufferMode);
            M360Tx.Display(settings.To.DisplayId);

            // FromArgb reads the int as a packed ARGB value, and GetHue yields degrees from 0 to
            // 360.
            Color c = Color.FromArgb(settings.To.ClientColor);
            // The presenter's frame interval is one frame period, e.g. Fps 30 gives 1/30 s, about
            // 33.3 ms.
            _presenter.Settings(TimeSpan.FromSeconds(1d / settings.To.Fps), (int)settings.To.Width, (int)settings.To.Height,
                c.GetHue());
        }

        /// <summary>
        /// Processes a command received over IPC from the main program and performs it.
        /// </summary>
        private void OnMessageCommand(ClientCommand command, ClientSettingsMessage settings, ClientStatusMessage status)
        {
            Logger.Log.Info(TAG, $"OnMessageCommand "+command.Command);

            // Matched on the command's runtime type; a failed native result raises no event, so
            // the status stays as it was and the next command sees the same state.
            switch (command)
            {
                case InitializeClientCommand _:
                {
                    // Initialize only from the closed state; a second initialize just logs a
                    // warning.
                    if (status.To.IsClosed)
                    {
                        int result = M360Tx.Initialize();
                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Initialized);
                        }
                    }
                    else
                    {
                        Logger.Log.Warn(TAG, "initialize.complete  result= Already Initialized");
                    }

                    break;
                }
                case ShutdownClientCommand _:
                {
                    if (status.To.IsInitialized)
                    {
                        int result = M360Tx.Close();
                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Closed);
                        }
                    }
                    else
                    {
                        Logger.Log.Warn(TAG, "close.complete  result= Already Closed");
                    }

                    break;
                }
                case ConnectClientCommand connect:
                {
                    // Connect requires only the initialized state; a successful result raises
                    // Connected.
                    if (status.To.IsInitialized)
                    {
                        Logger.Log.Highlight(TAG, "connect  address= " + connect.Address);
                        var result = M360Tx.Connect(connect.Address, connect.Pincode, connect.Display);
                        Logger.Log.Highlight(TAG, $"connect.complete  address= {connect.Address}  =>  result= {result}");

                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Connected);
                        }
                    }
                    else
                    {
                        Logger.Log.Error(TAG, "connect.error  result= Not Initialized");
                    }

                    break;
                }
                case LoginClientCommand login:
                {
                    // The session request runs synchronously on the command scheduler, so later
                    // commands wait until the response arrives or the task timeout passes (31.5
                    // s).
                    if (status.To.IsInitialized)
                    {
                        Logger.Log.Info(TAG, "login");

                        try
                        {
                            var response = SendSessionRequest(login);
                            // Execute only logs a timeout and does not throw, so a timed-out
                            // request returns with Response unset and takes this branch.
                            if (response != null)
                            {
                                Logger.Log.Info(TAG, $"login.complete  =>  result= {response}");
                                _commandEventFlow.OnNext(ClientEvent.LoggedIn);
                            }
                            else
                            {
                                Logger.Log.Error(TAG, "login.error  result= Null");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log.Error(TAG, "m360.login  EXCEPTION  {0}", e);
                        }
                    }
                    else
                    {
                        Logger.Log.Error(TAG, "login.error  result= Not Connected");
                    }

                    break;
                }
                case DisconnectClientCommand _:
                {
                    // Disconnect only while connected; otherwise a warning is logged and no native
                    // call is made.
                    if (status.To.IsConnected)
                    {
                        Logger.Log.Highlight(TAG, "disconnect");
                        var result = M360Tx.Disconnect();
                        Logger.Log.Highlight(TAG, $"disconnect.complete  result= {result}");
                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Disconnected);
                        }
                    }
                    else
                    {
                        Logger.Log.Warn(TAG, "disconnect.complete  result= Not Connected");
                    }

                    break;
                }
                case StartClientCommand play:
                {
                    // Settings are applied again before starting so the stream uses the current
                    // video properties; audio is muted, and the presenter starts only after the
                    // native start succeeds.
                    if (status.To.IsInitialized && status.To.Streaming != StreamingStatus.Playing)
                    {
                        OnMessageSettings(settings, status);
                        M360Tx.Mute(true);
                        Logger.Log.Highlight(TAG, "play  address= " + play.Address);
                        var result = M360Tx.StartVideo(play.Address, play.Pincode, play.Display);
                        Logger.Log.Highlight(TAG, $"play.complete  address= {play.Address}  =>  result= {result}");
                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Playing);
                            _presenter.Start();
                        }
                    }
                    else
                    {
                        Logger.Log.Warn(TAG, "play.error  result= " + (status.To.IsInitialized ? "Already Playing" : "Not Initialized"));
                    }

                    break;
                }
                case StopClientCommand _:
                {
                    // The presenter is stopped even when the native stop fails, but Stopped is
                    // raised only on success.
                    if (status.To.IsInitialized && status.To.Streaming != StreamingStatus.Stopped)
                    {
                        Logger.Log.Highlight(TAG, "stop");
                        var result = M360Tx.StopVideo();
                        Logger.Log.Highlight(TAG, $"stop.complete  result= {result}");
                        if (M360Tx.IsSuccessful(result))
                        {
                            _commandEventFlow.OnNext(ClientEvent.Stopped);
                        }
                        _presenter.Stop();
                    }
                    else
                    {
                        Logger.Log.Warn(TAG, "stop.complete  result= " + (status.To.IsInitialized ? "Already Stopped" : "Not Initialized"));
                    }

                    break;
                }

                // Command types not listed above are ignored.
                default:
                {
                    return;
                }
            }
        }

        /// <summary>
        /// With no stored challenge and a non-blank pincode, a first attempt is made; if it throws
        /// an authorization exception, its challenge is stored so that the second attempt's
        /// Authorize can answer it. With a blank pincode or a stored challenge, only one attempt is
        /// made.
        /// </summary>
        private SessionConnectResponse SendSessionRequest(LoginClientCommand cmd)
        {
            if (_authorization.Required == null && !string.IsNullOrWhiteSpace(cmd.Pincode))
            {
                try
                {
                    return SendSessionRequestInternal(cmd);
                }
                catch (TaskException<AuthorizationRequired> ex)
                {
                    _authorization.Required = ex.Supplemental;
                }
            }

            try
            {
                // The second or only attempt; on another authorization failure the new challenge
                // is stored for the next login and the exception goes back to the login handler.
                return SendSessionRequestInternal(cmd);
            }
            catch (TaskException<AuthorizationRequired> ex)
            {
                Logger.Log.Error(TAG, "m360client.session-request  AUTHORIZATION ERROR  {1}", cmd.Pincode, ex);
                _authorization.Required = ex.Supplemental;
                throw;
            }
        }
        
        /// <summary>
        /// Builds the session request from the command's system information and the stored
        /// authorization, then sends it through M360Tx.SendSession and waits for the reply.
        /// </summary>
        private SessionConnectResponse SendSessionRequestInternal(LoginClientCommand cmd)
        {
            var request = new SessionConnectRequest()
            {
                Protocol = cmd.SysInfo.ProtocolVersion,
                Timestamp = DateTime.Now.ToString("O"),
                Authorization = _authorization.Authorize(cmd.Pincode),
                Useragent = cmd.SysInfo.UserAgent,
                Username = cmd.UserName,
                Version = cmd.BuildVersion,
                Device = new SenderDeviceInfo()
                {
                    Platform = M360Tx.Platform.Windows,
                    OS = cmd.SysInfo.OS.ProductString,
                    Version = cmd.SysInfo.OS.VersionString,
                    Manufacturer = cmd.SysInfo.Computer.Manufacturer,
                    Model = cmd.SysInfo.Computer.Model,
                    Language = cmd.SysInfo.Language,
                    Hostname = cmd.SysInfo.Hostname
                },
                Network = Network.Default,
                Properties = new SenderProperties()
                {
                    Video = new SenderVideo()
                    {
                        Sources = VideoSources(cmd)
                    }
                }
            };

            // Blocks this thread until the native callback records a result or
            // DefaultMessageTaskTimeout passes; receiver errors come back as TaskException.
            var transaction = MessageTaskTransaction<SessionConnectRequest, SessionConnectResponse>
                .Execute(request, M360Tx.SendSession, DefaultMessageTaskTimeout);
            Logger.Log.Highlight(TAG,
                "m360client.session-request  COMPLETE  elapsed= {0}\r\n\trequest= {1}\r\n\tresponse= {2}", transaction.Time,
                request, transaction.Response);

            // Applies the response's side effects before returning it to the caller.
            OnSessionResponse(transaction.Request, transaction.Response);

            return transaction.Response;
        }

        /// <summary>
        /// When the receiver reports a screen with positive width and height, the maximum video
        /// resolution is set through WorkQueue; any exception here is swallowed, including one from
        /// a null response after a timeout, so it never fails the login.
        /// </summary>
        private void OnSessionResponse(SessionConnectRequest request, SessionConnectResponse response)
        {
            Logger.Log.Debug(TAG, @"m360client.session-request  request= {0}  response= {1}", request, response);
            try
            {
                Size screen = response.Properties.Resolution.Screen;
                if (screen.Width > 0 && screen.Height > 0)
                {
                    WorkQueue.Queue(new Action<Size>(r => M360Tx.VideoMaxResolution(r)), screen);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps each reported video source to the sender form; the int casts drop fractions, e.g. a
        /// DPI of 96.5 becomes 96.
        /// </summary>
        private SenderVideoSource[] VideoSources(LoginClientCommand cmd)
        {
            return cmd.SysInfo.VideoSources.ToList()
                .Select(source => new SenderVideoSource()
                {
                    Id = source.Id,
                    Name = source.Name,
                    IsPrimary = source.IsPrimary,
                    IsVirtual = source.IsVirtual,
                    Resolution = new Size()
                    {
                        Width = (int)source.Resolution.Width,
                        Height = (int)source.Resolution.Height
                    },
                    AspectRatio = new Size()
                    {
                        Width = (int)source.AspectRatio.Width,
                        Height = (int)source.AspectRatio.Height
                    },
                    Dpi = new Size()
                    {
                        Width = (int)source.Dpi.Width,
                        Height = (int)source.Dpi.Height
                    }
                })
                .ToArray();
        }

        /// <summary>
        /// Errors and completion of the settings and command streams are accepted and ignored here.
        /// </summary>
        private void OnMessageCommandError(Exception e)
        {
        }

        private void OnMessageCommandComplete()
        {
        }

        #endregion

        private static readonly TimeSpan DefaultMessageTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// 30 s plus a 1.5 s margin gives 31.5 s as the wait for a session reply.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTaskTimeout = DefaultMessageTimeout + TimeSpan.FromSeconds(1.5);

        /// <summary>
        /// Wraps a callback-style native call as a blocking transaction: construction invokes the
        /// call at once, and each callback records its outcome and sets State inside a using block
        /// on the transaction.
        /// </summary>
        private class MessageTaskTransaction<TRequest, TResponse> : TaskTransactionBase
        {
            /// <summary>
            /// Matches a call that takes a request plus completion and error callbacks, as
            /// M360Tx.SendSession is used here.
            /// </summary>
            public delegate void Method(TRequest request, Action<TRequest, TResponse> onComplete,
                Action<TRequest, ErrorCodes, string, object> onError);

            private readonly Method _method;

            public TRequest Request { get; private set; }

            public TResponse Response { get; private set; }

            public ErrorCodes ErrorCode { get; private set; }

            public string ErrorMessage { get; private set; }

            public object ErrorData { get; private set; }

            private static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method)
            {
                return new MessageTaskTransaction<TRequest, TResponse>(request, method);
            }
            
            public static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method, TimeSpan timeout)
            {
                var transaction = Execute(request, method);
                // If no signal arrives within the timeout, the state is forced to Timeout.
                if (!transaction.Signal.WaitOne(timeout))
                {
                    transaction.State = Status.Timeout;
                }
                // Receiver errors become exceptions: AuthorizationRequired gives "Incorrect
                // passcode" and AuthorizationNeeded gives "Passcode required", both carrying the
                // challenge data; any other code gives a ProtocolError carrying the raw error
                // data.
                if (transaction.IsErrored)
                {
                    switch (transaction.ErrorCode)
                    {
                        case ErrorCodes.AuthorizationRequired:
                        {
                            Logger.Log.Error(TAG, "m360client.message  AUTHORIZATION FAILED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                                request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
                            throw new TaskException<AuthorizationRequired>(CanvasErrorCode.AuthorizationRequired, "Incorrect passcode", transaction.ToErrorData<AuthorizationRequired>());
                        }
                        case ErrorCodes.AuthorizationNeeded:
                        {
                            Logger.Log.Error(TAG, "m360client.message  NOT AUTHORIZED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                                request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
                            throw new TaskException<AuthorizationRequired>(CanvasErrorCode.AuthorizationNeeded, "Passcode required", transaction.ToErrorData<AuthorizationRequired>());
                        }
                    }

                    Logger.Log.Error(TAG, "m360client.message  ERROR  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
                        request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
                    throw new TaskException<object>(CanvasErrorCode.ProtocolError, string.Format("Receiver errored on the request (code= {0} message {1})", transaction.ErrorCode, transaction.ErrorMessage), transaction.ErrorData);
                }

                // A timeout is only logged; the caller gets the transaction with Response unset.
                if (transaction.IsTimedOut)
                {
                    Logger.Log.Error(TAG, "m360client.message  TIMED_OUT  elapsed= {1}  request= {0}", request, transaction.Time);
                }

                return transaction;
            }

            /// <summary>
            /// Returns null when ErrorData is missing or of another type.
            /// </summary>
            public T ToErrorData<T>() where T : class
            {
                return ErrorData as T;
            }

            private MessageTaskTransaction(TRequest request, Method method)
            {
                Request = request;
                _method = method;
                // Running the call from the constructor means a callback fired during Invoke
                // records its result before Execute starts waiting.
                Run();
            }

            private void Run()
            {
                _method.Invoke(Request, OnCompleted, OnErrored);
            }

            private void OnCompleted(TRequest request, TResponse response)
            {
                using (this)
                {
                    Response = response;
                    State = Status.Complete;
                }
            }

            private void OnErrored(TRequest request, ErrorCodes code, string message, object data)
            {
                using (this)
                {
                    ErrorCode = code;
                    ErrorMessage = message;
                    ErrorData = data;
                    // An InitializationError code is recorded with the Timeout state rather than
                    // Error.
                    State = code == ErrorCodes.InitializationError ? Status.Timeout : Status.Error;
                }
            }
        }
    }
}
