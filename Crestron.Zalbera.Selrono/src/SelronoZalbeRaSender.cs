/*
 * Adapts a native screen-sending API, reached through the static M360Tx class and the provider's
 * Implementer, to the ZalbeRaSender base class. Its task overrides (initialize, discover, query,
 * login, play, pause, stop, audio, logging) become native calls wrapped in status bookkeeping for
 * service, connection, login and streaming state. Login connects, then sends a session request
 * through MessageTaskTransaction, which blocks until the native callback answers and turns remote
 * errors into TaskException. The handle from the session response starts HeartbeatMonitor, and
 * connection or service changes stop it. Native events are pushed onto the base WorkQueue to
 * update state, except that a play failure raised while starting is cached at once so PlayTask can
 * turn a nominal success into a failure.
 */
namespace Crestron.Zalbera.Selrono
{
    using m360.net;
    using m360.net.messaging;
    using m360.net.messaging.data;
    using m360.net.messaging.error;
    using m360.net.messaging.receiver;
    using m360.net.messaging.sender;
    using m360.net.messaging.session;
    using Crestron.Zalbera.Common.Impl.Logger;
    using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
    using Crestron.Zalbera.Common.Interfaces.Canvas;
    using Crestron.Zalbera.Presentation.Core;
    using Crestron.Zalbera.Presentation.Core.Enums;
    using Crestron.Zalbera.Presentation.Core.Interfaces;
    using Crestron.Zalbera.Presentation.Core.Utilities;
    using Crestron.Zalbera.Sender;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Holds per-session state (session handle, native mute cache, cached play-event failure, audio
    /// streaming status) that is shared between the task methods and native callbacks arriving on
    /// other threads. _isMutedSync, _playSync and _playTaskLock guard the parts touched from more
    /// than one path.
    /// </summary>
    public class SelronoZalbeRaSender : ZalbeRaSender
    {
        #region Classes

        /// <summary>
        /// Fixed snapshot of one native device entry, exposed as a receiver endpoint. Capabilities
        /// are computed once from the entry's product value, so a change on the device is seen only
        /// when a new query or discovery builds a new instance.
        /// </summary>
        private class SelronoZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint
        {
            private readonly SelronoZalbeRaSender _service;
            private readonly M360Tx.DeviceEntry _device;
            private readonly string _name;
            private readonly string _product;
            private readonly string _macAddress;
            private readonly ReceiverCapabilityFlags _capabilities;

            internal SelronoZalbeRaReceiverEndpoint(SelronoZalbeRaSender service, M360Tx.DeviceEntry device)
            {
                this._service = service;
                this._device = device;
                this._capabilities = device.Product.ToReceiverCapabilities();
                // An empty or whitespace product name falls back to a fixed default string, so
                // Product is never blank.
                this._product = string.IsNullOrWhiteSpace(device.ProductName) ? "Crestron Electronics, Inc." : device.ProductName;
                // The raw device name is split by the shared parser into a MAC address and a
                // hostname. Both readonly fields get their values only through these out
                // parameters.
                SelronoExtensions.ParseDeviceName(this._device.Name, out this._macAddress, out this._name);
            }

            #region Implementation of IZalbeRaReceivrEndpoint

            public IZalbeRaSender Service
            {
                get { return this._service; }
            }

            public string Vendor
            {
                // Taken from the sender's library information rather than from the device, so
                // every endpoint made by one sender reports the same vendor.
                get { return this._service.Library.Manufacturer; }
            }

            public string Product
            {
                get { return this._product; }
            }

            public string Version
            {
                get { return this._device.Version; }
            }

            public string Hostname
            {
                get { return this._name; }
            }

            public string Address
            {
                get { return this._device.Address; }
            }

            public string MacAddress
            {
                get { return this._macAddress; }
            }

            public string Code
            {
                get { return string.Empty; }
            }

            public bool IsLoginRequired
            {
                get { return this._capabilities.IsPasswordRequired(); }
            }

            public bool IsDiscovered
            {
                // Reported as true even for endpoints that QueryTask builds from a typed address
                // rather than from discovery.
                get { return true; }
            }

            public bool IsAudioVolumeSupported
            {
                get { return this._capabilities.IsAudioVolumeSupported(); }
            }

            public bool IsQuadLayoutSupported
            {
                get { return this._capabilities.IsQuadViewSupported(); }
            }

            public bool IsRemoteViewSupported
            {
                get { return this._capabilities.IsRemoteViewSupported(); }
            }

            public bool IsProjectionLocked
            {
                get { return this._capabilities.IsProjectionLocked(); }
            }

            public bool IsCanvasSupported
            {
                get { return this._capabilities.IsCanvasSupported(); }
            }

            public bool IsWirelessConferencingSupported
            {
                get { return this._capabilities.IsWirelessConferenceSupported(); }
            }

            public bool IsAutoPresentDisabled
            {
                get { return this._capabilities.IsAutoPresentDisabled(); }
            }

            public bool IsRemoteAudioMuteSupported
            {
                get { return this._capabilities.IsAudioMuteSupported(); }
            }

            public bool IsPersisted
            {
                get { return false; }
            }

            /// <summary>
            /// Starts at DateTime.MinValue until set; ToString prints it only when it is later than
            /// 40 years before today.
            /// </summary>
            public DateTime LastConnected { get; set; }

            #endregion

            #region Overrides of Object

            public override string ToString()
            {
                var buffer = new StringBuilder();
                // The same first variable is passed by reference to every chained Append call, so
                // whatever the extension records in it carries from one field to the next.
                var first = false;

                buffer.AppendFormat("Endpoint.{0}", this._service.Library.Technology).Append("[")
                    .Append(Hostname, ref first)
                    .Append(Address, ref first)
                    .Append(MacAddress, ref first)
                    .Append(Code, ref first)
                    .Append(Vendor, ref first)
                    .Append(Product, ref first)
                    .Append(Version, ref first)
                    .Append(IsLoginRequired ? "login-required" : string.Empty, ref first)
                    .Append(this.IsDiscovered ? "discovered" : string.Empty, ref first)
                    .Append(this.IsAudioVolumeSupported ? "volume-supported" : string.Empty, ref first)
                    .Append(this.IsRemoteAudioMuteSupported ? "mute-supported" : string.Empty, ref first)
                    .Append(this.IsQuadLayoutSupported ? "quad-view-supported" : string.Empty, ref first)
                    .Append(this.LastConnected > DateTime.Today.AddYears(-40) ? this.LastConnected.ToString("s") : string.Empty, ref first)
                    .Append(string.Format("{0}", this._capabilities), ref first)
                    .Append("]");

                return buffer.ToString();
            }

            #endregion
        }

        /// <summary>
        /// Turns one callback-based native request into a blocking call. The constructor starts the
        /// request at once, and the completion or error callback writes Response or the error
        /// fields and a final State. Both callbacks wrap their writes in using(this), so the
        /// transaction is disposed right after that state is written. Execute waits on Signal for
        /// the result.
        /// </summary>
        private class MessageTaskTransaction<TRequest, TResponse> : TaskTransactionBase
        {
            /// <summary>
            /// Matches the shape of M360Tx.SendMute, SendVolume and SendSession, which are passed
            /// as method groups. The method must call exactly one of the two callbacks for the
            /// transaction to reach a final state.
            /// </summary>
            public delegate void Method(TRequest request, Action<TRequest, TResponse> onComplete, Action<TRequest, ErrorCodes, string, object> onError);

            private readonly MessageTaskTransaction<TRequest, TResponse>.Method _method;

            /// <summary>
            /// Building the transaction also starts the request, because the constructor calls Run.
            /// </summary>
            private static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method)
            {
                return new MessageTaskTransaction<TRequest, TResponse>(request, method);
            }

            /// <summary>
            /// Waits up to timeout; if Signal isn't set by then, the state becomes TimedOut. The
            /// error case is checked before the timeout case, and each throws. So the transaction
            /// is returned only when neither applies, and callers still check IsComplete
            /// themselves.
            /// </summary>
            public static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method, TimeSpan timeout)
            {
                var transaction = Execute(request, method);

                if (!transaction.Signal.WaitOne(timeout))
                {
                    transaction.State = Status.TimedOut;
                }

                if (transaction.IsErrored)
                {
                    // The native code is cast by its numeric value into the canvas ErrorCode enum.
                    // A number with no matching member there becomes Unknown, so the exception
                    // always carries a defined code.
                    var code = (Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode)transaction.ErrorCode;

                    if (!Enum.IsDefined(typeof(Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode), code))
                    {
                        code = Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode.Unknown;
                    }

                    // The two authorization failures are mapped on their own. They carry
                    // AuthorizationRequired data, which lets SendSessionRequest and LoginTask
                    // catch them by exception type: AuthorizationFailed becomes "Incorrect
                    // passcode" and Unauthorized becomes PasscodeRequired.
                    switch (transaction.ErrorCode)
                    {
                        case ErrorCodes.AuthorizationFailed:
                            Log.Error(Tag, "task.message  AUTHORIZATION FAILED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
                            throw new TaskException<AuthorizationRequired>(Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode.AuthorizationFailed, "Incorrect passcode", transaction.ToErrorData<AuthorizationRequired>());
                        case ErrorCodes.Unauthorized:
                            Log.Error(Tag, "task.message  NOT AUTHORIZED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}", request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
                            throw new TaskException<AuthorizationRequired>(Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode.PasscodeRequired, "Passcode required", transaction.ToErrorData<AuthorizationRequired>());
                    }

                    // Any other remote error is thrown with the mapped code, both codes in the
                    // message, and the raw error data as an untyped object.
                    Log.Error(Tag, "task.message  ERROR  elapsed= {3}  error code= {4} {1}  error message= {2}  request= {0}", request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time, code);
                    throw new TaskException<object>(code, string.Format("Remote error on the request (code= {2} {0} message {1})", transaction.ErrorCode, transaction.ErrorMessage, code), transaction.ErrorData);
                }

                // Reached either when the wait expired or when OnErrored got OperationTimedOut. On
                // a plain wait expiry, ErrorCode keeps its default value and ErrorMessage is null
                // in the text.
                if (transaction.IsTimedOut)
                {
                    Log.Error(Tag, "task.message  TIMED_OUT  elapsed= {1}  request= {0}", request, transaction.Time);
                    throw new TaskException(Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode.TimedOut, string.Format("Failed to get a response from the receiver (code= {0} message {1})", transaction.ErrorCode, transaction.ErrorMessage));
                }

                return transaction;
            }

            public TRequest Request { get; private set; }
            public TResponse Response { get; private set; }
            public ErrorCodes ErrorCode { get; private set; }
            public string ErrorMessage { get; private set; }
            public object ErrorData { get; private set; }

            public T ToErrorData<T>() where T : class
            {
                // Returns null when there is no error data or it isn't of type T.
                return this.ErrorData as T;
            }

            private MessageTaskTransaction(TRequest request, MessageTaskTransaction<TRequest, TResponse>.Method method)
            {
                this.Request = request;
                this._method = method;
                // The native method may call back before the constructor returns, so Request and
                // _method are assigned before Run starts the request.
                this.Run();
            }

            private void Run()
            {
                // The two private handlers are passed as the completion and error callbacks, so
                // the native layer writes straight into this instance.
                this._method(this.Request, OnCompleted, OnErrored);
            }

            private void OnCompleted(TRequest request, TResponse response)
            {
                using(this)
                {
                    this.Response = response;
                    this.State = Status.Completed;
                }
            }

            private void OnErrored(TRequest request, ErrorCodes code, string message, object data)
            {
                using(this)
                {
                    this.ErrorCode = code;
                    this.ErrorMessage = message;
                    this.ErrorData = data;
                    // OperationTimedOut from the native layer is recorded as TimedOut rather than
                    // Errored. Execute then reports it as a TimedOut TaskException instead of a
                    // remote error with a mapped code.
                    this.State = code == ErrorCodes.OperationTimedOut ? Status.TimedOut : Status.Errored;
                }
            }
        }

        /// <summary>
        /// Sends periodic session heartbeats bound to one session handle, with at most one request
        /// in flight. _activeSequence holds the sequence of the outstanding heartbeat, or 0 when
        /// there is none, and _sync guards the handle, counters and timer. The payload carries the
        /// send time from Time.Elapsed. The response is parsed back from its Payload, which gives
        /// the round trip passed to the handler.
        /// </summary>
        private class HeartbeatMonitor
        {
            private readonly Action<long, TimeSpan> _handler;
            private readonly object _sync = new object();
            private Timer _timer;
            private long _handle;
            /// <summary>
            /// Never reset by Start or Stop, so sequence numbers keep rising across sessions. The
            /// value 0 is reserved to mean no heartbeat in flight.
            /// </summary>
            private long _sequence;
            private long _activeSequence;

            public HeartbeatMonitor(TimeSpan interval, Action<long, TimeSpan> handler)
            {
                // Read only when Start creates the timer, so a later change affects only the next
                // Start.
                this.Interval = interval;
                this._handler = handler;
            }

            public TimeSpan Interval { get; set; }

            private TimeSpan Now
            {
                get { return Time.Elapsed; }
            }

            /// <summary>
            /// The first heartbeat goes out at once, then one every Interval.
            /// </summary>
            public void Start(long handle)
            {
                lock (this._sync)
                {
                    // Any previous timer is disposed, so a second Start for a new handle replaces
                    // the old schedule. Clearing _activeSequence lets the first heartbeat for the
                    // new handle go out even if an old one never got an answer.
                    this._timer?.Dispose();
                    this._handle = handle;
                    this._activeSequence = 0L;
                    this._timer = new Timer(_ => Send(), null, TimeSpan.Zero, this.Interval);
                }
            }

            public void Stop()
            {
                lock (this._sync)
                {
                    // With the handle back at 0, any response still arriving for the old session
                    // fails the handle checks and is dropped.
                    this._timer?.Dispose();
                    this._timer = null;
                    this._handle = 0L;
                    this._activeSequence = 0L;
                }
            }

            private void Send()
            {
                // The request is built under the lock but sent after the lock is released, so the
                // native send never holds _sync.
                var request = default(SessionHeartbeatRequest);

                lock (this._sync)
                {
                    // This tick is skipped while the previous heartbeat is unanswered. Only a
                    // matching response, a failure callback, Start or Stop clears _activeSequence,
                    // so a receiver that never answers stops all later heartbeats until one of
                    // those happens.
                    if (this._activeSequence != 0L)
                    {
                        Log.Info(Tag, "heartbeat  ACTIVE REQUEST  handle= 0x{0:x8}  sequence= {1}", this._handle, this._activeSequence);
                        return;
                    }
                    var sequence = ++this._sequence;

                    // If the counter ever lands on 0, it is moved on once more so that 0 keeps
                    // meaning "none".
                    if (sequence == 0L)
                    {
                        sequence = ++this._sequence;
                    }
                    request = new SessionHeartbeatRequest
                    {
                        Handle = this._handle,
                        Sequence = sequence,
                        Payload = Now.ToString()
                    };
                    // Recorded while still under the lock, so a timer tick that fires before the
                    // send completes sees a heartbeat in flight and skips.
                    this._activeSequence = request.Sequence;
                }
                M360Tx.SendHeartbeat(request, (req, resp) =>
                {
                    // A quick pre-filter that drops responses for another handle or after Stop.
                    // OnHeartbeatResponse repeats these checks under the lock.
                    if (resp.Handle == this._handle && this._handle != 0L)
                    {
                        this.OnHeartbeatResponse(req, resp);
                    }
                }, (req, code, message, data) => this.OnHeartbeatFailed(req, code, message));
            }

            /// <summary>
            /// Accepts a response only if its handle is the current non-zero handle and its
            /// sequence is the one in flight. Otherwise it logs the mismatch and returns, leaving
            /// _activeSequence as it is.
            /// </summary>
            private void OnHeartbeatResponse(SessionHeartbeatRequest request, SessionHeartbeatResponse response)
            {
                lock (this._sync)
                {
                    if (response.Handle != this._handle)
                    {
                        Log.Error(Tag, "heartbeat  WRONG HANDLE  received= 0x{0:x8}  expected= 0x{1:x8}", response.Handle, this._handle);
                        return;
                    }
                    if (this._handle == 0L)
                    {
                        Log.Error(Tag, "heartbeat  INVALID HANDLE  handle= 0x{0:x8}", this._handle);
                        return;
                    }
                    if (response.Sequence != this._activeSequence)
                    {
                        Log.Error(Tag, "heartbeat  WRONG SEQUENCE  received= {0}  expected= {1}", response.Sequence, this._activeSequence);
                        return;
                    }
                    if (this._activeSequence == 0L)
                    {
                        Log.Error(Tag, "heartbeat  INVALID SEQUENCE  sequence= {0}", this._activeSequence);
                        return;
                    }
                    // Clearing the in-flight marker lets the next timer tick send a new heartbeat.
                    this._activeSequence = 0L;
                }

                var now = Now;
                // The start time is read back from the response's payload. For example, if the
                // payload parses to 00:01:30 and Now is 00:01:30.25, elapsed is 250 ms.
                var start = TimeSpan.Parse(response.Payload);
                var elapsed = now - start;

                Log.Debug(Tag, "heartbeat  handle= 0x{0:x8}  sequence= {1}  elapsed= {2}", response.Handle, response.Sequence, elapsed);
                // Runs after the lock is released. The sender's handler forwards the sequence and
                // time to RaiseResponseTime.
                this._handler(response.Sequence, elapsed);
            }

            /// <summary>
            /// A failed heartbeat clears the in-flight marker so the next tick retries. The elapsed
            /// time is only logged and the handler isn't called, so failures produce no
            /// response-time report.
            /// </summary>
            private void OnHeartbeatFailed(SessionHeartbeatRequest request, ErrorCodes code, string message)
            {
                lock (this._sync)
                {
                    this._activeSequence = 0L;

                    var now = Now;
                    var start = TimeSpan.Parse(request.Payload);
                    var elapsed = now - start;

                    Log.Info(Tag, "task.session-heartbeat  ERROR  request= {0}  error code= {1}  error message= {2}  elapsed= {3}", request, code, message, elapsed);
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Subfolder under the base path that holds the native library. It is also the base name of
        /// the native log file, giving "m360.log".
        /// </summary>
        public static string Folder
        {
            get { return "m360"; }
        }
        private BitrateConverter _bitrateConverter;
        private const string Tag = "selrono";
        private readonly IEnumerable<VideoCodec> _videoCodecsSupported = new[] { VideoCodec.H264 };
        /// <summary>
        /// Also given to the native layer as M360Tx.MessageTimeout in InitializeDefaults.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// 1.5 s longer than the native message timeout, so the native layer normally reports its
        /// own OperationTimedOut before the blocking wait here gives up.
        /// </summary>
        private static readonly TimeSpan DefaultMessageTaskTimeout = DefaultMessageTimeout + TimeSpan.FromSeconds(1.5);
        private static readonly TimeSpan DefaultDiscoverWaitPeriod = TimeSpan.FromSeconds(4.5);
        /// <summary>
        /// Heartbeat period; the first heartbeat of each session goes out at once, then one every
        /// 90 s.
        /// </summary>
        private static readonly TimeSpan DefaultHeartbeatInterval = TimeSpan.FromSeconds(90);
        /// <summary>
        /// Its Required property keeps the AuthorizationRequired data from the last authorization
        /// error. It is cleared when the connection goes to disconnecting or disconnected, so each
        /// new connection starts without it.
        /// </summary>
        private readonly PasscodeAuthorization _authorization = new PasscodeAuthorization();
        private readonly HeartbeatMonitor _heartbeat;
        private readonly object _isMutedSync = new object();
        /// <summary>
        /// Mirrors the last state sent to the native Mute call, letting Mute skip calls that would
        /// change nothing.
        /// </summary>
        private bool _isMuted;
        private readonly object _playSync = new object();
        /// <summary>
        /// Zero means no play failure is cached. It is set only by a play-failed event while
        /// streaming is Starting.
        /// </summary>
        private M360Tx.StatusCodes _playEventResult;
        /// <summary>
        /// Session handle from the most recent session response; HeartbeatMonitor is started with
        /// it.
        /// </summary>
        private long _handle;
        private StreamingStatus _audioStreamingStatus;
        /// <summary>
        /// Serializes PlayTask calls, so concurrent play requests run one after another and later
        /// ones see Started and return early.
        /// </summary>
        private object _playTaskLock = new object();

        /// <summary>
        /// Create an object for interacting with an ZalbeRa service via this object.
        /// </summary>
        /// <param name="path">Base folder that holds the service library.</param>
        /// <param name="provider">Service provider object that implements and controls the library.</param>
        /// <param name="logMessageType">Type of logging to enable.</param>
        public SelronoZalbeRaSender(string path, SelronoProvider provider, Log.MessageType logMessageType)
            : base(Tag, LibraryInformation(path))
        {
            this.Provider = provider;
            this.LogMessageType = logMessageType;
            // The heartbeat sequence is passed on as an unsigned number, together with the
            // measured round trip.
            this._heartbeat = new HeartbeatMonitor(DefaultHeartbeatInterval, (s, t) => RaiseResponseTime((ulong)s, t));

            // Native log output is routed into the application log under this sender's tag.
            M360Tx.Logging.Error = s => Log.Error(Tag, s);
            M360Tx.Logging.Info = s => Log.Info(Tag, s);
            M360Tx.Logging.Debug = s => Log.Debug(Tag, s);
            M360Tx.DataProtection.Hash = M360Tx.DataProtection.Hash;
            // Values hashed for native log output use the shared DataProtectionExtensions hash.
            M360Tx.DataProtection.HashForLogs = DataProtectionExtensions.Instance.Hash;

            // These four native events are attached once per instance here. StatusChanged, by
            // contrast, is attached and detached by the initialize and close tasks.
            M360Tx.TransportCommandRequested += OnTransportCommandRequested;
            M360Tx.VolumeChanged += OnVolumeChanged;
            M360Tx.MuteChanged += OnMuteChanged;
            M360Tx.ProjectionStatusUpdate += OnProjectionStatus;
        }

        /// <summary>
        /// The native library is expected in the Folder subdirectory of the given base path.
        /// </summary>
        public static LibraryInformation LibraryInformation(string path)
        {
            return new LibraryInformation(Crestron.Zalbera.Presentation.Core.Utilities.LibraryInformation.TypeOfLibrary.ZalbeRa, "Selrono, Inc.", "Mirroring360",
                System.IO.Path.Combine(path, Folder), "M360TxAPI.dll", "ZalbeRa-v2");
        }

        public new BitrateConverter BitrateConverter
        {
            // Created lazily on first use. Because the property is declared new, code holding a
            // base-typed reference reaches the base member rather than this one.
            get { return this._bitrateConverter ?? (this._bitrateConverter = new BitrateConverter()); }
        }

        public static void SetLibraryInfo()
        {
            // Passes the LibraryInformation method group, so the base can build the information
            // for any path it chooses.
            ZalbeRaSender.SetLibraryInfo(LibraryInformation, Folder);
        }

        /// <summary>
        /// Type of logging, see Logging in Crestron.Zalbera.Common.Impl.Logger.Log
        /// </summary>
        public Log.MessageType LogMessageType { get; set; }

        /// <summary>
        /// Gets and sets the object that creates and controls the service implementing this library object.
        /// </summary>
        internal SelronoProvider Provider { get; set; }

        private StreamingStatus AudioStreamingStatus
        {
            get { return this._audioStreamingStatus; }
            // Logs each real transition; assigning the current value again is silent.
            set
            {
                if (this._audioStreamingStatus != value)
                {
                    Log.Warn(Tag, "audio.streaming  {0}  ==>  {1}", this._audioStreamingStatus, value);
                }
                this._audioStreamingStatus = value;
            }
        }

        /// <summary>
        /// Set by a network-disconnect event that stops active streaming. PlayTask reads it to spot
        /// an interrupted session, and play, pause, stop, disconnect and login clear it.
        /// </summary>
        private bool StreamingNetworkFailure { get; set; }

        /// <summary>
        /// Gets the codecs supported by this service.
        /// </summary>
        public override IEnumerable<VideoCodec> VideoCodecsSupported
        {
            get { return this._videoCodecsSupported; }
        }

        /// <summary>
        /// Reports a change whenever the name differs, but tells the native layer only while logged
        /// in. When logged out, the name reaches the receiver later in the session request's
        /// Username field.
        /// </summary>
        protected override bool UpdateUsername(string old, string @new)
        {
            var changed = !string.Equals(old, @new);

            if (this.IsLoggedIn && changed)
            {
                M360Tx.NotifyUsername(@new);
            }
            return changed;
        }

        protected override bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new)
        {
            // the screen position in the M360 service means something else
            return true;
        }

        protected override bool UpdateLatency(Latency old, Latency @new)
        {
            // not supported by the service
            return true;
        }

        protected override bool UpdateVideoCodec(VideoCodec old, VideoCodec @new)
        {
            // not supported by the service
            return true;
        }

        protected override bool UpdateVideoMaxFps(int old, int @new)
        {
            // Returns false without a native call when the value is unchanged, and also when the
            // native call fails.
            return old != @new && M360Tx.VideoFps((uint)@new).IsSuccessful();
        }

        protected override bool UpdateVideoMaxResolution(System.Windows.Size old, System.Windows.Size @new)
        {
            // not supported by the service
            return true;
        }

        protected override bool UpdateVideoMaxBitrate(int old, int @new)
        {
            // Same pattern as the frame rate: an unchanged value or a failed native call both give
            // false.
            return old != @new && SetVideoMaxBitrate(@new);
        }

        /// <summary>
        /// Converts the quality percentage into a bitrate and pushes that bitrate. VideoMaxBitrate
        /// is stored only when the push succeeds, so the two properties stay in step.
        /// </summary>
        protected override bool UpdateVideoQuality(int old, int @new)
        {
            if (old == @new)
            {
                return false;
            }

            var bitrate = BitrateConverter.ToBitrate(@new);
            var result = UpdateVideoMaxBitrate(VideoMaxBitrate, bitrate);

            if (result)
            {
                this.VideoMaxBitrate = bitrate;
            }
            return result;
        }

        /// <summary>
        /// Used when the receiver reports a play-info change, to push the current quality again. It
        /// bypasses the unchanged-value checks in the Update methods.
        /// </summary>
        private bool SetVideoQuality(int quality)
        {
            var bitrate = BitrateConverter.ToBitrate(quality);
            Log.Info(Tag, "video.quality  quality= {0}  bitrate= {1} ({2})", quality, bitrate, BitrateConverter.ToStringUnits(bitrate * Bitrate.Kbps));
            return SetVideoMaxBitrate(bitrate);
        }

        private bool SetVideoMaxBitrate(int bitrate)
        {
            return M360Tx.VideoBitrate((uint)bitrate).IsSuccessful();
        }

        protected override bool UpdateVideoSource(VideoSource old, VideoSource @new)
        {
            var status = 0;

            // Desktop, Unspecified and Default make no native call and report the change as not
            // applied.
            switch (@new)
            {
                case VideoSource.Desktop:
                case VideoSource.Unspecified:
                case VideoSource.Default:
                    return false;
            }

            var source = (int)@new;

            // Any other source must lie between 1 and 0x1FFF. For example, 0x2000 throws
            // ValueOutOfRange.
            if(source <= 0 || source >= 0x2000)
            {
                throw new TaskException(ErrorCode.ValueOutOfRange, "Property out of range");
            }

            status = M360Tx.Display(source);

            // NotInSession and 0 count as success, so a source can be picked before a session
            // exists. GetVideoSource then passes it along on connect and play.
            return status.IsSuccessful() || status == (int)M360Tx.StatusCodes.NotInSession || status == 0;
        }

        /// <summary>
        /// Uses the same mapping and range as UpdateVideoSource but yields 0 instead of throwing.
        /// For example, Desktop gives 0, and a source value of 0x2000 also gives 0.
        /// </summary>
        private ushort GetVideoSource()
        {
            var source = this.VideoSource;
            var value = (ushort)0;

            switch(source)
            {
                case VideoSource.Desktop:
                case VideoSource.Unspecified:
                case VideoSource.Default:
                    break;
                default:
                    value = (ushort)source;
                    if(value <= 0 || value >= 0x2000)
                    {
                        value = 0;
                    }
                    break;
            }
            return value;
        }

        /// <summary>
        /// When the receiver can't mute remotely or there is no connection, mute is applied to
        /// local audio, but only while streaming is Started. Otherwise it returns true so the flag
        /// is kept, and OnStreamingStatusChanged or PlayTask applies it at the next start. When
        /// connected with remote mute, the receiver is asked instead.
        /// </summary>
        protected override bool UpdateIsAudioMuted(bool old, bool @new)
        {
            if(old == @new)
            {
                return false;
            }
            if(!this.IsConnected || !this.IsRemoteAudioMuteSupported)
            {
                return this.StreamingStatus != StreamingStatus.Started || Mute(@new);
            }
            return UpdateAudioRemoteMute(old, @new);
        }

        /// <summary>
        /// Blocks for up to the task timeout and succeeds only when the receiver's reply echoes the
        /// requested state. A different reply throws ValueMismatch.
        /// </summary>
        private bool UpdateAudioRemoteMute(bool old, bool @new)
        {
            if(!this.IsRemoteAudioMuteSupported)
            {
                throw new TaskException(ErrorCode.FeatureNotSupported, "Mute not supported");
            }

            // Execute already throws for remote errors and timeouts. The IsComplete check covers
            // any other non-complete state.
            var transaction = MessageTaskTransaction<bool, bool>.Execute(@new, M360Tx.SendMute, DefaultMessageTaskTimeout);

            Log.Debug(Tag, "mute.update  {0}", transaction);
            if(transaction.IsComplete == false)
            {
                throw new TaskException(ErrorCode.RemoteRequestFailed, "Mute failed to update");
            }
            if(transaction.Response ==  @new)
            {
                return true;
            }
            throw new TaskException(ErrorCode.ValueMismatch, "Mute not changed");
        }

        /// <summary>
        /// Volume needs both a connection and receiver support. The percentage is scaled to 0..1,
        /// for example 75 becomes 0.75.
        /// </summary>
        protected override bool UpdateAudioVolume(int old, int @new)
        {
            if(!this.IsAudioVolumeSupported || !this.IsConnected)
            {
                throw new TaskException(ErrorCode.FeatureNotSupported, "Volume not supported");
            }

            var volume = @new / 100.0f;
            var transaction = MessageTaskTransaction<float, float>.Execute(volume, M360Tx.SendVolume, DefaultMessageTaskTimeout);

            Log.Debug(Tag, "volume.update  {0}", transaction);
            if(transaction.IsComplete == false)
            {
                throw new TaskException(ErrorCode.RemoteRequestFailed, "Volume failed to update");
            }
            // comparison with 0.001f accurate to 1/3th of a percent increase in the volume ... seemed to work well
            if(Math.Abs(transaction.Response - volume) < 0.001f)
            {
                return true;
            }
            throw new TaskException(ErrorCode.ValueMismatch, "Volume not changed");
        }

        protected override bool UpdateIsRemoteViewEnabled(bool old, bool @new)
        {
            throw new TaskException(ErrorCode.FeatureNotSupported, "Remote view not supported");
        }

        /// <summary>
        /// Local audio is muted on pause and stop. On start it stays muted only when the user muted
        /// and the receiver can't mute remotely; with remote mute, the receiver handles muting and
        /// local audio plays. The Mute calls are queued on WorkQueue rather than run in the
        /// notification.
        /// </summary>
        protected override void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
            switch(@new)
            {
                case StreamingStatus.Paused:
                case StreamingStatus.Stopped:
                    this.WorkQueue.Queue(new Action<bool>(m => Mute(m)), true);
                    break;
                case StreamingStatus.Started:
                    this.WorkQueue.Queue(new Action<bool>(m => Mute(m)), !this.IsRemoteAudioMuteSupported && this.IsAudioMuted);
                    break;
            }

            base.OnStreamingStatusChanged(old, @new);
        }

        /// <summary>
        /// The heartbeat stops on every status other than Connected, including Connecting.
        /// Authorization data is dropped on disconnecting or disconnected, and the projection lock
        /// is cleared once fully disconnected.
        /// </summary>
        protected override void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            if (@new != ConnectionStatus.Connected)
            {
                this._heartbeat.Stop();
            }

            if(@new == ConnectionStatus.Disconnecting || @new == ConnectionStatus.Disconnected)
            {
                this._authorization.Required = null;
            }

            if(@new == ConnectionStatus.Disconnected)
            {
                this.IsProjectionLocked = false;
            }

            base.OnConnectionStatusChanged(old, @new);
        }

        /// <summary>
        /// Heartbeats run only while the service is Loaded.
        /// </summary>
        protected override void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            if (@new != ServiceStatus.Loaded)
            {
                this._heartbeat.Stop();
            }
            base.OnServiceStatusChanged(old, @new);
        }

        /// <summary>
        /// Controls native local audio mute. A request equal to the cached state returns true with
        /// no native call. The cache is written before the native call, so it keeps the requested
        /// state even if that call fails or throws.
        /// </summary>
        private bool Mute(bool mute)
        {
            try
            {
                lock(this._isMutedSync)
                {
                    if(this._isMuted == mute)
                    {
                        return true;
                    }

                    this._isMuted = mute;
                    Log.Info(Tag, "mute.native  {0}  ==>  {1}", !mute, mute);
                    return M360Tx.Mute(mute).IsSuccessful();
                }
            }
            catch(Exception ex)
            {
                Log.Error(Tag, "mute.native  EXCEPTION  {0}", ex);
            }
            // Reached only after an exception, which is logged rather than rethrown.
            return false;
        }

        /// <summary>
        /// Only Unloaded moves on to initialization; Loaded returns at once, and transitional or
        /// unknown states throw. Any exception, including those state errors, sets ServiceStatus to
        /// Unloaded and is rethrown.
        /// </summary>
        protected override void InitializeTask()
        {
            try
            {
                Log.Info(Tag, "task.initialize  STARTED");
                var state = this.ServiceStatus;

                switch(state)
                {
                    case ServiceStatus.Loaded: return;
                    case ServiceStatus.Loading: throw new TaskException(ErrorCode.UnknownFailure, "Service is stuck in the loading state");
                    case ServiceStatus.Unloading: throw new TaskException(ErrorCode.UnknownFailure, "Service is stuck in the unloading state");
                    case ServiceStatus.Unloaded: break;
                    default: throw new TaskException(ErrorCode.UnknownFailure, string.Format("Unknown service state ({0})", state));
                }

                InitializeDefaults();
                // Attached before the native Initialize so that status events raised during
                // initialization are already handled.
                M360Tx.StatusChanged += OnM360TxStatusChanged;

                // A native log file is written only for the user logging types.
                switch(this.LogMessageType)
                {
                    case Log.MessageType.User:
                    case Log.MessageType.UserAndDeveloper:
                        EnableLoggingTask(Logging.UserLoggingPath);
                        break;
                }

                // A failed native Initialize throws ServiceNotInitialized with the native error
                // text; the catch below then marks the service Unloaded.
                if(M360Tx.Initialize().IsSuccessful() == false)
                {
                    Log.Error(Tag, "task.initialize  error initializing the service  result= {0}", M360Tx.Error);
                    throw new TaskException(ErrorCode.ServiceNotInitialized, string.Format("Error initializing the {0} service (error= {1})", Library.Technology, M360Tx.Error));
                }
                SetPostInitializeProperties();
                Log.Info(Tag, "task.initialize  COMPLETE");
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", exception);
                this.ServiceStatus = ServiceStatus.Unloaded;
                throw;
            }
        }

        /// <summary>
        /// Skips the service-state check of InitializeTask. The handler is detached before it is
        /// attached, so repeated reinitialization never leaves it attached twice.
        /// </summary>
        protected override void ReInitializeTask()
        {
            try
            {
                Log.Info(Tag, "task.reinitialize  STARTED");
                InitializeDefaults();
                M360Tx.StatusChanged -= OnM360TxStatusChanged;
                M360Tx.StatusChanged += OnM360TxStatusChanged;

                if(M360Tx.Initialize().IsSuccessful() == false)
                {
                    Log.Error(Tag, "task.reinitialize  error initializing the service  result= {0}", M360Tx.Error);
                    throw new TaskException(ErrorCode.ServiceNotInitialized, string.Format("Error reinitializing the {0} service (error= {1})", Library.Technology, M360Tx.Error));
                }
                SetPostInitializeProperties();
                Log.Info(Tag, "task.reinitialize  COMPLETE");
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.reinitialize  EXCEPTION  {0}", exception);
                this.ServiceStatus = ServiceStatus.Unloaded;
                throw;
            }
        }

        /// <summary>
        /// Resets the native clock and timeout and every sender property to its start value. This
        /// runs before the native Initialize, so no endpoint, credentials or streaming state carry
        /// over.
        /// </summary>
        private void InitializeDefaults()
        {
            M360Tx.ReferenceClock = () => Time.Elapsed;
            M360Tx.MessageTimeout = DefaultMessageTimeout;
            this.ConnectionStatus = ConnectionStatus.Disconnected;
            this.StreamingStatus = StreamingStatus.Stopped;
            this.Username = string.Empty;
            this.Passcode = string.Empty;
            this.Endpoint = null;
            this.ScreenLayout = ScreenLayout.Quad;
            this.ScreenPosition = ScreenPosition.TopLeft;
            this.OccupiedScreenPosition = ScreenPosition.None;
            this.Latency = Latency.Normal;
            this.VideoCodec = VideoCodec.H264;
            this.VideoMaxFps = 30;
            this.VideoMaxResolution = System.Windows.Size.Empty;
            this.VideoMaxBitrate = 5000000; // 5 Mbps
            this.VideoQuality = 100;
            this.VideoSource = VideoSource.Unspecified;
            this.IsAudioMuted = false;
            this.IsAudioVolumeSupported = false;
            this.IsRemoteAudioMuteSupported = false;
            this.IsAutoPresentDisabled = false;
            this.AudioVolume = 100;
            this.IsRemoteViewSupported = false;
            this.IsRemoteViewEnabled = false;
        }

        private void SetPostInitializeProperties()
        {
            // The device identity is set after the native Initialize succeeds.
            M360Tx.DeviceId = SystemInfo.Computer.Id;
            // Replaces the 5 Mbps default with the bitrate for the current quality, which is 100
            // after the defaults.
            this.VideoMaxBitrate = BitrateConverter.ToBitrate(this.VideoQuality);
            // Passing 0 as the old value makes the unchanged check pass for any non-zero bitrate,
            // so the native call is always made.
            UpdateVideoMaxBitrate(0, this.VideoMaxBitrate);
            this.ServiceStatus = ServiceStatus.Loaded;
        }

        protected override void BitrateLevelChanged()
        {
            // Recomputes and pushes the bitrate for the same quality when the converter's bitrate
            // levels change, using the same 0-as-old trick.
            this.VideoMaxBitrate = BitrateConverter.ToBitrate(this.VideoQuality);
            UpdateVideoMaxBitrate(0, this.VideoMaxBitrate);
        }

        /// <summary>
        /// Mirrors InitializeTask: only Loaded proceeds, Unloaded returns, and other states throw.
        /// Every path that gets past the state switch ends with ServiceStatus Unloaded.
        /// </summary>
        protected override void CloseTask()
        {
            try
            {
                var state = this.ServiceStatus;

                switch(state)
                {
                    case ServiceStatus.Unloaded: return;
                    case ServiceStatus.Loading: throw new TaskException(ErrorCode.UnknownFailure, "Service is stuck in the loading state");
                    case ServiceStatus.Unloading: throw new TaskException(ErrorCode.UnknownFailure, "Service is stuck in the unloading state");
                    case ServiceStatus.Loaded: break;
                    default: throw new TaskException(ErrorCode.UnknownFailure, string.Format("Unknown service state ({0})", state));
                }

                // Detached before disconnecting, so status events raised while disconnecting and
                // closing don't reach OnM360TxStatusChanged.
                M360Tx.StatusChanged -= OnM360TxStatusChanged;
                SafelyDisconnectTask();
                Log.Info(Tag, "task.close  STARTED");

                // A failed native close is only logged; the service is still marked Unloaded.
                if(this.Provider.Implementer.Close().IsSuccessful() == false)
                {
                    Log.Error(Tag, "task.close  error closing the service  result= {0}", M360Tx.Error);
                }
                this.ServiceStatus = ServiceStatus.Unloaded;
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.close  EXCEPTION  {0}", exception);
                this.ServiceStatus = ServiceStatus.Unloaded;
                throw;
            }
            finally
            {
                // Logged on every exit, including the early return for an already unloaded service
                // and exception paths.
                Log.Info(Tag, "task.close  COMPLETE");
            }
        }

        /// <summary>
        /// Builds a device entry with the address as both address and name and the native default
        /// port. The native Query fills in the rest of the entry by reference, and the result is
        /// wrapped as an endpoint.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint QueryTask(string address)
        {
            try
            {
                Log.Debug(Tag, "task.query  address= {0}", address);

                var input = new M360Tx.DeviceEntry
                {
                    Address = address,
                    Name = address,
                    Port = M360Tx.DefaultPort.ToString()
                };

                if(this.Provider.Implementer.Query(ref input).Failed())
                {
                    // One specific native error code maps to InvalidAddress; every other query
                    // failure maps to StreamNotReceived. Both carry the native error text.
                    if (M360Tx.LastErrorCode == 65548)
                    {
                        throw new TaskException<string>(ErrorCode.InvalidAddress, "Failed to query " + address, M360Tx.Error);
                    }
                    throw new TaskException<string>(ErrorCode.StreamNotReceived, "Failed to query " + address, M360Tx.Error);
                }
                return new SelronoZalbeRaReceiverEndpoint(this, input);
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.query  EXCEPTION  {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// True only when the Windows service with this name reports Running. If the service is
        /// missing or can't be read, the exception is logged as a warning and the result is false.
        /// </summary>
        private static bool IsBonjourServiceRunning
        {
            get 
            {
                try
                {
                    var service = new ServiceController("Bonjour Service");
                    var result = service.Status == ServiceControllerStatus.Running;

                    if (!result)
                    {
                        Log.Warn(Tag, "task.discover  BONJOUR SERVICE  not running");
                    }
                    return result;
                }
                catch (Exception exception)
                {
                    Log.Warn(Tag, "task.discover  BONJOUR SERVICE  EXCEPTION  {0}", exception.Message);
                }
                return false;
            }
        } 

        /// <summary>
        /// Tries the shared zeroconf discovery first. If that throws, it falls back to native
        /// discovery with a fixed 4.5 s wait, but only when the named Windows service is running.
        /// Otherwise it throws NotSupportedException wrapping the first exception.
        /// </summary>
        protected override IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask(TimeSpan scanTime, int retries)
        {
            try
            {
                Log.Debug(Tag, "task.discover");

                try
                {
                    return SelronoDiscovery.Discover(this, scanTime, retries);
                }
                catch(Exception exception)
                {
                    Log.Error(Tag, "task.discover  ZEROCONF EXCEPTION  {0}", exception);

                    M360Tx.DeviceEntry[] entries;

                    if(IsBonjourServiceRunning && M360Tx.Discover(out entries, DefaultDiscoverWaitPeriod).IsSuccessful())
                    {
                        // Entries without a version are dropped. ToList builds the endpoints now,
                        // while the native array is in hand.
                        return entries.Where(x => !string.IsNullOrWhiteSpace(x.Version)).Select(x => new SelronoZalbeRaReceiverEndpoint(this, x)).Cast<IZalbeRaReceiverEndpoint>().ToList();
                    }
                    throw new NotSupportedException("BONJOUR SERVICE not available", exception);
                }
            }
            catch(Exception exception)
            {  
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Ends any existing login, marks the state as connecting and logging in, resolves the
        /// address through QueryTask, then hands off to the endpoint overload. On any failure it
        /// logs off, disconnects if a connection was made, forces Disconnected and rethrows.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
        {
            try
            {
                if(this.LoginStatus == LoginStatus.LoggedIn)
                {
                    SafelyDisconnectTask();
                }
                this.ConnectionStatus = ConnectionStatus.Connecting;
                this.LoginStatus = LoginStatus.LoggingIn;
                this.Username = username;
                var endpoint = QueryTask(address);
                return LoginTask(endpoint, username, passcode);
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.login  address= {0}  EXCEPTION  {2}", address, passcode, exception);
                this.LoginStatus = LoginStatus.LoggedOff;
                if (this.ConnectionStatus == ConnectionStatus.Connected)
                {
                    SafelyDisconnectTask();
                }
                this.ConnectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }

        /// <summary>
        /// Reuses an existing connection and connects only when not Connected, passing the passcode
        /// and current video source. Passcode, Endpoint and receiver capabilities are stored only
        /// after the session request succeeds.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode)
        {
            try
            {
                if(this.LoginStatus == LoginStatus.LoggedIn)
                {
                    SafelyDisconnectTask();
                }
                Log.Debug(Tag, "task.login  endpoint= {0}  username= {1}  passcode= {2}", endpoint, DataProtectionExtensions.Instance.Hash(username), DataProtectionExtensions.Instance.Hash(passcode));
                this.Username = username;

                if(this.ConnectionStatus != ConnectionStatus.Connected)
                {
                    this.ConnectionStatus = ConnectionStatus.Connecting;
                    if(this.Provider.Implementer.Connect(endpoint.Address, passcode, GetVideoSource()).Failed())
                    {
                        // A certificate validation failure is reported as CertificateMismatch; any
                        // other connect failure is reported as TryingToConnect.
                        if (M360Tx.LastErrorCode == (int)M360Tx.StatusCodes.EncryptValidate)
                        {
                            throw new TaskException<string>(ErrorCode.CertificateMismatch, "Invalid Certificate", M360Tx.Error);
                        }
                        throw new TaskException<string>(ErrorCode.TryingToConnect, "Failed to connect", M360Tx.Error);
                    }
                    this.ConnectionStatus = ConnectionStatus.Connected;
                }
                this.LoginStatus = LoginStatus.LoggingIn;
                this.StreamingNetworkFailure = false;

                // Authorization errors from here are caught by the first catch below; everything
                // else goes to the general catch.
                var response = SendSessionRequest(passcode);

                this.Passcode = passcode;
                this.Endpoint = endpoint;
                // Each capability is read null-safely, so a response missing that section turns
                // the feature off.
                this.IsProjectionLocked = response.Properties?.Projection != null && response.Properties.Projection.IsLocked;
                this.IsRemoteViewSupported = false;
                this.IsRemoteViewEnabled = false;
                this.IsAudioVolumeSupported = response.Properties?.Audio != null && response.Properties.Audio.IsVolumeSupported;
                this.IsRemoteAudioMuteSupported = response.Properties?.Capabilities != null && response.Properties.Capabilities.IsAudioMuteSupported();
                this.IsAutoPresentDisabled = response.Properties?.Capabilities != null && response.Properties.Capabilities.IsAutoPresentDisabled();
                this.ScreenLayout = ScreenLayout.Quad;
                // Only the first offered peripheral format of each kind is kept, or null when none
                // is offered.
                this.PeripheralAudioFormat = response.PeripheralAudioFormats != null ? response.PeripheralAudioFormats.FirstOrDefault() : null;
                this.PeripheralVideoFormat = response.PeripheralVideoFormats != null ? response.PeripheralVideoFormats.FirstOrDefault() : null;
                // Local audio starts muted after login; PlayTask later applies the user's mute
                // setting.
                Mute(true);
                this.LoginStatus = LoginStatus.LoggedIn;
                return endpoint;
            }
            catch(TaskException<AuthorizationRequired> exception)
            {
                // On an authorization failure the transport connection is kept, so a retry with a
                // passcode can reuse it through the endpoint overload. Only the login state is
                // reset.
                Log.Error(Tag, "task.login  endpoint= {0}  AUTHORIZATION ERROR  {2}", endpoint, passcode, exception);
                this.LoginStatus = LoginStatus.LoggedOff;
                if(this.ConnectionStatus != ConnectionStatus.Connected)
                {
                    this.ConnectionStatus = ConnectionStatus.Disconnected;
                }
                throw;
            }
            catch(Exception exception)
            {
                // Any other failure disconnects completely before rethrowing.
                Log.Error(Tag, "task.login  endpoint= {0}  EXCEPTION  {2}", endpoint, passcode, exception);
                this.LoginStatus = LoginStatus.LoggedOff;
                SafelyDisconnectTask();
                this.ConnectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }

        /// <summary>
        /// Does nothing when already disconnected. It stops streaming before the native disconnect,
        /// and it always ends LoggedOff and Disconnected, even when a step throws; such exceptions
        /// are logged, not rethrown.
        /// </summary>
        protected override void DisconnectTask()
        {
            if (this.IsDisconnected)
            {
                return;
            }

            try
            {
                Log.Debug(Tag, "task.disconnect  endpoint= {0}", this.Endpoint);
                this.ConnectionStatus = ConnectionStatus.Disconnecting;
                this.LoginStatus = LoginStatus.LoggingOut;
                SafelyStopTask();
                this.StreamingNetworkFailure = false;
                this.Provider.Implementer.Disconnect();
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", exception);
            }
            finally
            {
                this.LoginStatus = LoginStatus.LoggedOff;
                this.ConnectionStatus = ConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Runs under _playTaskLock, so play requests don't overlap. A request that arrives while
        /// already Started returns with no native call.
        /// </summary>
        protected override void PlayTask()
        {
            lock(_playTaskLock)
            {
                if(this.StreamingStatus == StreamingStatus.Started)
                {
                    // Duplicate request, ignore
                    Log.Info(Tag, "PlayTask, task.play  duplicate request. Ignoring");
                    return;
                }
                try
                {
                    EnsureLoggedIn();
                    Log.Info(Tag, "{0}, task.play  endpoint= {1}", "PlayTask", this.Endpoint);
                    // Both flags are read before streaming state and the failure flag change:
                    // sessionInterrupted for the quick-start check, resume for the pause
                    // notification.
                    var sessionInterrupted = this.StreamingNetworkFailure;
                    var resume = this.StreamingStatus == StreamingStatus.Paused;

                    if(this.StreamingStatus != StreamingStatus.Started)
                    {
                        this.StreamingStatus = StreamingStatus.Starting;
                    }
                    this.StreamingNetworkFailure = false;

                    ResetPlayEventFailure(); // Reset the cached play event failure, just before we try to play

                    // Applies the user's mute locally before starting, unless the receiver handles
                    // muting remotely.
                    Mute(!this.IsRemoteAudioMuteSupported && this.IsAudioMuted);

                    var startTime = Time.Elapsed;
                    // The duration of this native call is measured for the quick-start check after
                    // an interrupted session.
                    var result = this.Provider.Implementer.StartVideo(this.Endpoint.Address, this.Passcode, GetVideoSource());
                    var elapsed = Time.Elapsed - startTime;

                    CheckForPlayEventFailure(ref result); // Turns the result into a failure if an event failure was already issued.

                    if(result.Failed())
                    {
                        throw new TaskException<string>(ErrorCode.PropertyUpdateFailed, "Failed to play", M360Tx.Error);
                    }

                    // WORKAROUND: #144687
                    // After an interrupted session, a play command that completes very quickly did not start the playback.
                    if(sessionInterrupted && elapsed < TimeSpan.FromMilliseconds(240))
                    {
                        // Stop on this erroring play request so that a new successful request from the host will begin next time
                        StopTask();
                        // Only applies when the previous stream was cut by a network disconnect.
                        // For example, a start that returns in 150 ms is stopped and thrown as
                        // PropertyUpdateFailed, while one taking 300 ms is accepted.
                        Log.Error(Tag, "task.play  ERROR  WORKAROUND #144687  elapsed= {0}", elapsed);
                        throw new TaskException<string>(ErrorCode.PropertyUpdateFailed, "Failed to play: #144687", M360Tx.Error);
                    }

                    // #149478
                    if(resume)
                    {
                        // A resume from Paused clears the paused notice sent by PauseTask.
                        M360Tx.NotifyIsPaused(false);
                    }

                    this.StreamingStatus = StreamingStatus.Started;
                }
                catch(Exception exception)
                {
                    // Any failure leaves streaming Stopped, not Starting, before rethrowing.
                    Log.Error(Tag, "task.play  EXCEPTION  {0}", exception);
                    this.StreamingStatus = StreamingStatus.Stopped;
                    throw;
                }
                finally
                {
                    Log.Debug(Tag, "task.play  COMPLETE  endpoint= {0}", this.Endpoint);

                    ResetPlayEventFailure(); // Cleanup any possible stale event failure state, if the playback control thread exited early.
                }
            }
        }

        private void ResetPlayEventFailure()
        {
            lock(this._playSync)
            {
                this._playEventResult = 0;
            }
        }

        /// <summary>
        /// A failure event is cached only while streaming is Starting; events at any other time are
        /// ignored.
        /// </summary>
        private void SetPlayEventFailure(M360Tx.StatusCodes status)
        {
            if(this.StreamingStatus != StreamingStatus.Starting)
            {
                return;
            }

            lock(this._playSync)
            {
                Log.Error(Tag, "event.play.failed.set  code= {0}", status);
                this._playEventResult = status;
            }
        }

        /// <summary>
        /// Only turns a success into a failure. For example, StartVideo returns success, but a
        /// play-failed event arrived during the call, so result becomes M360Tx.Fail and PlayTask
        /// throws. An already failed result is left as it is.
        /// </summary>
        private void CheckForPlayEventFailure(ref int result)
        {
            if(!result.IsSuccessful())
            {
                return;
            }

            lock(this._playSync)
            {
                if(this._playEventResult != 0)
                {
                    Log.Error(Tag, "event.play.failed.raise  code= {0}", this._playEventResult);
                    result = M360Tx.Fail;
                }
            }
        }

        /// <summary>
        /// A failed pause leaves streaming Stopped rather than back in its earlier state. A
        /// successful one mutes local audio and tells the receiver the stream is paused.
        /// </summary>
        protected override void PauseTask()
        {
            try
            {
                EnsureLoggedIn();
                Log.Debug(Tag, "task.pause  endpoint= {0}", this.Endpoint);

                if(this.StreamingStatus != StreamingStatus.Paused)
                {
                    this.StreamingStatus = StreamingStatus.Pausing;
                }
                this.StreamingNetworkFailure = false;

                if(this.Provider.Implementer.Pause().Failed())
                {
                    throw new TaskException<string>(ErrorCode.PauseFailed, "Failed to pause", M360Tx.Error);
                }

                Mute(true);
                this.StreamingStatus = StreamingStatus.Paused;

                // #149487
                M360Tx.NotifyIsPaused(true);
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.pause  EXCEPTION  {0}", exception);
                this.StreamingStatus = StreamingStatus.Stopped;
                throw;
            }
        }

        /// <summary>
        /// Does nothing when already stopped. Errors, including a missing login, are logged but not
        /// rethrown, and streaming always ends Stopped, so DisconnectTask and PlayTask can call it
        /// without guarding.
        /// </summary>
        protected override void StopTask()
        {
            if (this.IsStopped)
            {
                return;
            }

            try
            {
                EnsureLoggedIn();
                Log.Debug(Tag, "task.stop  endpoint= {0}", this.Endpoint);

                if(this.StreamingStatus != StreamingStatus.Stopped)
                {
                    this.StreamingStatus = StreamingStatus.Stopping;
                }
                this.StreamingNetworkFailure = false;

                if(this.Provider.Implementer.StopVideo().Failed())
                {
                    throw new TaskException<string>(ErrorCode.StopFailed, "Failed to stop", M360Tx.Error);
                }

                Mute(true);
                this.StreamingStatus = StreamingStatus.Stopped;
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.stop  EXCEPTION  {0}", exception);
            }
            finally
            {
                this.StreamingStatus = StreamingStatus.Stopped;
            }
        }

        /// <summary>
        /// Returns at once if audio is already Started. It uses the stored endpoint and passcode
        /// from login, and passes null where video passes the source.
        /// </summary>
        protected override void StartAudioTask()
        {
            try
            {
                if(this.AudioStreamingStatus == StreamingStatus.Started)
                {
                    return;
                }
                EnsureLoggedIn();
                this.AudioStreamingStatus = StreamingStatus.Starting;
                Log.Info(Tag, "task.audio.start  endpoint= {0}", this.Endpoint);

                if(this.Provider.Implementer.StartAudio(this.Endpoint.Address, this.Passcode, null).Failed())
                {
                    throw new TaskException<string>(ErrorCode.PropertyUpdateFailed, "Failed to start audio", M360Tx.Error);
                }
                this.AudioStreamingStatus = StreamingStatus.Started;
            }
            catch(Exception exception)
            {
                this.AudioStreamingStatus = StreamingStatus.Stopped;
                Log.Error(Tag, "task.audio.start  EXCEPTION  {0}", exception);
                throw;
            }
            finally
            {
                Log.Debug(Tag, "task.audio.start  COMPLETE  endpoint= {0}", this.Endpoint);
            }
        }

        /// <summary>
        /// Returns at once if audio is already Stopped. Audio status ends Stopped even when the
        /// native stop fails, but that failure is still rethrown.
        /// </summary>
        protected override void StopAudioTask()
        {
            try
            {
                if(this.AudioStreamingStatus == StreamingStatus.Stopped)
                {
                    return;
                }
                EnsureLoggedIn();
                this.AudioStreamingStatus = StreamingStatus.Stopping;
                Log.Debug(Tag, "task.audio.stop  endpoint= {0}", this.Endpoint);

                if(this.Provider.Implementer.StopAudio().Failed())
                {
                    throw new TaskException<string>(ErrorCode.StopFailed, "Failed to stop audio", M360Tx.Error);
                }
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.audio.stop  EXCEPTION  {0}", exception);
                throw;
            }
            finally
            {
                this.AudioStreamingStatus = StreamingStatus.Stopped;
                Log.Debug(Tag, "task.audio.stop  COMPLETE  endpoint= {0}", this.Endpoint);
            }
        }

        /// <summary>
        /// Writes the native log to "m360.log" inside the given directory. A blank or missing
        /// directory turns native logging off instead, and exceptions are only logged.
        /// </summary>
        protected override void EnableLoggingTask(string path)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
                {
                    path = Path.Combine(path, SelronoZalbeRaSender.Folder + ".log");
                    Log.Debug(Tag, "task.logging.enable  path= {0}", path);
                    M360Tx.EnableLogging(path);
                }
                else
                {
                    DisableLoggingTask();
                }
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", exception);
            }
        }

        protected override void DisableLoggingTask()
        {
            try
            {
                M360Tx.DisableLogging();
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", exception);
            }
        }

        /// <summary>
        /// Forwards the three encryption flags to the native layer; its result is only logged, and
        /// exceptions are swallowed after logging.
        /// </summary>
        protected override void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer)
        {
            try
            {
                Log.Info(Tag, "SetEncryptSettingTask: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ", encProbe, encMessage, validateCer);
                var result = M360Tx.SetEncryptSetting(encProbe, encMessage, validateCer);
                Log.Info(Tag, "SetEncryptSettingTask: result: {0}", result);
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.SetEncrypSettingTask  EXCEPTION  {0}", exception);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the native event thread. A play-failed status is cached at once, so PlayTask
        /// sees it as soon as StartVideo returns rather than after queued work runs. Every status,
        /// including that one, is then handled on WorkQueue by the other overload.
        /// </summary>
        private void OnM360TxStatusChanged(M360Tx.StatusCodes status, IntPtr data)
        {
            Log.Info(Tag, "event.status  {0}", status);

            switch(status)
            {
                case M360Tx.StatusCodes.SenderControlPlayFailed:
                    SetPlayEventFailure(status);
                    break;
            }

            this.WorkQueue.Queue(new Action<M360Tx.StatusCodes>(OnM360TxStatusChanged), status);
        }

        /// <summary>
        /// Maps a queued native status onto streaming, login, connection and audio state. Statuses
        /// not listed are only logged, by the first overload.
        /// </summary>
        private void OnM360TxStatusChanged(M360Tx.StatusCodes status)
        {
            switch(status)
            {
                case M360Tx.StatusCodes.ZalbeRaSenderSessionProjectPlayInfoChanged:
                    // A play-info change queues a fresh push of the bitrate for the current
                    // quality.
                    this.WorkQueue.Queue(new Action(() => SetVideoQuality(this.VideoQuality)));
                    break;
                case M360Tx.StatusCodes.SenderControlPlayStopped:
                    // Ignored while Starting, so a stop left over from the previous stream can't
                    // cancel a play that is in progress.
                    if(this.StreamingStatus != StreamingStatus.Starting)
                    {
                        this.StreamingStatus = StreamingStatus.Stopped;
                    }
                    break;
                case M360Tx.StatusCodes.SenderControlNetworkDisconnect:
                    // The failure flag is set only if streaming was active, so the next PlayTask
                    // knows the session was interrupted.
                    this.StreamingNetworkFailure = this.StreamingStatus != StreamingStatus.Stopped;
                    this.StreamingStatus = StreamingStatus.Stopped;
                    break;
                case M360Tx.StatusCodes.SenderControlDeviceDisconnect:
                // Losing the device or the session resets streaming, login and connection
                // together.
                case M360Tx.StatusCodes.ZalbeRaSenderSessionDisconnect:
                    this.StreamingStatus = StreamingStatus.Stopped;
                    this.LoginStatus = LoginStatus.LoggedOff;
                    this.ConnectionStatus = ConnectionStatus.Disconnected;
                    break;
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioPlayStarted:
                    this.AudioStreamingStatus = StreamingStatus.Started;
                    break;
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioPlayStopped:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioPlayFailed:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioDeviceNotFound:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioDeviceOpenFailed:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioFormatNotSupported:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioNetworkDisconnect:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioSessionClosed:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioDeviceRemoved:
                case M360Tx.StatusCodes.ZalbeRaSenderPeripheralAudioConnectionLost:
                    // Every listed audio failure or stop reason ends in the same Stopped state.
                    this.AudioStreamingStatus = StreamingStatus.Stopped;
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh snapshot on each read. Sizes are cast to int, which drops fractions, for
        /// example a DPI of 96.5 becomes 96.
        /// </summary>
        private static SenderVideoSource[] VideoSources
        {
            get
            {
                return SystemInfo.VideoSources.ToList().Select(source => new SenderVideoSource
                {
                    Id = source.Id,
                    Name = source.Name,
                    IsPrimary = source.IsPrimary,
                    IsVirtual = source.IsVirtual,
                    Resolution = new Size { Width = (int)source.Resolution.Width, Height = (int)source.Resolution.Height },
                    AspectRatio = new Size { Width = (int)source.AspectRatio.Width, Height = (int)source.AspectRatio.Height },
                    Dpi = new Size { Width = (int)source.Dpi.Width, Height = (int)source.Dpi.Height }
                }).ToArray();
            }
        }

        /// <summary>
        /// Describes the local machine for the session request, with the platform always set to
        /// Windows.
        /// </summary>
        private SenderDeviceInfo CreateDeviceInfo()
        {
            var result = new SenderDeviceInfo();

            result.Platform = M360Tx.Platform.Windows;
            result.OS = SystemInfo.OS.ProductString;
            result.Version = SystemInfo.OS.VersionString;
            result.Manufacturer = SystemInfo.Computer.Manufacturer;
            result.Model = SystemInfo.Computer.Model;
            result.Language = SystemInfo.ThreeLetterWindowsLanguageName;
            result.Hostname = SystemInfo.Hostname;
            return result;
        }

        private SessionConnectResponse SendNullSessionRequest(string passcode)
        {
            return new SessionConnectResponse();
        }

        /// <summary>
        /// If no authorization data is stored and a passcode is given, it makes one attempt. An
        /// authorization error there stores the returned data and leads to a second request, whose
        /// Authorize call runs with Required set. Otherwise only the second request is sent. A
        /// failure on that request stores the data again and rethrows. For example, passcode
        /// "1234", first reply Unauthorized, then the second attempt carries the challenge.
        /// </summary>
        private SessionConnectResponse SendSessionRequest(string passcode)
        {
            if (this._authorization.Required == null && !string.IsNullOrWhiteSpace(passcode))
            {
                try
                {
                    return SendSessionRequestInternal(passcode);
                }
                catch(TaskException<AuthorizationRequired> exception)
                {
                    this._authorization.Required = exception.Supplemental;
                }
            }
            try
            {
                return SendSessionRequestInternal(passcode);
            }
            catch (TaskException<AuthorizationRequired> exception)
            {
                Log.Error(Tag, "task.session-request  AUTHORIZATION ERROR  {1}", passcode, exception);
                this._authorization.Required = exception.Supplemental;
                throw;
            }
        }

        private SessionConnectResponse SendSessionRequestInternal(string passcode)
        {
            // The timestamp uses the round-trip "O" format. The username comes from the base
            // property, so a name set while logged out reaches the receiver here.
            var request = new SessionConnectRequest
            {
                Protocol = "3.0",
                Timestamp = DateTime.Now.ToString("O"),
                Authorization = this._authorization.Authorize(passcode),
                Useragent = SystemInfo.UserAgent,
                Username = base.Username,
                Version = BuildSystem.Version,
                Device = CreateDeviceInfo(),
                Network = Network.Default,
                Properties = new SenderProperties
                {
                    Video = new SenderVideo
                    {
                        Sources = VideoSources
                    },
                    IsAutoPresentAware = true
                },
            };
            // Blocks for up to the task timeout. Authorization, remote and timeout errors surface
            // as TaskException, and the caller sorts them by type.
            var transaction = MessageTaskTransaction<SessionConnectRequest, SessionConnectResponse>.Execute(request, M360Tx.SendSession, DefaultMessageTaskTimeout);

            Log.Highlight(Tag, "task.session-request  COMPLETE  elapsed= {0}\r\n\trequest= {1}\r\n\tresponse= {2}", transaction.Time, request, transaction.Response);
            // Runs before the response is returned, so the heartbeat is already running when
            // LoginTask records the new capabilities.
            OnSessionResponse(transaction.Request, transaction.Response);

            return transaction.Response;
        }

        /// <summary>
        /// Stores the handle and starts the heartbeat before touching Properties. If Properties or
        /// Resolution is null, the heartbeat still starts and the exception is swallowed. A
        /// positive screen size is queued as the native maximum video resolution.
        /// </summary>
        private void OnSessionResponse(SessionConnectRequest request, SessionConnectResponse response)
        {
            Log.Debug(Tag, "task.session-request  request= {0}  response= {1}", request, response);

            try
            {
                this._handle = response.Handle;
                this._heartbeat.Start(this._handle);

                var screen = response.Properties.Resolution.Screen;

                if(screen.Width > 0 && screen.Height > 0)
                {
                    this.WorkQueue.Queue(new Action<Size>(r => M360Tx.VideoMaxResolution(r)), screen);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps current streaming status to the command reported back to the receiver: transitional
        /// states count as their target, and anything else, such as Stopping, counts as Stop.
        /// </summary>
        private TransportCommand ToTransportCommand()
        {
            switch(this.StreamingStatus)
            {
                case StreamingStatus.Starting:
                case StreamingStatus.Started:
                    return TransportCommand.Play;
                case StreamingStatus.Pausing:
                case StreamingStatus.Paused:
                    return TransportCommand.Pause;
                default:
                    return TransportCommand.Stop;
            }
        }

        /// <summary>
        /// Handles a transport command sent by the receiver. The matching task runs through the
        /// base Execute, and its outcome answers the native transaction. An unsupported command
        /// throws before any answer is sent.
        /// </summary>
        private void OnTransportCommandRequested(M360Tx.RequestTransaction<TransportCommandRequest, TransportCommandResponse> transaction)
        {
            Action task = null;

            switch(transaction.Request.Command)
            {
                case TransportCommand.Stop:
                    Log.Info(Tag, "receiver.transport.request.stop");
                    task = StopTask;
                    break;
                case TransportCommand.Play:
                    Log.Info(Tag, "receiver.transport.request.play");
                    task = PlayTask;
                    break;
                case TransportCommand.Pause:
                    Log.Info(Tag, "receiver.transport.request.pause");
                    task = PauseTask;
                    break;
                default:
                    throw new NotImplementedException(string.Format("Transport command {0} not supported", transaction.Request.Command));
            }

            // The reply reports the state after the task, not the requested command. StopTask
            // swallows its own errors, so a stop request always answers with Stop.
            TaskCompleted<SelronoZalbeRaSender> successifier = s => transaction.Success(new TransportCommandResponse { Command = this.ToTransportCommand() });
            // Every task failure is answered as InternalError, carrying the failure message.
            TaskErrored<SelronoZalbeRaSender> errorifier = (s, c, m) => transaction.Error(ErrorCodes.InternalError, m);

            this.Execute(successifier, errorifier, this, task);
        }

        /// <summary>
        /// Callback passed to the Selrono API for sender to call.
        /// </summary>
        /// <param name="status">Projection status reported by the receiver.</param>
        private void OnProjectionStatus(ReceiverProjectionStatus status)
        {
            // A null status is ignored, leaving the projection lock as it was.
            if(status == null)
            {
                return;
            }
            Log.Info(Tag, "task.receiver-projection  status= {0}", status);
            this.IsProjectionLocked = status.IsLocked;
        }

        /// <summary>
        /// Called when the receiver changes the audio volume.
        /// </summary>
        /// <param name="volume">Volume between 0 and 1.</param>
        private void OnVolumeChanged(float volume)
        {
            // Rounds to the nearest percent, with midpoints rounded to even. For example, 0.456
            // gives 46 and 0.125 gives 12.
            var percentage = (int)Math.Round(volume * 100f);
            Log.Info(Tag, "session.volume  volume= {0}  ( {1}% )", volume, percentage);
            // Queued on WorkQueue rather than set on the native callback thread.
            this.WorkQueue.Queue(new Action<int>(v => this.AudioVolume = v), percentage);
        }

        private void OnMuteChanged(bool mute)
        {
            // Assigned directly on the callback thread, unlike volume, which is queued.
            this.IsAudioMuted = mute;
        }

        #endregion
    }
}
