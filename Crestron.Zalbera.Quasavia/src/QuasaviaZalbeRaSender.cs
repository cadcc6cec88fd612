/*
 * Adapts the MirrorOp managed sender to the ZalbeRaSender base class. InitializeTask resets the
 * base properties to defaults, creates the sender and subscribes to its events; CloseTask
 * unsubscribes and drops it, so the other tasks only work between the two. Login tasks connect to
 * a receiver and push audio and remote-view state to it; Play, Pause and Stop drive streaming and
 * share a timestamp that keeps a start at least two seconds after the previous transport command.
 * Update* overrides push base property changes into the sender, and OnSender* handlers copy sender
 * events back into base properties on the work-queue thread.
 */
using Crestron.Zalbera.Presentation.Core.Utilities;
using MirrorOp.Managed;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Sender;

using ErrorCode = Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode;
using VideoCodec = Crestron.Zalbera.Presentation.Core.Enums.VideoCodec;

namespace Crestron.Zalbera.Quasavia
{
    public partial class QuasaviaZalbeRaSender : ZalbeRaSender
    {
        /// <summary>
        /// Passed to the base constructor and used as the tag on every log entry from this class.
        /// </summary>
        private const string Tag = "quasavia";

        /// <summary>
        /// Advertised codecs. UpdateVideoCodec also maps H264, and InitializeTask sets H264 as the
        /// default.
        /// </summary>
        private static readonly IEnumerable<VideoCodec> _videoCodecsSupported = new VideoCodec[] { VideoCodec.H265, VideoCodec.H265_QuasaviaLl };
        /// <summary>
        /// Minimum gap CheckLastTransition enforces before a start, measured from the last play,
        /// pause or stop.
        /// </summary>
        private static readonly TimeSpan TransportTransitionInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Guards _lastTransportTransition, which is written after each play, pause and stop and
        /// read before each start.
        /// </summary>
        private          readonly    object             _lastTransportTransitionLock = new object();
        /// <summary>
        /// Holds Time.Elapsed at the last transport command. It starts at zero, so the first play
        /// waits only if Time.Elapsed is still under two seconds.
        /// </summary>
        private TimeSpan                               _lastTransportTransition     = TimeSpan.Zero;
        /// <summary>
        /// Null until InitializeTask creates it, and set back to null by CloseTask. Every Update*
        /// override and task method dereferences it without a null check.
        /// </summary>
        private ManagedMirrorOpSender                  _sender;

        public QuasaviaZalbeRaSender(string path)
            : base(Tag, LibraryInformation(path))
        {
        }

        public static string                                      Folder                       { get { return "mirrorop"; } }
        public static void                                        SetLibraryInfo()             { ZalbeRaSender.SetLibraryInfo(LibraryInformation, Folder); }
        /// <summary>
        /// The library is expected under the given path joined with Folder, with the file name and
        /// label given here.
        /// </summary>
        public static LibraryInformation                          LibraryInformation(string path) { return new LibraryInformation(Crestron.Zalbera.Presentation.Core.Utilities.LibraryInformation.TypeOfLibrary.Fork, "Quasavia, Inc.", "MirrorOp", Path.Combine(path, Folder), "MirrorOpSenderC.dll", "ZalbeRa-v1"); }

        internal ReceiverEndpointList                             ReceiverEndpointListTestObject  { get; set; }
        internal ReceiverEndpoint                                 ReceiverEndpointTestObject      { get; set; }
        internal ManagedMirrorOpSender                            ManagedMirrorOpSenderTestObject { get; set; }

        public override IEnumerable<VideoCodec> VideoCodecsSupported { get { return _videoCodecsSupported; } }

        #region Properties

        /// <summary>
        /// Only reports whether the name changed, using ordinary string equality. Nothing is pushed
        /// to the sender; LoginTask passes the username directly.
        /// </summary>
        protected override bool UpdateUsername(string old, string @new)
        {
            return !string.Equals(old, @new);
        }
        /// <summary>
        /// While stopped the new position is only recorded. Otherwise playback restarts at the new
        /// position and is paused again if it was paused, so the pause state survives the move.
        /// </summary>
        protected override bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new)
        {
            if (old == @new) return false;

            if (IsStopped)
                return true;

            // Captured before PlayTask, because a successful PlayTask sets StreamingStatus to
            // Playing.
            var paused = IsPaused;

            PlayTask(@new);

            if (paused)
                PauseTask();

            return true;
        }
        /// <summary>
        /// The sender is updated only while playing. PlayTask sets IsRealtime from Latency on every
        /// start, so a change made while stopped takes effect at the next play.
        /// </summary>
        protected override bool UpdateLatency(Latency old, Latency @new)
        {
            if (old == @new) return false;

            if (!IsPlaying) return true;

            _sender.IsRealtime = @new == Latency.Realtime;

            return true;
        }
        /// <summary>
        /// A codec with no library equivalent returns false and leaves the sender's preference as
        /// it was.
        /// </summary>
        protected override bool UpdateVideoCodec(VideoCodec old, VideoCodec @new)
        {
            if (old == @new) return false;

            MirrorOp.Managed.VideoCodec newCodec;
            switch (@new)
            {
                case VideoCodec.H264: newCodec = MirrorOp.Managed.VideoCodec.H264; break;
                case VideoCodec.H265: newCodec = MirrorOp.Managed.VideoCodec.H265; break;
                case VideoCodec.H265_QuasaviaLl: newCodec = MirrorOp.Managed.VideoCodec.H265_QuasaviaLl; break;
                default: return false;
            }

            _sender.PreferredCodec = newCodec;

            return true;
        }
        protected override bool UpdateVideoMaxFps(int old, int @new)
        {
            if (old == @new) return false;

            // Accepts 1 to 30 inclusive; for example 60 throws ValueOutOfRange before the sender
            // is touched.
            if (@new < 1 || @new > 30) throw new TaskException(ErrorCode.ZalbeRaSender_ValueOutOfRange, string.Format("Property out of range, must be between ({0} .. {1})", 1, 30));

            _sender.MaxFps = @new;

            return true;
        }
        /// <summary>
        /// Resolution and bitrate changes are accepted without any call to the sender.
        /// </summary>
        protected override bool UpdateVideoMaxResolution(System.Windows.Size old, System.Windows.Size @new)
        {
            return true;
        }
        protected override bool UpdateVideoMaxBitrate(int old, int @new)
        {
            return true;
        }
        protected override bool UpdateVideoQuality(int old, int @new)
        {
            if (old == @new) return false;

            // Quality must lie in 0 to 100 inclusive; a value outside it throws before the sender
            // is touched.
            if (@new < 0 || @new > 100) throw new TaskException(ErrorCode.ZalbeRaSender_ValueOutOfRange, string.Format("Property out of range, must be between ({0} .. {1})", 0, 100));

            _sender.Quality = @new;

            return true;
        }
        /// <summary>
        /// None is refused by returning false. Primary and secondary map to the library's named
        /// displays. The result is whether SetDisplay reports success.
        /// </summary>
        protected override bool UpdateVideoSource(VideoSource old, VideoSource @new)
        {
            if (old == @new) return false;

            MirrorOp.Managed.Display source;
            switch (@new)
            {
                case VideoSource.None: return false;
                case VideoSource.DisplayPrimary: source = Display.Primary; break;
                case VideoSource.DisplaySecondary: source = Display.Secondary; break;
                default:
                    // Any other source is treated as a raw display number. For example
                    // (VideoSource)3 becomes (Display)3, while 0 or 255 and above throw.
                    int display = (int) @new;
                    if (display <= 0 || display >= 255) throw new TaskException(ErrorCode.ZalbeRaSender_ValueOutOfRange, "Property out of range");
                    source = (Display) @new;
                    break;
            }

            return _sender.SetDisplay(source).IsSuccessful();
        }
        protected override bool UpdateIsAudioMuted(bool old, bool @new)
        {
            if (old == @new) return false;

            _sender.AudioProjection = @new;
            _sender.AudioProjection = old;

            return true;
        }
        protected override bool UpdateAudioVolume(int old, int @new)
        {
            if (old == @new) return false;

            // The range check keeps the value non-negative, so the cast to uint cannot wrap.
            if (@new < 0 || @new > 100) throw new TaskException(ErrorCode.ZalbeRaSender_ValueOutOfRange, string.Format("Property out of range, must be between ({0} .. {1})", 0, 100));

            _sender.Volume = (uint) @new;

            return true;
        }
        protected override bool UpdateIsRemoteViewEnabled(bool old, bool @new)
        {
            if (old == @new) return false;

            // Throws when the connected receiver cannot toggle remote view, as set by LoginTask or
            // OnSenderIsRemoteViewAlwaysOnChanged.
            if (!IsRemoteViewSupported) throw new TaskException(ErrorCode.ZalbeRaSender_PropertyNotSettable, "Property not settable");

            // Written twice so the sender sees a change that ends at the new value, even if it
            // already held that value.
            _sender.RemoteView = old;
            _sender.RemoteView = @new;

            return true;
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Runs by ServiceStatus: Loaded returns without work, Loading and Unloading throw, and
        /// Unloaded does a full load. On any exception the status returns to Unloaded, the error is
        /// logged and rethrown.
        /// </summary>
        protected override void InitializeTask()
        {
            try
            {
                Log.Info(Tag, "task.initialize  STARTED");

                switch (ServiceStatus)
                {
                    case ServiceStatus.Loaded: return;
                    case ServiceStatus.Loading: throw new TaskException(ErrorCode.ZalbeRaSender_LoadingFailure, "Service is stuck in the loading state");
                    case ServiceStatus.Unloading: throw new TaskException(ErrorCode.ZalbeRaSender_LoadingFailure, "Service is stuck in the unloading state");
                    case ServiceStatus.Unloaded:
                        // Loading is set first, so a second call during this load reports the
                        // service as stuck instead of loading twice.
                        ServiceStatus         = ServiceStatus.Loading;
                        ConnectionStatus      = ConnectionStatus.None;
                        StreamingStatus       = StreamingStatus.None;
                        Username              = string.Empty;
                        Passcode              = string.Empty;
                        Endpoint              = null;
                        ScreenLayout          = ScreenLayout.FullScreen;
                        ScreenPosition        = ScreenPosition.Any;
                        OccupiedScreenPosition= ScreenPosition.None;
                        Latency               = Latency.Realtime;
                        VideoCodec            = VideoCodec.H264;
                        VideoMaxFps           = 30;
                        VideoMaxResolution    = System.Windows.Size.Empty;
                        VideoMaxBitrate       = 5000000;
                        VideoQuality          = 100;
                        VideoSource           = VideoSource.None;
                        IsAudioMuted          = false;
                        IsAudioVolumeSupported= false;
                        AudioVolume           = 100;
                        IsRemoteViewSupported = true;
                        IsRemoteViewEnabled   = true;

                        // The sender is created only after every base property has its default
                        // value.
                        _sender = ManagedMirrorOpSender.Create();

                        // Handlers are attached before Initialize, so events the sender raises
                        // while initializing are already observed.
                        Register(_sender);

                        _sender.Initialize();

                        ServiceStatus = ServiceStatus.Loaded;
                        break;
                    default: throw new TaskException(ErrorCode.ZalbeRaSender_LoadingFailure, string.Format("Unknown service state ({0})", ServiceStatus));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", ex);

                ServiceStatus = ServiceStatus.Unloaded;

                throw;
            }
            finally
            {
                Log.Info(Tag, "task.initialize  COMPLETE");
            }
        }
        /// <summary>
        /// Unregisters first, even when already unloaded. Then it disconnects and marks the service
        /// Unloaded. Exceptions are logged but not rethrown, and the finally block always clears
        /// _sender, so InitializeTask must run again before any other task.
        /// </summary>
        protected override void CloseTask()
        {
            // A local copy keeps the instance that Unregister detaches, since _sender is cleared
            // in the finally block.
            var sender = _sender;
            try
            {
                Unregister(sender);

                // This early return still reaches the finally block, so _sender is cleared even
                // when nothing was loaded.
                if (IsUnloaded) return;

                Log.Info(Tag, "task.close  STARTED");

                ServiceStatus = ServiceStatus.Unloading;

                // If this throws, the catch swallows it and ServiceStatus stays Unloading.
                SafelyDisconnectTask();

                ServiceStatus = ServiceStatus.Unloaded;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.close  EXCEPTION  {0}", ex);
            }
            finally
            {
                _sender = null;

                Log.Info(Tag, "task.close  COMPLETE");
            }
        }
        /// <summary>
        /// Closes the current sender and loads the service again from its defaults, as
        /// InitializeTask does. On failure the status ends Unloaded.
        /// </summary>
        protected override void ReInitializeTask()
        {
            Log.Info(Tag, "task.reinitialize  STARTED");

            // CloseTask does not rethrow, so InitializeTask always runs. If the close left the
            // status at Unloading, InitializeTask throws "stuck in the unloading state".
            CloseTask();
            InitializeTask();
        }
        protected override IZalbeRaReceiverEndpoint QueryTask(string address)
        {
            try
            {
                Log.Debug(Tag, "task.query  address= {0}", address);

                ReceiverEndpoint receiver = null;
                // A failed library call and a null result are both treated as failure, and the
                // library's error text is attached to the exception.
                if (_sender.GetReceiverEndpoint(address, out receiver).Failed() || receiver == null) throw new TaskException<string>(ErrorCode.ZalbeRaSender_QueryFailure, string.Format("Failed to query {0}", address), _sender.Error());

                // Each successful query wraps the receiver in a new endpoint object.
                return new QuasaviaZalbeRaReceiverEndpoint(this, receiver);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.query  EXCEPTION  {0}", ex);

                throw;
            }
        }
        protected override IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask(TimeSpan scanTime, int retries)
        {
            try
            {
                Log.Debug(Tag, "task.discover");

                ReceiverEndpointList list;
                if (_sender.DiscoverReceivers(out list).Failed() || list == null) throw new TaskException<string>(ErrorCode.ZalbeRaSender_DiscoveryFailure, "Failed to discover", _sender.Error());

                // Copied into a List so each receiver is wrapped once, rather than again each time
                // the result is enumerated.
                return new List<IZalbeRaReceiverEndpoint>(list.Endpoints.Select(r => new QuasaviaZalbeRaReceiverEndpoint(this, r)));
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", ex);

                throw;
            }
        }
        /// <summary>
        /// Overload for an address: it drops any logged-in session, marks Connecting and Logging,
        /// resolves the address with QueryTask and hands the endpoint to the other overload. Any
        /// failure resets both statuses to None and rethrows.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
        {
            try
            {
                if (LoginStatus == LoginStatus.Logged)
                    SafelyDisconnectTask();

                ConnectionStatus = ConnectionStatus.Connecting;
                LoginStatus      = LoginStatus.Logging;
                Username         = username;

                var endpoint = QueryTask(address);

                return LoginTask(endpoint, username, passcode);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.login  address= {0}  EXCEPTION  {2}", address, passcode, ex);

                LoginStatus      = LoginStatus.None;
                ConnectionStatus = ConnectionStatus.None;

                throw;
            }
        }
        /// <summary>
        /// Connects through the library, then pushes the current audio and remote-view state to the
        /// receiver. It copies the endpoint's capability flags and occupied quadrants into the base
        /// state. Connected and Logged are set only at the end, so a failure on the way leaves both
        /// at None.
        /// </summary>
        protected override IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode)
        {
            try
            {
                if (LoginStatus == LoginStatus.Logged)
                    SafelyDisconnectTask();

                Log.Debug(Tag, "task.login  endpoint= {0}  username= {1}  passcode= {2}", endpoint, DataProtectionExtensions.Instance.Hash(username), DataProtectionExtensions.Instance.Hash(passcode));

                ConnectionStatus = ConnectionStatus.Connecting;
                LoginStatus      = LoginStatus.Logging;
                Username         = username;

                // A LoginRejected library code becomes LoginFailure, and any other failure becomes
                // ConnectionFailure.
                if (_sender.Login(endpoint.Address, username, passcode).Failed())
                {
                    if (_sender.ErrorCode == (int)ErrorCodes.LoginRejected) throw new TaskException<string>(ErrorCode.ZalbeRaSender_LoginFailure, "Login rejected", _sender.Error());

                    throw new TaskException<string>(ErrorCode.ZalbeRaSender_ConnectionFailure, "Failed to connect", _sender.Error());
                }

                // force setting audio-projection to notify device
                _sender.AudioProjection = IsAudioMuted;
                // The last write wins, so audio projection is left on exactly when the sender is
                // not muted.
                _sender.AudioProjection = !IsAudioMuted;

                // Endpoint is assigned only after the library login succeeds.
                Endpoint = endpoint;

                // force setting remote-view to notify device
                var remoteSupported = endpoint.IsRemoteViewSupported;

                IsRemoteViewSupported = remoteSupported;
                // A receiver without remote view forces the flag off. Otherwise the current
                // setting is written inverted and then restored, so the receiver sees a change
                // ending at that setting.
                if (!remoteSupported)
                {
                    IsRemoteViewEnabled = false;
                }
                else
                {
                    var remoteEnabled = IsRemoteViewEnabled;

                    _sender.RemoteView = !remoteEnabled;
                    _sender.RemoteView = remoteEnabled;
                }

                IsAudioVolumeSupported = endpoint.IsAudioVolumeSupported;

                // Quad layout is chosen whenever the receiver supports it, otherwise full screen.
                ScreenLayout = endpoint.IsQuadLayoutSupported
                             ? ScreenLayout.Quad
                             : ScreenLayout.FullScreen;

                // Reads which quadrants the receiver already shows, so OccupiedScreenPosition is
                // current once the login reports success.
                SetOccupiedPosition();

                ConnectionStatus = ConnectionStatus.Connected;
                LoginStatus      = LoginStatus.Logged;

                return endpoint;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.login  endpoint= {0}  EXCEPTION  {2}", endpoint, passcode, ex);

                LoginStatus      = LoginStatus.None;
                ConnectionStatus = ConnectionStatus.None;

                throw;
            }
        }
        /// <summary>
        /// Converts the sender's receiver view into screen-position flags. Empty maps to None,
        /// View0 to Full, and any other value to the OR of its quadrant bits. For example
        /// View1|View3 gives UpperLeft|LowerLeft.
        /// </summary>
        private void SetOccupiedPosition()
        {
            var view = _sender.ReceiverView;
            if (view == QuadView.Empty)
            {
                OccupiedScreenPosition = ScreenPosition.None;
                return;
            }
            if (view == QuadView.View0)
            {
                OccupiedScreenPosition = ScreenPosition.Full;
                return;
            }

            var accumulator = ScreenPosition.None;
            if ((view & QuadView.View1) != 0) accumulator |= ScreenPosition.UpperLeft;
            if ((view & QuadView.View2) != 0) accumulator |= ScreenPosition.UpperRight;
            if ((view & QuadView.View3) != 0) accumulator |= ScreenPosition.LowerLeft;
            if ((view & QuadView.View4) != 0) accumulator |= ScreenPosition.LowerRight;

            OccupiedScreenPosition = accumulator;
        }
        /// <summary>
        /// Does nothing when already disconnected. Otherwise it stops any stream before logging
        /// out. Errors are logged and swallowed, and both statuses end at None in every case.
        /// </summary>
        protected override void DisconnectTask()
        {
            if (IsDisconnected) return;

            try
            {
                Log.Debug(Tag, "task.disconnect  endpoint= {0}", Endpoint);

                ConnectionStatus = ConnectionStatus.Disconnecting;
                LoginStatus      = LoginStatus.Logoff;

                SafelyStopTask();
                _sender.Logout();
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", ex);
            }
            finally
            {
                LoginStatus      = LoginStatus.None;
                ConnectionStatus = ConnectionStatus.None;
            }
        }
        protected override void PlayTask()
        {
            PlayTask(ScreenPosition);
        }
        /// <summary>
        /// Blocks the calling thread until the interval has passed since the last transport
        /// command. For example, a command at 10.0 s followed by a play at 11.5 s sleeps 0.5 s.
        /// </summary>
        private void CheckLastTransition()
        {
            var timeSinceLast = TimeSpan.Zero;
            lock (_lastTransportTransitionLock) timeSinceLast = Time.Elapsed - _lastTransportTransition;

            if (timeSinceLast < TransportTransitionInterval)
            {
                var wait = TransportTransitionInterval - timeSinceLast;

                Log.Error(Tag, $"wait! hold-on, you are moving too fast, need to wait= ${wait}");

                Thread.Sleep(wait);
            }
        }
        private void UpdateLastTransition()
        {
            lock (_lastTransportTransitionLock) _lastTransportTransition = Time.Elapsed;
        }
        /// <summary>
        /// Requires a login, marks Starting unless already playing, waits out the transition
        /// interval, then starts the sender on the quadrant SelectQuadView picks. The timestamp is
        /// recorded in the finally block, so failed attempts also delay the next start.
        /// </summary>
        private void PlayTask(ScreenPosition position)
        {
            try
            {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.play  endpoint= {0}", Endpoint);

                var old = StreamingStatus;

                if (StreamingStatus != StreamingStatus.Playing) StreamingStatus = StreamingStatus.Starting;

                CheckLastTransition();

                var quad = SelectQuadView(position);

                var errorCode = _sender.Start(quad);
                // In moderator mode a negative code throws ModeratorRequired. A non-negative code
                // is accepted, but the status goes back to its previous value until a sender event
                // sets it.
                var attended  = errorCode.IsModeratorMode();

                // Outside moderator mode, any failure throws StartingFailure.
                if (errorCode.Failed() && !attended) throw new TaskException<string>(ErrorCode.ZalbeRaSender_StartingFailure, "Failed to play", _sender.Error());
                if (errorCode < 0      &&  attended) throw new TaskException<string>(ErrorCode.ZalbeRaSender_ModeratorRequired, "Failed to play", _sender.Error());

                // Applied after each start, which lets UpdateLatency skip the sender while not
                // playing.
                _sender.IsRealtime  = Latency == Latency.Realtime;

                StreamingStatus = attended
                                ? old
                                : StreamingStatus.Playing;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.play  EXCEPTION  {0}", ex);

                // Any failure, including a failed login check, leaves StreamingStatus at None
                // before rethrowing.
                StreamingStatus = StreamingStatus.None;

                throw;
            }
            finally
            {
                UpdateLastTransition();
            }
        }
        /// <summary>
        /// Same outcome rules as PlayTask, using Pause. It does not wait on the interval itself but
        /// records the timestamp, so a play right after a pause waits.
        /// </summary>
        protected override void PauseTask()
        {
            try
            {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.pause  endpoint= {0}", Endpoint);

                var old = StreamingStatus;

                if (StreamingStatus != StreamingStatus.Paused) StreamingStatus = StreamingStatus.Pausing;

                var errorCode = _sender.Pause();
                var attended  = errorCode.IsModeratorMode();

                if (errorCode.Failed() && !attended) throw new TaskException<string>(ErrorCode.ZalbeRaSender_PausingFailure, "Failed to pause", _sender.Error());
                if (errorCode < 0      &&  attended) throw new TaskException<string>(ErrorCode.ZalbeRaSender_ModeratorRequired, "Failed to pause", _sender.Error());

                StreamingStatus = attended
                                ? old
                                : StreamingStatus.Paused;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.pause  EXCEPTION  {0}", ex);

                StreamingStatus = StreamingStatus.None;

                throw;
            }
            finally
            {
                UpdateLastTransition();
            }
        }
        /// <summary>
        /// Does nothing when already stopped. Errors are only logged, not rethrown. The finally
        /// block records the timestamp and sets StreamingStatus to None in every case, which
        /// overrides the previous value restored in moderator mode.
        /// </summary>
        protected override void StopTask()
        {
            if (IsStopped) return;

            try
            {
                EnsureLoggedIn();

                Log.Debug(Tag, "task.stop  endpoint= {0}", Endpoint);

                var old = StreamingStatus;

                if (StreamingStatus != StreamingStatus.None) StreamingStatus = StreamingStatus.Stopping;

                var errorCode  = _sender.Stop();
                var attended   = errorCode.IsModeratorMode();

                if (errorCode.Failed() && !attended) throw new TaskException<string>(ErrorCode.ZalbeRaSender_StoppingFailure, "Failed to stop", _sender.Error());

                StreamingStatus = attended
                                ? old
                                : StreamingStatus.None;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.stop  EXCEPTION  {0}", ex);
            }
            finally
            {
                UpdateLastTransition();
                StreamingStatus = StreamingStatus.None;
            }
        }
        /// <summary>
        /// Audio cannot be started or stopped separately from video; both audio tasks always throw
        /// NotSupported.
        /// </summary>
        protected override void StartAudioTask()
        {
            throw new TaskException(ErrorCode.ZalbeRaSender_NotSupported, "No support for independent audio");
        }
        protected override void StopAudioTask()
        {
            throw new TaskException(ErrorCode.ZalbeRaSender_NotSupported, "No support for independent audio");
        }
        /// <summary>
        /// For an existing directory, the library logs to "mirrorop.log" inside it. A blank or
        /// missing path turns library logging off. Errors are logged, not rethrown.
        /// </summary>
        protected override void EnableLoggingTask(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
                {
                    path = Path.Combine(path, Folder + ".log");

                    Log.Debug(Tag, "task.logging.enable  path= {0}", path);

                    _sender.SetLog(path, true);
                }
                else DisableLoggingTask();
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", ex);
            }
        }
        protected override void DisableLoggingTask()
        {
            try
            {
                _sender.SetLog(null, false);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", ex);
            }
        }
        /// <summary>
        /// An explicit position maps straight to its quadrant. For any other position the
        /// receiver's current view decides. An empty receiver gives full screen, and a full-screen
        /// occupant gives Empty. Otherwise it returns the first free quadrant in the order
        /// upper-left, upper-right, lower-left, lower-right; with only upper-left taken, the result
        /// is View2.
        /// </summary>
        private QuadView SelectQuadView(ScreenPosition position)
        {
            switch (position)
            {
                case ScreenPosition.Full:       return QuadView.View0;
                case ScreenPosition.UpperLeft:  return QuadView.View1;
                case ScreenPosition.UpperRight: return QuadView.View2;
                case ScreenPosition.LowerLeft:  return QuadView.View3;
                case ScreenPosition.LowerRight: return QuadView.View4;
            }

            var occupied = _sender.ReceiverView;
            if (occupied.IsEmpty())      return QuadView.View0;
            if (occupied.IsFullscreen()) return QuadView.Empty;
            if (!occupied.IsUpperLeft()) return QuadView.View1;
            if (!occupied.IsUpperRight())return QuadView.View2;
            if (!occupied.IsLowerLeft()) return QuadView.View3;
            if (!occupied.IsLowerRight())return QuadView.View4;

            // fallback
            return QuadView.Empty;
        }
        private void Register(ManagedMirrorOpSender sender)
        {
            sender.IsRemoteViewAlwaysOnChanged += OnSenderIsRemoteViewAlwaysOnChanged;
            sender.RemoteViewChanged           += OnSenderRemoteViewChanged;
            sender.DisplayChanged              += OnSenderDisplayChanged;
            sender.ViewChanged                 += OnSenderViewChanged;
            sender.UsernameChanged             += OnSenderUsernameChanged;
            sender.CodeChanged                 += OnSenderCodeChanged;
            sender.MaxFpsChanged               += OnSenderMaxFpsChanged;
            sender.IsRealtimeChanged           += OnSenderIsRealtimeChanged;
            sender.VolumeChanged               += OnSenderVolumeChanged;
            sender.QualityChanged              += OnSenderQualityChanged;
            sender.PreferredCodecChanged       += OnSenderPreferredCodecChanged;
            sender.LoggedIn                    += OnSenderLoggedIn;
            // LoggedOut and Disconnected share one handler, so both reset the streaming and
            // connection status.
            sender.LoggedOut                   += OnSenderDisconnected;
            sender.Started                     += OnSenderStarted;
            sender.Paused                      += OnSenderPaused;
            sender.Stopped                     += OnSenderStopped;
            sender.Disconnected                += OnSenderDisconnected;
            sender.StateChanged                += OnSenderStateChanged;
            sender.ReceiverAcked               += OnSenderReceiverAcked;
        }
        /// <summary>
        /// A null sender is ignored, and any exception while detaching is swallowed so CloseTask
        /// can continue.
        /// </summary>
        private void Unregister(ManagedMirrorOpSender sender)
        {
            if (sender == null) return;

            try
            {
                sender.AudioProjectionChanged      -= OnSenderAudioProjectionChanged;
                sender.IsRemoteViewAlwaysOnChanged -= OnSenderIsRemoteViewAlwaysOnChanged;
                sender.RemoteViewChanged           -= OnSenderRemoteViewChanged;
                sender.DisplayChanged              -= OnSenderDisplayChanged;
                sender.ViewChanged                 -= OnSenderViewChanged;
                sender.UsernameChanged             -= OnSenderUsernameChanged;
                sender.CodeChanged                 -= OnSenderCodeChanged;
                sender.MaxFpsChanged               -= OnSenderMaxFpsChanged;
                sender.IsRealtimeChanged           -= OnSenderIsRealtimeChanged;
                sender.VolumeChanged               -= OnSenderVolumeChanged;
                sender.QualityChanged              -= OnSenderQualityChanged;
                sender.PreferredCodecChanged       -= OnSenderPreferredCodecChanged;
                sender.LoggedIn                    -= OnSenderLoggedIn;
                sender.LoggedOut                   -= OnSenderDisconnected;
                sender.Started                     -= OnSenderStarted;
                sender.Paused                      -= OnSenderPaused;
                sender.Stopped                     -= OnSenderStopped;
                sender.Disconnected                -= OnSenderDisconnected;
                sender.StateChanged                -= OnSenderStateChanged;
                sender.ReceiverAcked               -= OnSenderReceiverAcked;
            }
            catch {}
        }

        private void OnSenderAudioProjectionChanged(ManagedMirrorOpSender sender, bool enabled)
        {
            // Each sender handler re-queues itself with the same arguments when called off the
            // task thread, so base properties are only written on the work-queue thread.
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderAudioProjectionChanged), sender, enabled);
                return;
            }

            IsAudioMuted = !enabled;
        }
        private void OnSenderIsRemoteViewAlwaysOnChanged(ManagedMirrorOpSender sender, bool alwaysOn)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderIsRemoteViewAlwaysOnChanged), sender, alwaysOn);
                return;
            }

            // A receiver that keeps remote view always on cannot toggle it, so it is marked
            // unsupported and forced enabled.
            IsRemoteViewSupported = !alwaysOn;
            if (alwaysOn) IsRemoteViewEnabled = true;
        }
        private void OnSenderRemoteViewChanged(ManagedMirrorOpSender sender, bool enabled)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderRemoteViewChanged), sender, enabled);
                return;
            }

            IsRemoteViewEnabled = enabled;
        }
        private void OnSenderDisplayChanged(ManagedMirrorOpSender sender, Display old, Display @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, Display, Display>(OnSenderDisplayChanged), sender, old, @new);
                return;
            }

            switch (@new)
            {
                case Display.Primary:   VideoSource = VideoSource.DisplayPrimary; break;
                case Display.Secondary: VideoSource = VideoSource.DisplaySecondary; break;
                // Any other display number is cast back to a VideoSource unchanged, the reverse of
                // UpdateVideoSource.
                default:                VideoSource = (VideoSource) @new; break;
            }
        }
        private void OnSenderViewChanged(ManagedMirrorOpSender sender, QuadView old, QuadView @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, QuadView, QuadView>(OnSenderViewChanged), sender, old, @new);
                return;
            }

            // Views not listed here, such as combinations of quadrants, leave ScreenPosition
            // unchanged.
            switch (@new)
            {
                case QuadView.View0   : ScreenPosition = ScreenPosition.Full; break;
                case QuadView.Empty   : ScreenPosition = ScreenPosition.None; break;
                case QuadView.View1   : ScreenPosition = ScreenPosition.UpperLeft; break;
                case QuadView.View2   : ScreenPosition = ScreenPosition.UpperRight; break;
                case QuadView.View3   : ScreenPosition = ScreenPosition.LowerLeft; break;
                case QuadView.View4   : ScreenPosition = ScreenPosition.LowerRight; break;
            }
        }
        private void OnSenderUsernameChanged(ManagedMirrorOpSender sender, string old, string @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, string, string>(OnSenderUsernameChanged), sender, old, @new);
                return;
            }

            Username = @new;
        }
        private void OnSenderCodeChanged(ManagedMirrorOpSender sender, string old, string @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, string, string>(OnSenderCodeChanged), sender, old, @new);
                return;
            }

            Passcode = @new;
        }
        private void OnSenderMaxFpsChanged(ManagedMirrorOpSender sender, int old, int @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, int, int>(OnSenderMaxFpsChanged), sender, old, @new);
                return;
            }

            VideoMaxFps = @new;
        }
        private void OnSenderIsRealtimeChanged(ManagedMirrorOpSender sender, bool realtime)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, bool>(OnSenderIsRealtimeChanged), sender, realtime);
                return;
            }

            Latency = realtime
                    ? Latency.Realtime
                    : Latency.Buffered;
        }
        private void OnSenderVolumeChanged(ManagedMirrorOpSender sender, uint old, uint @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, uint, uint>(OnSenderVolumeChanged), sender, old, @new);
                return;
            }

            // Convert.ToInt32 throws OverflowException for values above int.MaxValue.
            AudioVolume = Convert.ToInt32(@new);
        }
        private void OnSenderQualityChanged(ManagedMirrorOpSender sender, int old, int @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, int, int>(OnSenderQualityChanged), sender, old, @new);
                return;
            }

            VideoQuality = @new;
        }
        private void OnSenderPreferredCodecChanged(ManagedMirrorOpSender sender, MirrorOp.Managed.VideoCodec old, MirrorOp.Managed.VideoCodec @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, MirrorOp.Managed.VideoCodec, MirrorOp.Managed.VideoCodec>(OnSenderPreferredCodecChanged), sender, old, @new);
                return;
            }

            // A library codec with no counterpart here leaves VideoCodec unchanged.
            switch (@new)
            {
                case MirrorOp.Managed.VideoCodec.H264       : VideoCodec = VideoCodec.H264; break;
                case MirrorOp.Managed.VideoCodec.H265       : VideoCodec = VideoCodec.H265; break;
                case MirrorOp.Managed.VideoCodec.H265_QuasaviaLl: VideoCodec = VideoCodec.H265_QuasaviaLl; break;
            }
        }
        private void OnSenderLoggedIn(ManagedMirrorOpSender sender)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderLoggedIn), sender);
                return;
            }

            // Only the connection status is updated; LoginStatus is set by LoginTask.
            ConnectionStatus = ConnectionStatus.Connected;
        }
        private void OnSenderStarted(ManagedMirrorOpSender sender)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderStarted), sender);
                return;
            }

            StreamingStatus = StreamingStatus.Playing;
        }
        private void OnSenderPaused(ManagedMirrorOpSender sender)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderPaused), sender);
                return;
            }

            StreamingStatus = StreamingStatus.Paused;
        }
        private void OnSenderStopped(ManagedMirrorOpSender sender)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderStopped), sender);
                return;
            }

            StreamingStatus = StreamingStatus.None;
        }
        private void OnSenderDisconnected(ManagedMirrorOpSender sender)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender>(OnSenderDisconnected), sender);
                return;
            }

            // Resets streaming and connection status but not LoginStatus or Endpoint.
            StreamingStatus  = StreamingStatus.None;
            ConnectionStatus = ConnectionStatus.None;
        }
        private void OnSenderStateChanged(ManagedMirrorOpSender sender, PlayingState old, PlayingState @new)
        {
            if (!WorkQueue.IsTaskThread)
            {
                WorkQueue.Queue(new Action<ManagedMirrorOpSender, PlayingState, PlayingState>(OnSenderStateChanged), sender, old, @new);
                return;
            }

            // Playing states not listed leave StreamingStatus unchanged.
            switch (@new)
            {
                case PlayingState.STOPPED: StreamingStatus = StreamingStatus.None; break;
                case PlayingState.RUNNING: StreamingStatus = StreamingStatus.Playing; break;
                case PlayingState.PAUSED : StreamingStatus = StreamingStatus.Paused; break;
            }
        }
        /// <summary>
        /// Not moved onto the work queue, so the response time is raised on the thread that fires
        /// the event. The time argument is in milliseconds.
        /// </summary>
        private void OnSenderReceiverAcked(ManagedMirrorOpSender sender, uint count, uint time)
        {
            RaiseResponseTime(count, TimeSpan.FromMilliseconds(time));
        }
        #endregion

        #region Settings

        /// <summary>
        /// The encryption settings are accepted and ignored.
        /// </summary>
        protected override void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer)
        {
        }

        #endregion
    }
}
