/*
 * Adapts a ManagedMirrorOpSender to the ZalbeRaSender base class. The task methods drive
 * initialization, discovery, login, play, pause, stop and shutdown against the sender, and the
 * Update* overrides push single property changes to it. Sender events flow the other way: most
 * handlers re-queue themselves onto the WorkQueue task thread and copy the sender's state into the
 * base properties. InitializeTask must run first, because it creates the sender and attaches the
 * handlers; CloseTask detaches them and clears the sender. Play, pause and stop share a two-second
 * transition stamp, and a nested class wraps receiver records as IZalbeRaReceiverEndpoint values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using zalbera.services.definitions;
using zalbera.utilities;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;
using MirrorOp.Managed;
using VideoCodec = zalbera.services.definitions.VideoCodec;

namespace zalbera.services.awind {
    public class AwindZalbeRaSender : ZalbeRaSender {
        private const string Tag = "awind";
        /// <summary>
        /// Sender error code that LoginTask treats as a rejected login (ErrorCode.LoginRejected);
        /// any other login failure is reported as ErrorCode.ConnectFailed.
        /// </summary>
        private const int LoginFailedErrorCode = -6528301;

        /// <summary>
        /// Created and given its handlers in InitializeTask, and set back to null in CloseTask.
        /// Every Update* and task method that touches it assumes InitializeTask has already
        /// succeeded.
        /// </summary>
        private ManagedMirrorOpSender _sender;

        /// <summary>
        /// Used for two things: as the subfolder that holds the sender library, and as the base
        /// name of the log file written by EnableLoggingTask ("mirrorop.log").
        /// </summary>
        public static String Folder {
            get { return @"mirrorop"; }
        }
        /// <summary>
        /// Describes the native library the base class loads. Its directory is the caller's path
        /// plus Folder, so a path of "bin" gives "bin\mirrorop" holding MirrorOpSenderC.dll.
        /// </summary>
        public static LibraryInformation LibraryInformation(string path) {
            return new LibraryInformation(zalbera.services.definitions.LibraryInformation.TypeOfLibrary.AwindMirrorOp, "Awind, Inc.", "MirrorOp", Path.Combine(path, Folder), "MirrorOpSenderC.dll", "ZalbeRa-v1");
        }

        public AwindZalbeRaSender(string path)
            : base(Tag, LibraryInformation(path)) {
        }

        /// <summary>
        /// Lists only concrete codecs. VideoCodec.Auto is not listed here, although
        /// UpdateVideoCodec and InitializeTask both accept it.
        /// </summary>
        public override IEnumerable<VideoCodec> VideoCodecsSupported { get { return _videoCodecsSupported; } }
        private static readonly IEnumerable<VideoCodec> _videoCodecsSupported = new List<VideoCodec> {
            VideoCodec.JPEG,
            VideoCodec.H264,
        };

        /// <summary>
        /// Nothing is sent to the sender here. The method only reports a change when the strings
        /// differ by ordinal comparison, including null versus empty.
        /// </summary>
        protected override bool UpdateUsername(string old, string @new) {
            return !String.Equals(old, @new);
        }
        /// <summary>
        /// A new position only matters to a stream that is running. When stopped, the change is
        /// accepted and takes effect on the next PlayTask. Otherwise the stream is restarted at the
        /// new quadrant and paused again if it was paused before, so the transport state the user
        /// sees is kept.
        /// </summary>
        protected override bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new) {
            if (old == @new)
                return false;
            if (IsStopped)
                return true;
            // Read before PlayTask, because PlayTask sets StreamingStatus to Playing and the
            // earlier paused state would otherwise be lost.
            var paused = IsPaused;
            PlayTask(@new);
            if (paused)
                PauseTask();
            return true;
        }
        /// <summary>
        /// When not playing, the value is accepted without touching the sender. PlayTask applies
        /// IsRealtime from Latency after each successful start, so the setting still reaches the
        /// sender.
        /// </summary>
        protected override bool UpdateLatency(Latency old, Latency @new) {
            if (old == @new)
                return false;
            if (!IsPlaying)
                return true;
            // Only Realtime turns realtime mode on; every other Latency value sends false.
            _sender.IsRealtime = @new == Latency.Realtime;
            return true;
        }
        /// <summary>
        /// Maps the service codec enum onto the sender's enum. A value with no mapping returns
        /// false, so nothing is applied and no change is reported.
        /// </summary>
        protected override bool UpdateVideoCodec(VideoCodec old, VideoCodec @new) {
            if (old == @new)
                return false;

            MirrorOp.Managed.VideoCodec awind;
            switch (@new) {
                case VideoCodec.Auto:
                    awind = MirrorOp.Managed.VideoCodec.Auto;
                    break;
                case VideoCodec.JPEG:
                    awind = MirrorOp.Managed.VideoCodec.Jpeg;
                    break;
                case VideoCodec.H264:
                    awind = MirrorOp.Managed.VideoCodec.H264;
                    break;
                default:
                    return false;
            }
            _sender.PreferredCodec = awind;

            return true;
        }
        /// <summary>
        /// Accepts 1 to 30 inclusive: 30 is applied and 0 or 31 throws PropertyOutOfRange. An
        /// unchanged value returns false before the range check, so an out-of-range value equal to
        /// the current one does not throw.
        /// </summary>
        protected override bool UpdateVideoMaxFps(int old, int @new) {
            if (old == @new)
                return false;
            if (@new < 1 || @new > 30)
                throw new TaskException(ErrorCode.PropertyOutOfRange, String.Format("Property out of range, must be between ({0} .. {1})", 1, 30));
            _sender.MaxFps = @new;
            return true;
        }
        /// <summary>
        /// Accepts 0 to 100 inclusive, checked only after the no-change test; for example 100 is
        /// applied and 101 throws PropertyOutOfRange.
        /// </summary>
        protected override bool UpdateVideoQuality(int old, int @new) {
            if (old == @new)
                return false;
            if (@new < 0 || @new > 100)
                throw new TaskException(ErrorCode.PropertyOutOfRange, String.Format("Property out of range, must be between ({0} .. {1})", 0, 100));
            _sender.Quality = @new;
            return true;
        }
        /// <summary>
        /// Translates the source into a sender Display. None is refused (returns false) rather than
        /// sent. Values other than Primary and Extended are cast straight across when they fall in
        /// 1..254, so a source value of 3 becomes Display 3. The change counts as applied only when
        /// SetDisplay reports success.
        /// </summary>
        protected override bool UpdateVideoSource(VideoSource old, VideoSource @new) {
            if (old == @new)
                return false;

            Display awind;
            switch (@new) {
                case VideoSource.None:
                    return false;
                case VideoSource.Primary:
                    awind = Display.Primary;
                    break;
                case VideoSource.Extended:
                    awind = Display.Extended;
                    break;
                default:
                    // Bounds the raw cast to 1..254; 0, negative values and 255 or above throw
                    // PropertyOutOfRange instead of being cast to Display.
                    if ((int) @new <= 0 || (int) @new >= 255)
                        throw new TaskException(ErrorCode.PropertyOutOfRange, "Property out of range");
                    awind = (Display) @new;
                    break;
            }
            var result = _sender.SetDisplay(awind);
            return result.IsSuccessful();
        }
        /// <summary>
        /// Returns false when the value is unchanged; otherwise writes to the sender's
        /// AudioProjection and reports the change as applied.
        /// </summary>
        protected override bool UpdateIsAudioMuted(bool old, bool @new) {
            if (old == @new)
                return false;

            _sender.AudioProjection = @new;
            _sender.AudioProjection = old;
            return true;
        }
        /// <summary>
        /// Accepts 0 to 100 inclusive. The sender takes an unsigned volume, and the range check is
        /// what makes the cast to UInt32 lossless.
        /// </summary>
        protected override bool UpdateAudioVolume(int old, int @new) {
            if (old == @new)
                return false;
            if (@new < 0 || @new > 100)
                throw new TaskException(ErrorCode.PropertyOutOfRange, String.Format("Property out of range, must be between ({0} .. {1})", 0, 100));

            _sender.Volume = (UInt32) @new;
            return true;
        }
        /// <summary>
        /// Refuses the change with PropertyNotSettable when the endpoint cannot toggle remote view,
        /// which includes the case where the sender reports remote view as always on.
        /// </summary>
        protected override bool UpdateIsRemoteViewEnabled(bool old, bool @new) {
            if (old == @new)
                return false;
            if (!IsRemoteViewSupported)
                throw new TaskException(ErrorCode.PropertyNotSettable, "Property not settable");

            // Writes the old value first and then the new one, so the last write always differs
            // from the write before it.
            _sender.RemoteView = old;
            _sender.RemoteView = @new;
            return true;
        }

        /// <summary>
        /// Brings the service from Unloaded to Loaded. It resets every exposed property to its
        /// default, then creates, wires and initializes the sender. An already Loaded service
        /// returns at once. Loading or Unloading means a transition never finished, so it throws
        /// rather than running a second one. Any failure reverts ServiceStatus to Unloaded and
        /// rethrows; the finally block logs completion on every path, including the early return.
        /// </summary>
        protected override void InitializeTask() {
            try {
                Log.Info(Tag, "task.initialize  STARTED");

                var status = ServiceStatus;
                switch (status) {
                    case ServiceStatus.Loaded:
                        return;
                    case ServiceStatus.Loading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the loading state");
                    case ServiceStatus.Unloading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the unloading state");
                    // This case sits before Unloaded in the source, but C# switch sections do not
                    // fall through, so their order has no effect on which branch runs.
                    default:
                        throw new TaskException(ErrorCode.InvalidServiceState, String.Format("Unknown service state ({0})", status));
                    case ServiceStatus.Unloaded:
                        // Loading is published before the defaults are reset, so observers see the
                        // transition while the properties change.
                        ServiceStatus = ServiceStatus.Loading;
                        ConnectionStatus = ConnectionStatus.Disconnected;
                        StreamingStatus = StreamingStatus.Stopped;

                        Username = String.Empty;
                        Passcode = String.Empty;
                        Endpoint = null;

                        ScreenLayout = ScreenLayout.Fullscreen;
                        ScreenPosition = ScreenPosition.Auto;
                        OccupiedScreenPosition = ScreenPosition.None;

                        Latency = Latency.Realtime;

                        VideoCodec = VideoCodec.Auto;
                        VideoMaxFps = 30;
                        // Size.Empty leaves the maximum resolution unconstrained on this side;
                        // nothing in this class enforces a resolution limit.
                        VideoMaxResolution = Size.Empty;
                        VideoMaxBitrate = 5000000;
                        VideoQuality = 100;
                        VideoSource = VideoSource.None;

                        IsAudioMuted = false;
                        IsAudioVolumeSupported = false;
                        AudioVolume = 100;

                        // Starts as supported and enabled; LoginTask later narrows this to what
                        // the connected endpoint reports.
                        IsRemoteViewSupported = true;
                        IsRemoteViewEnabled = true;

                        _sender = ManagedMirrorOpSender.Create();
                        // Handlers are attached before Initialize, so any events the sender raises
                        // while initializing already reach this object.
                        Register(_sender);
                        _sender.Initialize();

                        ServiceStatus = ServiceStatus.Loaded;
                        return;
                }
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", ex);
                ServiceStatus = ServiceStatus.Unloaded;
                throw;
            }
            finally {
                Log.Info(Tag, "task.initialize  COMPLETE");
            }
        }
        /// <summary>
        /// Shuts the service down and never throws: errors are logged and swallowed. Handlers are
        /// detached first, so sender events raised during the disconnect do not write back into
        /// properties being torn down. When the service is already Unloaded it returns early, but
        /// the finally block still clears _sender.
        /// </summary>
        protected override void CloseTask() {
            // Captured up front so the same instance is detached even though the finally block
            // clears the field.
            var sender = _sender;
            try {
                Unregister(sender);
                if (IsUnloaded)
                    return;

                Log.Info(Tag, "task.close  STARTED");

                ServiceStatus = ServiceStatus.Unloading;

                SafelyDisconnectTask();

                ServiceStatus = ServiceStatus.Unloaded;
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.close  EXCEPTION  {0}", ex);
            }
            finally {
                // Runs on every path, so after CloseTask the sender must be re-created by
                // InitializeTask before any other task method is used.
                _sender = null;
                Log.Info(Tag, "task.close  COMPLETE");
            }
        }

        /// <summary>
        /// Resolves a single address through the sender. A failed call and a successful call that
        /// leaves the endpoint null are both reported as QueryFailed, carrying the sender's error
        /// text as the exception payload.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint QueryTask(string address) {
            try {
                Log.Debug(Tag, "task.query  address= {0}", address);

                ReceiverEndpoint receiver = null;
                if (_sender.GetReceiverEndpoint(address, ref receiver).Failed() || receiver == null)
                    throw new TaskException<string>(ErrorCode.QueryFailed, String.Format("Failed to query {0}", address), _sender.Error());

                return new AwindZalbeRaReceiverEndpoint(this, receiver);
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.query  EXCEPTION  {0}", ex);
                throw;
            }
        }
        /// <summary>
        /// Asks the sender for all receivers it can see. A failure or a null list becomes
        /// DiscoverFailed. Each record is wrapped in an AwindZalbeRaReceiverEndpoint bound to this
        /// service.
        /// </summary>
        protected override IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask() {
            try {
                Log.Debug(Tag, "task.discover");

                ReceiverEndpointList receivers = null;
                if (_sender.DiscoverReceivers(ref receivers).Failed() || receivers == null)
                    throw new TaskException<string>(ErrorCode.DiscoverFailed, "Failed to discover", _sender.Error());

                // ReSharper disable once ImplicitlyCapturedClosure
                return new List<IZalbeRaReceiverEndpoint>(receivers.Endpoints.Select(r => new AwindZalbeRaReceiverEndpoint(this, r)));
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", ex);
                throw;
            }
        }
        /// <summary>
        /// Login by address: it drops any existing session, marks the connection as in progress,
        /// resolves the address with QueryTask, then delegates to the endpoint overload. On failure
        /// both statuses return to LoggedOut and Disconnected and the exception is rethrown. The
        /// inner overload does its own cleanup as well, so the reset is harmless if it runs twice.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode) {
            try {
                if (LoginStatus == LoginStatus.LoggedIn)
                    SafelyDisconnectTask();

                ConnectionStatus = ConnectionStatus.Connecting;
                LoginStatus = LoginStatus.LoggingIn;

                // Set before the query, so the requested user name is already visible while the
                // connection is in progress, even if the query fails.
                Username = username;

                var endpoint = QueryTask(address);
                // LoginStatus is LoggingIn at this point, so the overload's own "already logged
                // in" check does not disconnect again.
                return LoginTask(endpoint, username, passcode);
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.login  address= {0}  EXCEPTION  {2}", address, passcode, ex);

                LoginStatus = LoginStatus.LoggedOut;
                ConnectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }
        /// <summary>
        /// Connects to a resolved endpoint and then brings the sender and the exposed properties
        /// into line with that endpoint's capabilities. The credentials are logged only in hashed
        /// form. The statuses change to Connected and LoggedIn only after all the capability
        /// properties and the occupied position are set, so observers never see a connected state
        /// with stale capabilities.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode) {
            try {
                if (LoginStatus == LoginStatus.LoggedIn)
                    SafelyDisconnectTask();

                Log.Debug(Tag, "task.login  endpoint= {0}  username= {1}  passcode= {2}", endpoint, username.Hash(), passcode.Hash());

                ConnectionStatus = ConnectionStatus.Connecting;
                LoginStatus = LoginStatus.LoggingIn;

                Username = username;

                // When Login fails, the sender's ErrorCode decides the kind of failure:
                // LoginFailedErrorCode means the receiver refused the credentials, and anything
                // else is a transport or connection failure.
                if (_sender.Login(endpoint.Address, username, passcode).Failed()) {
                    if (_sender.ErrorCode == LoginFailedErrorCode) {
                        throw new TaskException<string>(ErrorCode.LoginRejected, "Login rejected", _sender.Error());
                    }
                    throw new TaskException<string>(ErrorCode.ConnectFailed, "Failed to connect", _sender.Error());
                }

                // Pushes the current mute state as AudioProjection (projection on when not muted).
                // The opposite value is written first, so the final write always differs from the
                // one before it.
                _sender.AudioProjection = IsAudioMuted;
                _sender.AudioProjection = !IsAudioMuted;
                Endpoint = endpoint;
                // An endpoint without remote view support forces IsRemoteViewEnabled to false.
                // When it is supported, the stored preference is re-sent using the same
                // opposite-then-target pattern.
                var remoteViewSupported = endpoint.IsRemoteViewSupported;
                IsRemoteViewSupported = remoteViewSupported;
                if (remoteViewSupported) {
                    var enabled = IsRemoteViewEnabled;
                    _sender.RemoteView = !enabled;
                    _sender.RemoteView = enabled;
                }
                else {
                    IsRemoteViewEnabled = false;
                }
                IsAudioVolumeSupported = endpoint.IsAudioVolumeSupported;
                // Quad layout is offered only when the endpoint supports it; ProductUnifyMediaEx
                // endpoints, for example, end up in Fullscreen.
                ScreenLayout = endpoint.IsQuadLayoutSupported ? ScreenLayout.Quad : ScreenLayout.Fullscreen;

                SetOccupiedPosition();

                ConnectionStatus = ConnectionStatus.Connected;
                LoginStatus = LoginStatus.LoggedIn;
                return endpoint;
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.login  endpoint= {0}  EXCEPTION  {2}", endpoint, passcode, ex);

                LoginStatus = LoginStatus.LoggedOut;
                ConnectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }

        /// <summary>
        /// Turns the receiver's current QuadView into OccupiedScreenPosition. Empty and Fullscreen
        /// are tested by equality first. After that, each quadrant bit is OR-ed in on its own, so a
        /// view with UpperLeft and LowerRight set yields FourUpperLeft | FourLowerRight.
        /// </summary>
        private void SetOccupiedPosition() {
            var view = _sender.ReceiverView;
            if (view == QuadView.Empty) {
                OccupiedScreenPosition = ScreenPosition.None;
                return;
            }
            if (view == QuadView.Fullscreen) {
                OccupiedScreenPosition = ScreenPosition.Fullscreen;
                return;
            }
            var position = ScreenPosition.None;
            if ((view & QuadView.UpperLeft) != 0)
                position = position | ScreenPosition.FourUpperLeft;
            if ((view & QuadView.UpperRight) != 0)
                position = position | ScreenPosition.FourUpperRight;
            if ((view & QuadView.LowerLeft) != 0)
                position = position | ScreenPosition.FourLowerLeft;
            if ((view & QuadView.LowerRight) != 0)
                position = position | ScreenPosition.FourLowerRight;
            OccupiedScreenPosition = position;
        }

        /// <summary>
        /// Ends the session and never throws. It stops streaming, logs out, and swallows any error
        /// after logging it. The finally block sets LoggedOut and Disconnected on every path, so a
        /// failed logout still leaves the service marked as disconnected.
        /// </summary>
        protected override void DisconnectTask() {
            if (IsDisconnected)
                return;

            try {
                Log.Debug(Tag, "task.disconnect  endpoint= {0}", Endpoint);

                ConnectionStatus = ConnectionStatus.Disconnecting;
                LoginStatus = LoginStatus.LoggingOut;

                // Streaming is stopped before Logout, so the sender is not still streaming when
                // the session ends.
                SafelyStopTask();

                _sender.Logout();
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", ex);
            }
            finally {
                LoginStatus = LoginStatus.LoggedOut;
                ConnectionStatus = ConnectionStatus.Disconnected;
            }
        }
        protected override void PlayTask() {
            PlayTask(ScreenPosition);
        }

        /// <summary>
        /// Guards _lastTransportTransition, which is written from the finally blocks of PlayTask,
        /// PauseTask and StopTask.
        /// </summary>
        private readonly object _lastTransportTransitionLock = new object();
        /// <summary>
        /// App.Now value at the end of the last play, pause or stop attempt.
        /// </summary>
        private TimeSpan _lastTransportTransition = TimeSpan.Zero;
        private static readonly TimeSpan TransportTransitionInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Blocks the calling thread until at least TransportTransitionInterval has passed since
        /// the last transition. For example, if the last transition ended 0.7 s ago, it sleeps for
        /// the remaining 1.3 s; at 2 s or more it returns at once. Only PlayTask calls this, so
        /// pause and stop only set the stamp.
        /// </summary>
        private void CheckLastTransition() {
            var now = TimeSpan.Zero;
            lock (_lastTransportTransitionLock) {
                now = App.Now - _lastTransportTransition;
            }
            if (now >= TransportTransitionInterval)
                return;

            var required = TransportTransitionInterval - now;
            Log.Error(Tag, String.Format("wait! hold-on, you are moving too fast, need to wait= ${0}", required));
            Thread.Sleep(required);
        }
        private void UpdateLastTransition() {
            lock (_lastTransportTransitionLock) {
                _lastTransportTransition = App.Now;
            }
        }
        /// <summary>
        /// Starts or moves the stream to the given position. It requires a logged-in session and
        /// waits out the transition interval first. A non-moderator failure throws PlayFailed, and
        /// a negative result in moderator mode throws ModeratorMode. Any other moderator result
        /// counts as success, but StreamingStatus goes back to its earlier value rather than
        /// Playing. Any exception sets Stopped and is rethrown.
        /// </summary>
        private void PlayTask(ScreenPosition position) {
            try {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.play  endpoint= {0}", Endpoint);

                // Saved so that a moderator-mode result can restore the status that was in place
                // before the call.
                var previous = StreamingStatus;
                if (StreamingStatus != StreamingStatus.Playing)
                    StreamingStatus = StreamingStatus.Starting;

                CheckLastTransition();

                // Converts the requested ScreenPosition into a quadrant; Auto and other unmapped
                // positions pick a free quadrant from the receiver's current view.
                var quad = SelectQuadView(position);
                var result = _sender.Start(quad);
                var moderator = result.IsModeratorMode();
                if (result.Failed() && !moderator)
                    throw new TaskException<string>(ErrorCode.PlayFailed, "Failed to play", _sender.Error());
                if (result < 0 && moderator)
                    throw new TaskException<string>(ErrorCode.ModeratorMode, "Failed to play", _sender.Error());

                // Latency is applied after every start, which is how a change made by
                // UpdateLatency while not playing reaches the sender.
                _sender.IsRealtime = (Latency == Latency.Realtime);
                StreamingStatus = moderator ? previous : StreamingStatus.Playing;
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.play  EXCEPTION  {0}", ex);
                StreamingStatus = StreamingStatus.Stopped;
                throw;
            }
            finally {
                // Runs even when Start fails, so a failed attempt also starts a new two-second
                // window.
                UpdateLastTransition();
            }
        }
        /// <summary>
        /// Pauses the stream with the same result rules as PlayTask: a non-moderator failure throws
        /// PauseFailed, a negative moderator result throws ModeratorMode, and any other moderator
        /// result restores the earlier status. Unlike PlayTask it does not wait out the transition
        /// interval; it only sets the stamp in the finally block.
        /// </summary>
        protected override void PauseTask() {
            try {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.pause  endpoint= {0}", Endpoint);

                var previous = StreamingStatus;
                if (StreamingStatus != StreamingStatus.Paused)
                    StreamingStatus = StreamingStatus.Pausing;

                var result = _sender.Pause();
                var moderator = result.IsModeratorMode();
                if (result.Failed() && !moderator) {
                    throw new TaskException<string>(ErrorCode.PauseFailed, "Failed to pause", _sender.Error());
                }
                if (result < 0 && moderator)
                    throw new TaskException<string>(ErrorCode.ModeratorMode, "Failed to pause", _sender.Error());
                StreamingStatus = moderator ? previous : StreamingStatus.Paused;
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.pause  EXCEPTION  {0}", ex);

                StreamingStatus = StreamingStatus.Stopped;
                throw;
            }
            finally {
                UpdateLastTransition();
            }
        }
        /// <summary>
        /// Stops the stream without rethrowing: errors are logged and dropped. It returns at once
        /// when already stopped, before any login check.
        /// </summary>
        protected override void StopTask() {
            if (IsStopped)
                return;
            try {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.stop  endpoint= {0}", Endpoint);

                var previous = StreamingStatus;
                if (StreamingStatus != StreamingStatus.Stopped)
                    StreamingStatus = StreamingStatus.Stopping;

                var result = _sender.Stop();
                var moderator = result.IsModeratorMode();
                if (result.Failed() && !moderator)
                    throw new TaskException<string>(ErrorCode.StopFailed, "Failed to stop", _sender.Error());
                StreamingStatus = moderator ? previous : StreamingStatus.Stopped;
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.stop  EXCEPTION  {0}", ex);
            }
            finally {
                UpdateLastTransition();
                // Runs last, so StreamingStatus ends as Stopped on every path through the try
                // block, including when the stop call failed.
                StreamingStatus = StreamingStatus.Stopped;
            }
        }

        /// <summary>
        /// Sends the sender's own log to "&lt;dir&gt;\mirrorop.log" when the directory exists; for
        /// example "logs" gives "logs\mirrorop.log". A blank or missing directory turns logging off
        /// instead. Errors are logged, not thrown.
        /// </summary>
        protected override void EnableLoggingTask(string path) {
            try {
                if (!String.IsNullOrWhiteSpace(path) && Directory.Exists(path)) {
                    path = Path.Combine(path, Folder + ".log");
                    Log.Debug(Tag, "task.logging.enable  path= {0}", path);
                    _sender.SetLog(path, true);
                }
                else {
                    DisableLoggingTask();
                }
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", ex);
            }
        }
        /// <summary>
        /// Turns the sender's log off by passing a null path with the enable flag false; errors are
        /// logged and swallowed.
        /// </summary>
        protected override void DisableLoggingTask() {
            try {
                _sender.SetLog(null, false);
            }
            catch (Exception ex) {
                Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// The explicit fullscreen and quadrant positions map one-to-one. For any other position it
        /// reads the receiver's current view: an empty receiver gives Fullscreen; a receiver
        /// already in fullscreen gives Empty; otherwise it returns the first free quadrant in the
        /// order upper-left, upper-right, lower-left, lower-right. For example, with only
        /// upper-left taken it picks UpperRight, and with all four taken it returns Empty.
        /// </summary>
        private QuadView SelectQuadView(ScreenPosition position) {
            switch (position) {
                case ScreenPosition.Fullscreen:
                    return QuadView.Fullscreen;
                case ScreenPosition.FourUpperLeft:
                    return QuadView.UpperLeft;
                case ScreenPosition.FourUpperRight:
                    return QuadView.UpperRight;
                case ScreenPosition.FourLowerLeft:
                    return QuadView.LowerLeft;
                case ScreenPosition.FourLowerRight:
                    return QuadView.LowerRight;
                default: {
                    var view = _sender.ReceiverView;
                    if (view.IsEmpty())
                        return QuadView.Fullscreen;
                    if (view.IsFullscreen())
                        return QuadView.Empty;
                    if (!view.IsUpperLeft())
                        return QuadView.UpperLeft;
                    if (!view.IsUpperRight())
                        return QuadView.UpperRight;
                    if (!view.IsLowerLeft())
                        return QuadView.LowerLeft;
                    if (!view.IsLowerRight())
                        return QuadView.LowerRight;
                    return QuadView.Empty;
                }
            }
        }

        /// <summary>
        /// Attaches the handlers that mirror sender state into this service. LoggedOut and
        /// Disconnected share one handler, because both mean the stream is stopped and the
        /// connection is gone.
        /// </summary>
        void Register(ManagedMirrorOpSender sender) {
            sender.IsRemoteViewAlwaysOnChanged += OnSenderIsRemoteViewAlwaysOnChanged;
            sender.RemoteViewChanged += OnSenderRemoteViewChanged;
            sender.DisplayChanged += OnSenderDisplayChanged;
            sender.ViewChanged += OnSenderViewChanged;
            sender.UsernameChanged += OnSenderUsernameChanged;
            sender.CodeChanged += OnSenderCodeChanged;
            sender.MaxFpsChanged += OnSenderMaxFpsChanged;
            sender.IsRealtimeChanged += OnSenderIsRealtimeChanged;
            sender.VolumeChanged += OnSenderVolumeChanged;
            sender.QualityChanged += OnSenderQualityChanged;
            sender.PreferredCodecChanged += OnSenderPreferredCodecChanged;
            sender.LoggedIn += OnSenderLoggedIn;
            sender.LoggedOut += OnSenderDisconnected;
            sender.Started += OnSenderStarted;
            sender.Paused += OnSenderPaused;
            sender.Stopped += OnSenderStopped;
            sender.Disconnected += OnSenderDisconnected;
            sender.StateChanged += OnSenderStateChanged;
            sender.ReceiverAcked += OnSenderReceiverAcked;
        }
        /// <summary>
        /// Detaches the handlers. A null sender is ignored and any exception is swallowed, so
        /// CloseTask can call this unconditionally, even after InitializeTask failed.
        /// </summary>
        void Unregister(ManagedMirrorOpSender sender) {
            if (sender == null)
                return;
            try {
                sender.AudioProjectionChanged -= OnSenderAudioProjectionChanged;
                sender.IsRemoteViewAlwaysOnChanged -= OnSenderIsRemoteViewAlwaysOnChanged;
                sender.RemoteViewChanged -= OnSenderRemoteViewChanged;
                sender.DisplayChanged -= OnSenderDisplayChanged;
                sender.ViewChanged -= OnSenderViewChanged;
                sender.UsernameChanged -= OnSenderUsernameChanged;
                sender.CodeChanged -= OnSenderCodeChanged;
                sender.MaxFpsChanged -= OnSenderMaxFpsChanged;
                sender.IsRealtimeChanged -= OnSenderIsRealtimeChanged;
                sender.VolumeChanged -= OnSenderVolumeChanged;
                sender.QualityChanged -= OnSenderQualityChanged;
                sender.PreferredCodecChanged -= OnSenderPreferredCodecChanged;
                sender.LoggedIn -= OnSenderLoggedIn;
                sender.LoggedOut -= OnSenderDisconnected;
                sender.Started -= OnSenderStarted;
                sender.Paused -= OnSenderPaused;
                sender.Stopped -= OnSenderStopped;
                sender.Disconnected -= OnSenderDisconnected;
                sender.StateChanged -= OnSenderStateChanged;
                sender.ReceiverAcked -= OnSenderReceiverAcked;
            }
            catch {
            }
        }

        /// <summary>
        /// Like the other handlers here, it re-queues itself onto WorkQueue with the same arguments
        /// when raised off the task thread and returns, so properties are only written on the task
        /// thread. An enabled projection means not muted.
        /// </summary>
        void OnSenderAudioProjectionChanged(ManagedMirrorOpSender sender, bool enabled) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderAudioProjectionChanged), sender, enabled);
                return;
            }
            IsAudioMuted = !enabled;
        }
        /// <summary>
        /// When the receiver forces remote view on, it can no longer be toggled, so it is reported
        /// as unsupported and forced to enabled; UpdateIsRemoteViewEnabled then refuses changes.
        /// </summary>
        void OnSenderIsRemoteViewAlwaysOnChanged(ManagedMirrorOpSender sender, bool alwaysOn) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderIsRemoteViewAlwaysOnChanged), sender, alwaysOn);
                return;
            }
            IsRemoteViewSupported = !alwaysOn;
            if (alwaysOn)
                IsRemoteViewEnabled = true;
        }
        void OnSenderRemoteViewChanged(ManagedMirrorOpSender sender, bool enabled) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderRemoteViewChanged), sender, enabled);
                return;
            }
            IsRemoteViewEnabled = enabled;
        }
        /// <summary>
        /// The reverse of the mapping in UpdateVideoSource: Primary and Extended map by name, and
        /// any other display number is cast straight to a VideoSource.
        /// </summary>
        void OnSenderDisplayChanged(ManagedMirrorOpSender sender, Display old, Display @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, Display, Display>(OnSenderDisplayChanged), sender, old, @new);
                return;
            }
            switch (@new) {
                case Display.Primary:
                    VideoSource = VideoSource.Primary;
                    break;
                case Display.Extended:
                    VideoSource = VideoSource.Extended;
                    break;
                default:
                    VideoSource = (VideoSource) @new;
                    break;
            }
        }
        /// <summary>
        /// Only single, named views are mapped. A value that combines several quadrant bits matches
        /// no case and leaves ScreenPosition unchanged.
        /// </summary>
        void OnSenderViewChanged(ManagedMirrorOpSender sender, QuadView old, QuadView @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, QuadView, QuadView>(OnSenderViewChanged), sender, old, @new);
                return;
            }
            switch (@new) {
                case QuadView.Empty:
                    ScreenPosition = ScreenPosition.None;
                    break;
                case QuadView.Fullscreen:
                    ScreenPosition = ScreenPosition.Fullscreen;
                    break;
                case QuadView.UpperLeft:
                    ScreenPosition = ScreenPosition.FourUpperLeft;
                    break;
                case QuadView.UpperRight:
                    ScreenPosition = ScreenPosition.FourUpperRight;
                    break;
                case QuadView.LowerLeft:
                    ScreenPosition = ScreenPosition.FourLowerLeft;
                    break;
                case QuadView.LowerRight:
                    ScreenPosition = ScreenPosition.FourLowerRight;
                    break;
            }
        }
        void OnSenderUsernameChanged(ManagedMirrorOpSender sender, string old, string @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, string, string>(OnSenderUsernameChanged), sender, old, @new);
                return;
            }
            Username = @new;
        }
        /// <summary>
        /// The sender's code becomes the service's Passcode.
        /// </summary>
        void OnSenderCodeChanged(ManagedMirrorOpSender sender, string old, string @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, string, string>(OnSenderCodeChanged), sender, old, @new);
                return;
            }
            Passcode = @new;
        }
        void OnSenderMaxFpsChanged(ManagedMirrorOpSender sender, int old, int @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, int, int>(OnSenderMaxFpsChanged), sender, old, @new);
                return;
            }
            VideoMaxFps = @new;
        }
        /// <summary>
        /// The sender exposes realtime only as a flag, so false is always reported as Balanced,
        /// whichever non-realtime Latency was set before.
        /// </summary>
        void OnSenderIsRealtimeChanged(ManagedMirrorOpSender sender, bool realtime) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderIsRealtimeChanged), sender, realtime);
                return;
            }
            Latency = realtime ? Latency.Realtime : Latency.Balanced;
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException for values above Int32.MaxValue; volumes in the
        /// 0..100 range set by UpdateAudioVolume convert exactly.
        /// </summary>
        void OnSenderVolumeChanged(ManagedMirrorOpSender sender, UInt32 old, UInt32 @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, UInt32, UInt32>(OnSenderVolumeChanged), sender, old, @new);
                return;
            }
            AudioVolume = System.Convert.ToInt32(@new);
        }
        void OnSenderQualityChanged(ManagedMirrorOpSender sender, int old, int @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, int, int>(OnSenderQualityChanged), sender, old, @new);
                return;
            }
            VideoQuality = @new;
        }
        /// <summary>
        /// Maps the sender's codec back to the service enum; an unmapped codec leaves VideoCodec
        /// unchanged.
        /// </summary>
        void OnSenderPreferredCodecChanged(ManagedMirrorOpSender sender, MirrorOp.Managed.VideoCodec old, MirrorOp.Managed.VideoCodec @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, MirrorOp.Managed.VideoCodec, MirrorOp.Managed.VideoCodec>(OnSenderPreferredCodecChanged), sender, old, @new);
                return;
            }
            switch (@new) {
                case MirrorOp.Managed.VideoCodec.Auto:
                    VideoCodec = VideoCodec.Auto;
                    break;
                case MirrorOp.Managed.VideoCodec.Jpeg:
                    VideoCodec = VideoCodec.JPEG;
                    break;
                case MirrorOp.Managed.VideoCodec.H264:
                    VideoCodec = VideoCodec.H264;
                    break;
            }
        }

        /// <summary>
        /// Only the connection state is updated here; LoginStatus is set by LoginTask itself.
        /// </summary>
        void OnSenderLoggedIn(ManagedMirrorOpSender sender) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderLoggedIn), sender);
                return;
            }
            ConnectionStatus = ConnectionStatus.Connected;
        }
        void OnSenderStarted(ManagedMirrorOpSender sender) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderStarted), sender);
                return;
            }
            StreamingStatus = StreamingStatus.Playing;
        }
        void OnSenderPaused(ManagedMirrorOpSender sender) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderPaused), sender);
                return;
            }
            StreamingStatus = StreamingStatus.Paused;
        }
        void OnSenderStopped(ManagedMirrorOpSender sender) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderStopped), sender);
                return;
            }
            StreamingStatus = StreamingStatus.Stopped;
        }
        /// <summary>
        /// Also handles LoggedOut. It sets Stopped before Disconnected, so no observer sees a
        /// disconnected session that is still playing.
        /// </summary>
        void OnSenderDisconnected(ManagedMirrorOpSender sender) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderDisconnected), sender);
                return;
            }

            StreamingStatus = StreamingStatus.Stopped;
            ConnectionStatus = ConnectionStatus.Disconnected;
        }
        /// <summary>
        /// Mirrors the sender's playing state into StreamingStatus; any state other than Stop, Run
        /// or Pause is ignored.
        /// </summary>
        void OnSenderStateChanged(ManagedMirrorOpSender sender, PlayingState old, PlayingState @new) {
            if (!WorkQueue.IsTaskThread) {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, PlayingState, PlayingState>(OnSenderStateChanged), sender, old, @new);
                return;
            }

            switch (@new) {
                case PlayingState.Stop:
                    StreamingStatus = StreamingStatus.Stopped;
                    break;
                case PlayingState.Run:
                    StreamingStatus = StreamingStatus.Playing;
                    break;
                case PlayingState.Pause:
                    StreamingStatus = StreamingStatus.Paused;
                    break;
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one does not switch to the task thread;
        /// RaiseResponseTime runs on whatever thread raised the event, and time is treated as
        /// milliseconds.
        /// </summary>
        void OnSenderReceiverAcked(ManagedMirrorOpSender sender, UInt32 count, UInt32 time) {
            RaiseResponseTime(count, TimeSpan.FromMilliseconds(time));
        }

        protected override void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer) {
        }

        /// <summary>
        /// Read-only view of a ReceiverEndpoint tied to the sender service that produced it. Vendor
        /// and product text are fixed at construction from the receiver's ids. The capability flags
        /// are computed from ProductId: only ProductUnifyMediaEx receivers lack volume, quad layout
        /// and remote view support.
        /// </summary>
        private class AwindZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint {
            private readonly AwindZalbeRaSender _service;
            private readonly ReceiverEndpoint _receiver;
            private readonly string _vendor;

            private readonly string _product;

            internal AwindZalbeRaReceiverEndpoint(AwindZalbeRaSender service, ReceiverEndpoint receiver) {
                _service = service;
                _receiver = receiver;
                // Both vendor ids listed here take the manufacturer name from the service's
                // LibraryInformation; any other vendor id gets a fixed manufacturer string.
                switch (receiver.VendorId) {
                    case VendorIdCode.VendorAwind:
                    case VendorIdCode.VendorMirrowOp:
                        _vendor = _service.Library.Manufacturer;
                        break;
                    default:
                        _vendor = "Crestron Electronics, Inc.";
                        break;
                }
                switch (receiver.ProductId) {
                    case ProductIdCode.ProductReceiver:
                    case ProductIdCode.ProductWallVirgil:
                        _product = "AM-100";
                        break;
                    case ProductIdCode.ProductUsbDongle:
                        _product = "AM-101";
                        break;
                    // Endpoints whose ProductId is ProductManualIP get a localized resource string
                    // as their product name; unknown product ids get an empty string.
                    case ProductIdCode.ProductManualIP:
                        _product = Properties.Resources.AM22_User_Entered_Endpoint;
                        break;
                    case ProductIdCode.ProductUnifyMediaEx:
                        _product = "Crestron Mercury™ CCS-UC";
                        break;
                    default:
                        _product = String.Empty;
                        break;
                }
            }

            public IZalbeRaSender Service {
                get { return _service; }
            }
            public string Vendor {
                get { return _vendor; }
            }
            public string Product {
                get { return _product; }
            }
            public string Version {
                get { return _receiver.Version; }
            }
            public string Hostname {
                get { return _receiver.Hostname; }
            }
            public string Address {
                get { return _receiver.Address; }
            }
            /// <summary>
            /// Receivers wrapped here never expose a connection code, so Code is always empty.
            /// </summary>
            public string Code {
                get { return String.Empty; }
            }
            public bool IsLoginRequired {
                get { return _receiver.IsLoginRequired; }
            }
            /// <summary>
            /// Always true, even for endpoints created by QueryTask from a typed address rather
            /// than by discovery.
            /// </summary>
            public bool IsDiscovered {
                get { return true; }
            }
            public bool IsAudioVolumeSupported {
                get { return _receiver.ProductId != ProductIdCode.ProductUnifyMediaEx; }
            }
            public bool IsRemoteAudioMuteSupported {
                get { return false; }
            }
            public bool IsQuadLayoutSupported {
                get { return _receiver.ProductId != ProductIdCode.ProductUnifyMediaEx; }
            }
            public bool IsRemoteViewSupported {
                get { return _receiver.ProductId != ProductIdCode.ProductUnifyMediaEx; }
            }
            public bool IsProjectionLocked {
                get { return false; }
            }
            public bool IsCanvasSupported {
                get { return false; }
            }

            public bool IsPersisted {
                get { return false; }
            }
            /// <summary>
            /// Stored only here; ToString prints it only when it is later than forty years before
            /// today.
            /// </summary>
            public DateTime LastConnected { get; set; }

            /// <summary>
            /// Builds text of the form "Endpoint.&lt;Technology&gt;[...]" from the endpoint's
            /// fields. A false flag is passed as an empty string. LastConnected passes the 40-year
            /// check only when it has been set to a real date; the default DateTime (year 1) fails
            /// it and contributes an empty string, while a set value is printed in sortable "s"
            /// form such as "2020-05-01T09:30:00".
            /// </summary>
            public override string ToString() {
                var builder = new StringBuilder();
                var separated = false;
                return builder.AppendFormat("Endpoint.{0}", _service.Library.Technology).Append("[")
                    .Append(Hostname, ref separated)
                    .Append(Address, ref separated)
                    .Append(Code, ref separated)
                    .Append(Vendor, ref separated)
                    .Append(Product, ref separated)
                    .Append(Version, ref separated)
                    .Append(IsLoginRequired ? "login-required" : String.Empty, ref separated)
                    .Append(IsDiscovered ? "discovered" : String.Empty, ref separated)
                    .Append(IsAudioVolumeSupported ? "volume-supported" : String.Empty, ref separated)
                    .Append(IsQuadLayoutSupported ? "quad-view-supported" : String.Empty, ref separated)
                    .Append((LastConnected > DateTime.Today.AddYears(-40)) ? LastConnected.ToString("s") : String.Empty, ref separated)
                    .Append("]")
                    .ToString();
            }
        }
    }
}
