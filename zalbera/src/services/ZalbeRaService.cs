/*
 * A singleton service fronts one or more media-streaming sender libraries and presents them as one
 * set of statuses, settings and events. The libraries are chosen once from the supported-library
 * flags. Initialize builds one sender per factory and initializes them all. Query, Discover and
 * Login then fan out over those senders, and the endpoint passed to Login decides which sender
 * becomes Active. Assigning Active pushes the stored settings into that sender and subscribes to
 * its change events, which flow back through the private setters into this class's own events.
 * Connection, login and streaming statuses use transitional values that make overlapping calls
 * throw, and Disconnected or Unloaded cascade the dependent statuses back to idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CSharp.Toolkit;
using CSharp.Toolkit.Diagnostics;
using CSharp.Toolkit.Logging;
using zalbera.services.awind;
using zalbera.services.splashtop;

namespace zalbera.services
{
    using definitions;
    using utilities;
    using ViewModels;

    public class ZalbeRaService : ComponentModel
    {
        /// <summary>
        /// Each entry maps a library path to that library's information. The static
        /// LibraryInformation method invokes them all for one path.
        /// </summary>
        public static readonly IEnumerable<Func<string, LibraryInformation>> LibraryInfos;
        /// <summary>
        /// Private, and read only by InitializeTask, which calls every factory with the same path.
        /// The resulting senders go into _senders in factory order.
        /// </summary>
        private static readonly IEnumerable<Func<string, IZalbeRaSender>> Factories;
        public static readonly IEnumerable<string> LibraryFolders;

        /// <summary>
        /// The supported-library flags are read once, before the first use of any static member. An
        /// exception thrown in here fails the type initialization, and every later use of
        /// ZalbeRaService then throws TypeInitializationException.
        /// </summary>
        static ZalbeRaService()
        {
            // Library support is read once, when the type is first used. Changing the settings
            // later does not change which senders are created.
            var supported = SettingsViewModel.GetSupportedLibraries();
            var factories = new List<Func<string, IZalbeRaSender>>();
            var folders = new List<string>();
            var infos = new List<Func<string, LibraryInformation>>();

            // Each supported library flag adds one entry to three parallel lists. The folders,
            // infos and factories stay in the same order, Splashtop first, so their positions
            // correspond.
            if ((supported & definitions.LibraryInformation.TypeOfLibrary.SplashtopM360) == definitions.LibraryInformation.TypeOfLibrary.SplashtopM360)
            {
                folders.Add(SplashtopZalbeRaSender.Folder);
                infos.Add(SplashtopZalbeRaSender.LibraryInformation);
                factories.Add(path => new SplashtopZalbeRaSender(path));
            }

            // The two flags are tested independently, so both libraries, one, or neither may be
            // registered. With neither flag set, all three lists stay empty.
            if ((supported & definitions.LibraryInformation.TypeOfLibrary.AwindMirrorOp) == definitions.LibraryInformation.TypeOfLibrary.AwindMirrorOp)
            {
                folders.Add(AwindZalbeRaSender.Folder);
                infos.Add(AwindZalbeRaSender.LibraryInformation);
                factories.Add(path => new AwindZalbeRaSender(path));
            }

            // The public fields expose these same List objects as IEnumerable. Nothing in this
            // class adds to the lists after this point.
            LibraryFolders = folders;
            LibraryInfos = infos;
            Factories = factories;
        }

        #region Singleton & Constructors

        /// <summary>
        /// Static field initializers run before the static constructor body. The instance is
        /// therefore built before Factories is assigned, and the constructor must not use the
        /// static lists.
        /// </summary>
        private static readonly ZalbeRaService _instance = new ZalbeRaService();

        public static ZalbeRaService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The base class receives the log tag. The constructor is private, so Instance is the only
        /// instance.
        /// </summary>
        private ZalbeRaService() : base(Tag)
        {
        }

        #endregion


        #region Fields

        /// <summary>
        /// Holds three states. It is null before the first EnableLogging or DisableLogging call
        /// that passes the loaded check. After that it is true or false for the last setting
        /// broadcast to the senders. Close and Initialize leave it as it is.
        /// </summary>
        private bool? _loggingEnabled;

        /// <summary>
        /// Every log line written by this class carries this tag.
        /// </summary>
        private const string Tag = "manager";

        #endregion

        #region Senders

        /// <summary>
        /// InitializeTask clears this list and refills it from Factories, and CloseTask clears it
        /// on every path. Username, logging, encryption, initialize, close, query and discover
        /// operations run over every item in it. Login acts only on the sender taken from its
        /// endpoint.
        /// </summary>
        private readonly IList<IZalbeRaSender> _senders = new List<IZalbeRaSender>();

        /// <summary>
        /// This single timeout, 45 seconds by default, bounds each transaction separately. A
        /// Disconnect that also stops streaming can wait up to two timeouts, for example 90
        /// seconds.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromSeconds(45);

        /// <summary>
        /// Each transaction receives the value current when it starts. A change therefore affects
        /// only the calls made after it.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// This is static and does not depend on ServiceStatus, so it can be called before
        /// Initialize. The result has one entry per supported library, in LibraryInfos order, for
        /// example two entries when both flags are set.
        /// </summary>
        public static IEnumerable<LibraryInformation> LibraryInformation(string path)
        {
            // ToList evaluates every library's information immediately for the given path, instead
            // of on each enumeration.
            return LibraryInfos.Select(x => x.Invoke(path)).ToList();
        }

        #endregion

        #region Properties

        private IZalbeRaSender _active;
        /// <summary>
        /// LoginTask assigns this before sending the login, and DisconnectTask clears it to null.
        /// Each change runs OnActiveSenderChanged, which moves the event subscriptions and the
        /// settings push from the old sender to the new one.
        /// </summary>
        public IZalbeRaSender Active
        {
            get { return _active; }
            set { UpdateReference(ref _active, value, OnActiveSenderChanged); }
        }

        /// <summary>
        /// The live list is returned rather than a snapshot, so it reflects later Initialize and
        /// Close calls.
        /// </summary>
        public IEnumerable<IZalbeRaSender> Senders
        {
            get { return _senders; }
        }

        private string _username;

        /// <summary>
        /// Unlike the sender-backed properties, this reads only the local field. SetUsernameTask
        /// writes that field after broadcasting the new name to every sender.
        /// </summary>
        public string Username
        {
            get { return _username; }
            private set { UpdateUsername(value); }
        }

        /// <summary>
        /// The work goes to the base class's UpdateProperty together with both callbacks.
        /// SetUsernameTask either returns the old and new values or throws.
        /// </summary>
        public void SetUsername(string value, TaskPropertyUpdated<ZalbeRaService, string> onComplete, TaskErrored<ZalbeRaService, string> onError)
        {
            UpdateProperty(onComplete, onError, this, SetUsernameTask, value);
        }

        private PropertyUpdateResult<string> SetUsernameTask(string @new)
        {
            // The old name is read before any sender is called, so the logs and the returned
            // result show the name as it was before the broadcast.
            var old = Username;
            try
            {
                // Names appear in the log only through Hash.
                Log.Info(Tag, "task.username  STARTED  {0}  ==>  {1}", 
                    old.Hash(), @new.Hash());

                // The username is broadcast to every loaded sender, not just the active one.
                // Per-sender failures are only logged and do not abort the update.
                foreach (var x in PropertyTaskTransaction<IZalbeRaSender, string>
                                  .Execute(_senders, @new, (IZalbeRaSender source, string value, TaskPropertyUpdated<IZalbeRaSender, string> complete, TaskErrored<IZalbeRaSender, string> error) =>
                                                           {
                                                               source.SetUsername(value, complete, error);
                                                           }, Timeout))
                {
                    if (!x.IsComplete)
                    {
                        Log.Error(Tag, "task.username  {0}", x);
                    }
                    else
                    {
                        Log.Info(Tag, "task.username  {0}", x);
                    }
                }

                // The update fails with PropertyNotChanged when the new name equals the current
                // one, after the senders have already been called.
                if (!UpdateUsername(@new))
                    throw new TaskException<string>(ErrorCode.PropertyNotChanged, "Property not changed", @new);

                Log.Info(Tag, "task.username  COMPLETE  {0}  ==>  {1}", 
                    old.Hash(), @new.Hash());

                // For example, with two senders where one fails and the other completes, the
                // update still succeeds, as long as the new name differs from the stored one.
                return new PropertyUpdateResult<string>(old, @new);
            }
            catch (Exception e)
            {
                // This catch also receives the PropertyNotChanged exception thrown above. An
                // unchanged name is therefore logged as an error before it is rethrown, whereas
                // SetProperty skips the error log for that code.
                Log.Error(Tag, "task.username  {0}  ==>  {1}  EXCEPTION  {2}", 
                    old.Hash(),  @new.Hash(), e);
                throw;
            }
        }
        

        private string _passcode = string.Empty;

        public string Passcode
        {
            // Reads come only from the active sender, with an empty string as the fallback. The
            // _passcode field is written by the setter but never read by this getter.
            get { return Active.GetProperty(x => x.Passcode, () => string.Empty); }
            // Only InitializeTask writes Passcode, resetting it to empty. The field starts as an
            // empty string, so the first reset raises no PasscodeChanged.
            private set { UpdateProperty(ref _passcode, value, RaisePasscodeChanged); }
        }

        private ServiceStatus _serviceStatus;

        /// <summary>
        /// Only this class sets this status. InitializeTask sets Loading and then Loaded, or
        /// Unloaded on failure. CloseTask sets Unloading and then Unloaded. While it holds Loading
        /// or Unloading, both Initialize and Close hit their stuck-state cases.
        /// </summary>
        public ServiceStatus ServiceStatus
        {
            get { return _serviceStatus; }
            private set { UpdateProperty(ref _serviceStatus, value, OnServiceStatusChanged); }
        }

        private ConnectionStatus _connectionStatus;

        /// <summary>
        /// The writers are LoginTask (Connected, or Disconnected on failure), DisconnectTask
        /// (Disconnecting, then Disconnected), InitializeTask, the LoggedIn and Unloaded cascades,
        /// and the active sender's ConnectionStatusChanged events.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            private set { UpdateProperty(ref _connectionStatus, value, OnConnectionStatusChanged); }
        }

        private LoginStatus _loginStatus;

        /// <summary>
        /// LoginTask never sets LoggedIn directly. That value arrives from the active sender's
        /// event, while DisconnectTask and the cascades move the status toward LoggedOut.
        /// </summary>
        public LoginStatus LoginStatus
        {
            get { return _loginStatus; }
            private set { UpdateProperty(ref _loginStatus, value, OnLoginStatusChanged); }
        }

        private StreamingStatus _streamingStatus;

        /// <summary>
        /// PlayTask, PauseTask and StopTask write their transitional and final values here. The
        /// active sender's StreamingStatusChanged events write the same field.
        /// </summary>
        public StreamingStatus StreamingStatus
        {
            get { return _streamingStatus; }
            private set { UpdateProperty(ref _streamingStatus, value, OnStreamingStatusChanged); }
        }

        /// <summary>
        /// Each of these flags compares against a single status value. A transitional value such as
        /// Loading therefore makes both IsLoaded and IsUnloaded false.
        /// </summary>
        public bool IsLoaded
        {
            get { return ServiceStatus == ServiceStatus.Loaded; }
        }

        public bool IsUnloaded
        {
            get { return ServiceStatus == ServiceStatus.Unloaded; }
        }

        public bool IsConnected
        {
            get { return ConnectionStatus == ConnectionStatus.Connected; }
        }

        public bool IsDisconnected
        {
            get { return ConnectionStatus == ConnectionStatus.Disconnected; }
        }

        public bool IsLoggedIn
        {
            get { return LoginStatus == LoginStatus.LoggedIn; }
        }

        public bool IsLoggedOut
        {
            get { return LoginStatus == LoginStatus.LoggedOut; }
        }

        /// <summary>
        /// During Starting, Pausing or Stopping, IsPlaying, IsPaused and IsStopped are all false.
        /// </summary>
        public bool IsPlaying
        {
            get { return StreamingStatus == StreamingStatus.Playing; }
        }

        public bool IsPaused
        {
            get { return StreamingStatus == StreamingStatus.Paused; }
        }

        public bool IsStopped
        {
            get { return StreamingStatus == StreamingStatus.Stopped; }
        }

        /// <summary>
        /// Only InitializeTask writes this field, clearing it to null, and LoginTask never stores
        /// an endpoint here. Any non-null Endpoint therefore comes through the active sender.
        /// </summary>
        private IZalbeRaReceiverEndpoint _endpoint;

        public IZalbeRaReceiverEndpoint Endpoint
        {
            // Like the other sender-backed getters, this prefers the active sender's value; the
            // local field is the fallback handed to GetProperty.
            get { return Active.GetProperty(x => x.Endpoint, () => _endpoint); }
            private set { UpdateReference(ref _endpoint, value, RaiseEndpointChanged); }
        }

        private ScreenLayout _screenLayout = ScreenLayout.Fullscreen;

        /// <summary>
        /// There is no SetScreenLayout method, so callers cannot change the layout. It follows the
        /// active sender through the copy made in Register and through ScreenLayoutChanged events.
        /// </summary>
        public ScreenLayout ScreenLayout
        {
            get { return Active.GetProperty(x => x.ScreenLayout, () => _screenLayout); }
            private set { UpdateProperty(ref _screenLayout, value, RaiseScreenLayoutChanged); }
        }

        private ScreenPosition _screenPosition = ScreenPosition.Auto;

        public ScreenPosition ScreenPosition
        {
            get { return Active.GetProperty(x => x.ScreenPosition, () => _screenPosition); }
            private set { UpdateScreenPosition(value); }
        }

        /// <summary>
        /// These static delegates adapt each sender method to the Property shape that
        /// PropertyTaskTransaction expects. One delegate serves both the Set*Task path and the
        /// initial push in Register, so both call the sender in the same way.
        /// </summary>
        private static readonly PropertyTaskTransaction<IZalbeRaSender, ScreenPosition>.Property ScreenPositionSetter
            = (source, value, complete, error) => source.SetScreenPosition(value, complete, error);

        public void SetScreenPosition(ScreenPosition value, TaskPropertyUpdated<ZalbeRaService, ScreenPosition> onComplete, TaskErrored<ZalbeRaService, ScreenPosition> onError)
        {
            UpdateProperty(onComplete, onError, this, SetScreenPositionTask, value);
        }

        private PropertyUpdateResult<ScreenPosition> SetScreenPositionTask(ScreenPosition @new)
        {
            // The name only labels the log lines, which read task.property.screen.position
            // followed by SET and the old and new values.
            return SetProperty
            (
                "screen.position", 
                @new, 
                () => ScreenPosition, 
                ScreenPositionSetter, 
                UpdateScreenPosition
            );
        }

        private ScreenPosition _occupiedScreenPosition;

        /// <summary>
        /// Callers cannot set this. It comes from the active sender, and ResetProperties and
        /// InitializeTask reset it to None.
        /// </summary>
        public ScreenPosition OccupiedScreenPosition
        {
            get { return Active.GetProperty(x => x.OccupiedScreenPosition, () => _occupiedScreenPosition); }
            private set { UpdateOccupiedScreenPosition(value); }
        }

        private Latency _latency;

        public Latency Latency
        {
            get { return Active.GetProperty(x => x.Latency, () => _latency); }
            private set { UpdateLatency(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, Latency>.Property LatencySetter
            = (source, value, complete, error) => source.SetLatency(value, complete, error);

        public void SetLatency(Latency value, TaskPropertyUpdated<ZalbeRaService, Latency> onComplete, TaskErrored<ZalbeRaService, Latency> onError)
        {
            UpdateProperty(onComplete, onError, this, SetLatencyTask, value);
        }

        private PropertyUpdateResult<Latency> SetLatencyTask(Latency @new)
        {
            return SetProperty
            (
                "latency", 
                @new, 
                () => Latency,
                LatencySetter,
                UpdateLatency
            );
        }

        /// <summary>
        /// This has no local field. The single-item list holding Auto is the fallback handed to
        /// GetProperty.
        /// </summary>
        public IEnumerable<VideoCodec> VideoCodecsSupported
        {
            get { return Active.GetProperty(x => x.VideoCodecsSupported, () => new[] {VideoCodec.Auto}); }
        }

        private VideoCodec _videoCodec = VideoCodec.Auto;
        public VideoCodec VideoCodec
        {
            get { return Active.GetProperty(x => x.VideoCodec, () => _videoCodec); }
            private set { UpdateVideoCodec(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, VideoCodec>.Property VideoCodecSetter
            = (source, value, complete, error) => source.SetVideoCodec(value, complete, error);

        public void SetVideoCodec(VideoCodec value, TaskPropertyUpdated<ZalbeRaService, VideoCodec> onComplete, TaskErrored<ZalbeRaService, VideoCodec> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoCodecTask, value);
        }

        private PropertyUpdateResult<VideoCodec> SetVideoCodecTask(VideoCodec @new)
        {
            return SetProperty
            (
                "video.codec", 
                @new, 
                () => VideoCodec, 
                VideoCodecSetter, 
                UpdateVideoCodec
            );
        }

        /// <summary>
        /// The field starts at 30, and InitializeTask also sets 30, so that reset leaves the value
        /// unchanged.
        /// </summary>
        private int _videoMaxFps = 30;
        public int VideoMaxFps
        {
            get { return Active.GetProperty(x => x.VideoMaxFps, () => _videoMaxFps); }
            private set { UpdateVideoMaxFps(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoMaxFpsSetter
            = (source, value, complete, error) => source.SetVideoMaxFps(value, complete, error);

        public void SetVideoMaxFps(int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoMaxFpsTask, value);
        }

        private PropertyUpdateResult<int> SetVideoMaxFpsTask(int @new)
        {
            return SetProperty
            (
                "video.max-fps", 
                @new, 
                () => VideoMaxFps, 
                VideoMaxFpsSetter, 
                UpdateVideoMaxFps
            );
        }

        /// <summary>
        /// Size.Empty is the special empty size of System.Windows, not a 0 by 0 size.
        /// InitializeTask resets the value to it.
        /// </summary>
        private Size _videoMaxResolution = Size.Empty;
        public Size VideoMaxResolution
        {
            get { return Active.GetProperty(x => x.VideoMaxResolution, () => _videoMaxResolution); }
            private set { UpdateVideoMaxResolution(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, Size>.Property VideoMaxResolutionSetter
            = (source, value, complete, error) => source.SetVideoMaxResolution(value, complete, error);

        public void SetVideoMaxResolution(Size value, TaskPropertyUpdated<ZalbeRaService, Size> onComplete, TaskErrored<ZalbeRaService, Size> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoMaxResolutionTask, value);
        }

        private PropertyUpdateResult<Size> SetVideoMaxResolutionTask(Size @new)
        {
            return SetProperty
            (
                "video.max-resolution",
                @new,
                () => VideoMaxResolution,
                VideoMaxResolutionSetter,
                UpdateVideoMaxResolution
            );
        }

        /// <summary>
        /// Before the first Initialize the field holds 1000000. InitializeTask then sets 5000000,
        /// so the stored default changes between construction and the first load.
        /// </summary>
        private int _videoMaxBitrate = 1000000;
        public int VideoMaxBitrate
        {
            get { return Active.GetProperty(x => x.VideoMaxBitrate, () => _videoMaxBitrate); }
            private set { UpdateVideoMaxBitrate(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoMaxBitrateSetter
            = (source, value, complete, error) => source.SetVideoMaxBitrate(value, complete, error);

        public void SetVideoMaxBitrate(int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoMaxBitrateTask, value);
        }

        private PropertyUpdateResult<int> SetVideoMaxBitrateTask(int @new)
        {
            return SetProperty
            (
                "video.max-bitrate", 
                @new, 
                () => VideoMaxBitrate, 
                VideoMaxBitrateSetter, 
                UpdateVideoMaxBitrate
            );
        }

        private int _videoQuality = 100;
        public int VideoQuality
        {
            get { return Active.GetProperty(x => x.VideoQuality, () => _videoQuality); }
            private set { UpdateVideoQuality(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoQualitySetter
            = (source, value, complete, error) => source.SetVideoQuality(value, complete, error);

        public void SetVideoQuality(int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoQualityTask, value);
        }

        private PropertyUpdateResult<int> SetVideoQualityTask(int @new)
        {
            return SetProperty
            (
                "video.quality", 
                @new, 
                () => VideoQuality, 
                VideoQualitySetter, 
                UpdateVideoQuality
            );
        }

        private VideoSource _videoSource = VideoSource.None;
        public VideoSource VideoSource
        {
            get { return Active.GetProperty(x => x.VideoSource, () => _videoSource); }
            private set { UpdateVideoSource(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, VideoSource>.Property VideoSourceSetter
            = (source, value, complete, error) => source.SetVideoSource(value, complete, error);

        public void SetVideoSource(VideoSource value, TaskPropertyUpdated<ZalbeRaService, VideoSource> onComplete, TaskErrored<ZalbeRaService, VideoSource> onError)
        {
            UpdateProperty(onComplete, onError, this, SetVideoSourceTask, value);
        }

        private PropertyUpdateResult<VideoSource> SetVideoSourceTask(VideoSource @new)
        {
            return SetProperty
            (
                "VideoSource",
                @new,
                () => VideoSource,
                VideoSourceSetter,
                UpdateVideoSource
            );
        }

        private bool _isAudioMuted;
        public bool IsAudioMuted
        {
            get { return Active.GetProperty(x => x.IsAudioMuted, () => _isAudioMuted); }
            private set { UpdateIsAudioMuted(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, bool>.Property IsAudioMutedSetter
            = (source, value, complete, error) => source.SetIsAudioMuted(value, complete, error);

        public void SetIsAudioMuted(bool value, TaskPropertyUpdated<ZalbeRaService, bool> onComplete, TaskErrored<ZalbeRaService, bool> onError)
        {
            UpdateProperty(onComplete, onError, this, SetIsAudioMutedTask, value);
        }

        private PropertyUpdateResult<bool> SetIsAudioMutedTask(bool @new)
        {
            return SetProperty
            (
                "audio.is-muted", 
                @new, 
                () => IsAudioMuted, 
                IsAudioMutedSetter, 
                UpdateIsAudioMuted
            );
        }

        /// <summary>
        /// The capability flags have no Set method. They are copied from the sender in Register,
        /// updated by the sender's events, and reset to false on disconnect and on Initialize.
        /// </summary>
        private bool _isAudioVolumeSupported;
        public bool IsAudioVolumeSupported
        {
            get { return Active.GetProperty(x => x.IsAudioVolumeSupported, () => _isAudioVolumeSupported); }
            private set { UpdateProperty(ref _isAudioVolumeSupported, value, RaiseIsAudioVolumeSupported); }
        }

        private bool _isRemoteAudioMuteSupported;
        public bool IsRemoteAudioMuteSupported
        {
            get { return Active.GetProperty(x => x.IsRemoteAudioMuteSupported, () => _isRemoteAudioMuteSupported); }
            private set { UpdateProperty(ref _isRemoteAudioMuteSupported, value, RaiseIsRemoteAudioMuteSupported); }
        }

        private int _audioVolume = 100;
        public int AudioVolume
        {
            get { return Active.GetProperty(x => x.AudioVolume, () => _audioVolume); }
            private set { UpdateAudioVolume(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property AudioVolumeSetter
            = (source, value, complete, error) => source.SetAudioVolume(value, complete, error);

        public void SetAudioVolume(int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
        {
            UpdateProperty(onComplete, onError, this, SetAudioVolumeTask, value);
        }

        private PropertyUpdateResult<int> SetAudioVolumeTask(int @new)
        {
            return SetProperty
            (
                "audio.volume", 
                @new, 
                () => AudioVolume, 
                AudioVolumeSetter, 
                UpdateAudioVolume
            );
        }

        private bool _isRemoteViewSupported;
        public bool IsRemoteViewSupported
        {
            get { return Active.GetProperty(x => x.IsRemoteViewSupported, () => _isRemoteViewSupported); }
            private set { UpdateProperty(ref _isRemoteViewSupported, value, RaiseIsRemoteViewSupported); }
        }

        /// <summary>
        /// This enabled flag is also a user setting. Register pushes it to a new sender, but only
        /// when the sender reports that remote view is supported.
        /// </summary>
        private bool _isRemoteViewEnabled = true;
        public bool IsRemoteViewEnabled
        {
            get { return Active.GetProperty(x => x.IsRemoteViewEnabled, () => _isRemoteViewEnabled); }
            private set { UpdateIsRemoteViewEnabled(value); }
        }

        private static readonly PropertyTaskTransaction<IZalbeRaSender, bool>.Property IsRemoteViewEnabledSetter
            = (source, value, complete, error) => source.SetIsRemoteViewEnabled(value, complete, error);

        public void SetIsRemoteViewEnabled(bool value, TaskPropertyUpdated<ZalbeRaService, bool> onComplete, TaskErrored<ZalbeRaService, bool> onError)
        {
            UpdateProperty(onComplete, onError, this, SetIsRemoteViewEnabledTask, value);
        }

        private PropertyUpdateResult<bool> SetIsRemoteViewEnabledTask(bool @new)
        {
            return SetProperty
            (
                "remote.view.is-enabled", 
                @new, 
                () => IsRemoteViewEnabled, 
                IsRemoteViewEnabledSetter, 
                UpdateIsRemoteViewEnabled
            );
        }

        private bool _isProjectionLocked;
        public bool IsProjectionLocked
        {
            get { return Active.GetProperty(x => x.IsProjectionLocked, () => _isProjectionLocked); }
            private set { UpdateProperty(ref _isProjectionLocked, value, RaiseIsProjectLockedChanged); }
        }

        private bool _isAutoPresentDisabled;
        public bool IsAutoPresentDisabled
        {
            get { return Active.GetProperty(x => x.IsAutoPresentDisabled, () => _isAutoPresentDisabled); }
            private set { UpdateProperty(ref _isAutoPresentDisabled, value, RaiseIsAutoPresentDisabledChanged); }
        }

        #region Property Setters

        /// <summary>
        /// The private setters, the Set*Task paths and the updater in SetProperty all share these
        /// helpers. Their bool result is what SetProperty and SetUsernameTask turn into
        /// PropertyNotChanged.
        /// </summary>
        private bool UpdateUsername(string value)
        {
            return UpdateProperty(ref _username, value, RaiseUsernameChanged);
        }

        private bool UpdateScreenPosition(ScreenPosition value)
        {
            return UpdateProperty(ref _screenPosition, value, RaiseScreenPositionChanged);
        }

        private bool UpdateOccupiedScreenPosition(ScreenPosition value)
        {
            return UpdateProperty(ref _occupiedScreenPosition, value, RaiseOccupiedScreenPositionChanged);
        }

        private bool UpdateLatency(Latency value)
        {
            return UpdateProperty(ref _latency, value, RaiseLatencyChanged);
        }

        private bool UpdateVideoCodec(VideoCodec value)
        {
            return UpdateProperty(ref _videoCodec, value, RaiseVideoCodecChanged);
        }

        private bool UpdateVideoMaxFps(int value)
        {
            return UpdateProperty(ref _videoMaxFps, value, RaiseVideoMaxFpsChanged);
        }

        private bool UpdateVideoMaxResolution(Size value)
        {
            return UpdateProperty(ref _videoMaxResolution, value, RaiseVideoMaxResolutionChanged);
        }

        private bool UpdateVideoMaxBitrate(int value)
        {
            return UpdateProperty(ref _videoMaxBitrate, value, RaiseVideoMaxBitrateChanged);
        }

        private bool UpdateVideoQuality(int value)
        {
            return UpdateProperty(ref _videoQuality, value, RaiseVideoQualityChanged);
        }

        private bool UpdateVideoSource(VideoSource value)
        {
            return UpdateProperty(ref _videoSource, value, RaiseVideoSourceChanged);
        }

        private bool UpdateIsAudioMuted(bool value)
        {
            return UpdateProperty(ref _isAudioMuted, value, RaiseIsAudioMutedChanged);
        }

        private bool UpdateAudioVolume(int value)
        {
            return UpdateProperty(ref _audioVolume, value, RaiseAudioVolumeChanged);
        }

        private bool UpdateIsRemoteViewEnabled(bool value)
        {
            return UpdateProperty(ref _isRemoteViewEnabled, value, RaiseIsRemoteViewEnabledChanged);
        }

        #endregion

        #region Property Events
        
        void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            // The dependent statuses are forced before ServiceStatusChanged is raised. Handlers of
            // that event therefore never see a loaded-looking connection on an unloaded service.
            // The Loaded and Unloaded events come last.
            if (@new == ServiceStatus.Unloaded)
            {
                // Streaming is stopped first, so its Stopped event fires before LoggedOut. Setting
                // Disconnected then runs OnConnectionStatusChanged, which raises Disconnected and
                // calls ResetProperties, all before ServiceStatusChanged.
                StreamingStatus = StreamingStatus.Stopped;
                LoginStatus = LoginStatus.LoggedOut;
                ConnectionStatus = ConnectionStatus.Disconnected;
            }

            RaiseServiceStatusChanged(old, @new);

            if (@new == ServiceStatus.Unloaded)
            {
                RaiseUnloaded();
            }
            else if (@new == ServiceStatus.Loaded)
            {
                RaiseLoaded();
            }
        }

        void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            // When the connection drops, streaming and login are forced to their idle values
            // first. This keeps the three statuses consistent before ConnectionStatusChanged is
            // raised.
            if (@new == ConnectionStatus.Disconnected)
            {
                StreamingStatus = StreamingStatus.Stopped;
                LoginStatus = LoginStatus.LoggedOut;
            }

            RaiseConnectionStatusChanged(old, @new);

            // Transitional values such as Connecting and Disconnecting raise only
            // ConnectionStatusChanged, never Connected or Disconnected.
            switch (@new)
            {
                case ConnectionStatus.Disconnected:
                    RaiseDisconnected();
                    // The receiver-dependent properties are reset after the Disconnected event, so
                    // its handlers still see the last receiver's values.
                    ResetProperties();
                    break;

                case ConnectionStatus.Connected:
                    RaiseConnected();
                    break;
            }
        }

        void OnLoginStatusChanged(LoginStatus old, LoginStatus @new)
        {
            // LoggedIn implies Connected. The connection status is raised before
            // LoginStatusChanged, so listeners see Connected first.
            if (@new == LoginStatus.LoggedIn)
            {
                ConnectionStatus = ConnectionStatus.Connected;
            }

            RaiseLoginStatusChanged(old, @new);

            // LoggingIn and LoggingOut raise only LoginStatusChanged. LoggedIn and LoggedOut also
            // raise their own events.
            switch (@new)
            {
                case LoginStatus.LoggedOut:
                    RaiseLoggedOut();
                    break;

                case LoginStatus.LoggedIn:
                    RaiseLoggedIn();
                    break;
            }
        }

        void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
            RaiseStreamingStatusChanged(old, @new);

            // Starting, Pausing and Stopping raise only StreamingStatusChanged. The Stopped,
            // Playing and Paused events mark the resting states.
            switch (@new)
            {
                case StreamingStatus.Stopped:
                    RaiseStopped();
                    break;

                case StreamingStatus.Playing:
                    RaisePlaying();
                    break;

                case StreamingStatus.Paused:
                    RaisePaused();
                    break;
            }
        }

        /// <summary>
        /// UpdateReference calls this only after Active has changed, so the old sender is detached
        /// before the new one is attached.
        /// </summary>
        void OnActiveSenderChanged(IZalbeRaSender old, IZalbeRaSender @new)
        {
            Unregister(old);
            Register(@new);
        }

        /// <summary>
        /// Unregister must detach exactly the handlers that Register attaches. Otherwise a
        /// previously active sender would keep driving this service's statuses.
        /// </summary>
        void Unregister(IZalbeRaSender sender)
        {
            // A null sender is skipped. This covers the first assignment of Active from null and
            // every clearing of Active to null.
            if (sender == null)
                return;

            sender.ServiceStatusChanged -= OnActiveSenderServiceStatusChanged;
            sender.ConnectionStatusChanged -= OnActiveSenderConnectionStatusChanged;
            sender.LoginStatusChanged -= OnActiveSenderLoginStatusChanged;
            sender.StreamingStatusChanged -= OnActiveSenderStreamingStatusChanged;

            sender.ScreenLayoutChanged -= OnActiveSenderScreenLayoutChanged;

            sender.IsScreenPositionSupportedChanged -= OnActiveSenderIsScreenPositionSupportedChanged;
            sender.ScreenPositionChanged -= OnActiveSenderScreenPositionChanged;
            sender.OccupiedScreenPositionChanged -= OnActiveSenderOccupiedScreenPositionChanged;

            sender.IsAudioMutedChanged -= OnActiveSenderIsAudioMutedChanged;
            sender.IsAudioVolumeSupportedChanged -= OnActiveSenderIsAudioVolumeSupportedChanged;
            sender.IsRemoteAudioMuteSupportedChanged -= OnActiveSenderIsRemoteAudioMuteSupportedChanged;
            sender.AudioVolumeChanged -= OnActiveSenderAudioVolumeChanged;

            sender.IsRemoteViewSupportedChanged -= OnActiveSenderIsRemoteViewSupportedChanged;
            sender.IsRemoteViewEnabledChanged -= OnActiveSenderIsRemoteViewEnabledChanged;

            sender.IsProjectionLockedChanged -= OnActiveSenderIsProjectionLockedChanged;

            sender.ResponseTime -= OnActiveSenderResponseTime;
        }

        void Register(IZalbeRaSender sender)
        {
            if (sender == null)
                return;

            // Register pushes the service's stored settings into a newly active sender, so each
            // sender starts from the same user choices. Screen position is always pushed as Auto
            // rather than the stored value. The results of these pushes are not checked.
            PropertyTaskTransaction<IZalbeRaSender, ScreenPosition>.Execute(sender, definitions.ScreenPosition.Auto, ScreenPositionSetter, Timeout);
            // Each push sends the current value of the matching property getter. The eleven pushes
            // run one after another, each given Timeout. At the 45-second default they are bounded
            // by 11 × 45 = 495 seconds in total, and the assignment of Active waits for all of
            // them.
            PropertyTaskTransaction<IZalbeRaSender, Latency>.Execute(sender, Latency, LatencySetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, VideoCodec>.Execute(sender, VideoCodec, VideoCodecSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, int>.Execute(sender, VideoMaxFps, VideoMaxFpsSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, Size>.Execute(sender, VideoMaxResolution, VideoMaxResolutionSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, int>.Execute(sender, VideoMaxBitrate, VideoMaxBitrateSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, int>.Execute(sender, VideoQuality, VideoQualitySetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, VideoSource>.Execute(sender, VideoSource, VideoSourceSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, bool>.Execute(sender, IsAudioMuted, IsAudioMutedSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, int>.Execute(sender, AudioVolume, AudioVolumeSetter, Timeout);
            PropertyTaskTransaction<IZalbeRaSender, bool>.Execute(sender, IsRemoteViewEnabled, IsRemoteViewEnabledSetter, Timeout);

            // After the pushes, the values that only the sender can supply are copied back into
            // the local fields and raised as changes.
            ScreenLayout = sender.ScreenLayout;

            // These assignments go through the private setters, so this service raises its own
            // change events for the values copied from the sender.
            ScreenPosition = sender.ScreenPosition;
            OccupiedScreenPosition = sender.OccupiedScreenPosition;

            IsAudioVolumeSupported = sender.IsAudioVolumeSupported;
            IsRemoteAudioMuteSupported = sender.IsRemoteAudioMuteSupported;

            IsRemoteViewSupported = sender.IsRemoteViewSupported;
            // When the sender supports remote view, the stored enabled flag was just pushed to it
            // and is kept. When it does not, the sender's own flag is copied in instead, for
            // example false if the sender reports remote view disabled.
            if (!IsRemoteViewSupported)
                IsRemoteViewEnabled = sender.IsRemoteViewEnabled;

            IsProjectionLocked = sender.IsProjectionLocked;

            // Event handlers are attached only after the pushes and copies. Change events the
            // sender raises during those steps are not forwarded a second time.
            sender.ServiceStatusChanged += OnActiveSenderServiceStatusChanged;
            sender.ConnectionStatusChanged += OnActiveSenderConnectionStatusChanged;
            sender.LoginStatusChanged += OnActiveSenderLoginStatusChanged;
            sender.StreamingStatusChanged += OnActiveSenderStreamingStatusChanged;

            sender.ScreenLayoutChanged += OnActiveSenderScreenLayoutChanged;

            sender.IsScreenPositionSupportedChanged += OnActiveSenderIsScreenPositionSupportedChanged;
            sender.ScreenPositionChanged += OnActiveSenderScreenPositionChanged;
            sender.OccupiedScreenPositionChanged += OnActiveSenderOccupiedScreenPositionChanged;

            sender.IsAudioMutedChanged += OnActiveSenderIsAudioMutedChanged;
            sender.IsAudioVolumeSupportedChanged += OnActiveSenderIsAudioVolumeSupportedChanged;
            sender.IsRemoteAudioMuteSupportedChanged += OnActiveSenderIsRemoteAudioMuteSupportedChanged;
            sender.AudioVolumeChanged += OnActiveSenderAudioVolumeChanged;

            sender.IsRemoteViewSupportedChanged += OnActiveSenderIsRemoteViewSupportedChanged;
            sender.IsRemoteViewEnabledChanged += OnActiveSenderIsRemoteViewEnabledChanged;

            sender.IsProjectionLockedChanged += OnActiveSenderIsProjectionLockedChanged;

            sender.ResponseTime += OnActiveSenderResponseTime;
        }

        /// <summary>
        /// The sender's service status is only logged. This service's ServiceStatus is driven by
        /// InitializeTask and CloseTask alone.
        /// </summary>
        void OnActiveSenderServiceStatusChanged(IZalbeRaSender sender, ServiceStatus old, ServiceStatus @new)
        {
            Log.Info(Tag, "{0}  event.service  {1}  ==>  {2}", sender, old, @new);
        }

        /// <summary>
        /// A forwarded Disconnected runs the full cascade: Stopped, LoggedOut, the Disconnected
        /// event, and ResetProperties.
        /// </summary>
        void OnActiveSenderConnectionStatusChanged(IZalbeRaSender sender, ConnectionStatus old, ConnectionStatus @new)
        {
            Log.Info(Tag, "{0}  event.connection  {1}  ==>  {2}", sender, old, @new);
            ConnectionStatus = @new;
        }

        /// <summary>
        /// A forwarded LoggedIn also forces ConnectionStatus to Connected through
        /// OnLoginStatusChanged.
        /// </summary>
        void OnActiveSenderLoginStatusChanged(IZalbeRaSender sender, LoginStatus old, LoginStatus @new)
        {
            Log.Info(Tag, "{0}  event.authorization  {1}  ==>  {2}", sender, old, @new);
            LoginStatus = @new;
        }

        void OnActiveSenderStreamingStatusChanged(IZalbeRaSender sender, StreamingStatus old, StreamingStatus @new)
        {
            Log.Info(Tag, "{0}  event.streaming  {1}  ==>  {2}", sender, old, @new);
            StreamingStatus = @new;
        }

        void OnActiveSenderScreenLayoutChanged(IZalbeRaSender sender, ScreenLayout old, ScreenLayout @new)
        {
            Log.Info(Tag, "{0}  event.screen.layout  {1}  ==>  {2}", sender, old, @new);
            ScreenLayout = @new;
        }

        /// <summary>
        /// No local property exists for screen-position support, so this handler only logs. Nothing
        /// here raises IsScreenPositionSupportedChanged.
        /// </summary>
        void OnActiveSenderIsScreenPositionSupportedChanged(IZalbeRaSender sender, bool @new)
        {
            // The logged old value is taken as the negation of the new one, because boolean events
            // carry only the new state.
            Log.Info(Tag, "{0}  event.screen.position.supported  {1}  ==>  {2}", sender, !@new, @new);
        }

        void OnActiveSenderScreenPositionChanged(IZalbeRaSender sender, ScreenPosition old, ScreenPosition @new)
        {
            Log.Info(Tag, "{0}  event.screen.position  {1}  ==>  {2}", sender, old, @new);
            ScreenPosition = @new;
        }

        void OnActiveSenderOccupiedScreenPositionChanged(IZalbeRaSender sender, ScreenPosition old, ScreenPosition @new)
        {
            Log.Info(Tag, "{0}  event.screen.position.occupied  {1}  ==>  {2}", sender, old, @new);
            OccupiedScreenPosition = @new;
        }

        void OnActiveSenderIsAudioMutedChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.audio.is-muted  {1}  ==>  {2}", sender, !@new, @new);
            IsAudioMuted = @new;
        }

        void OnActiveSenderIsAudioVolumeSupportedChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.audio.volume.is-supported  {1}  ==>  {2}", sender, !@new, @new);
            IsAudioVolumeSupported = @new;
        }

        void OnActiveSenderIsRemoteAudioMuteSupportedChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.audio.mute.remote.is-supported  {1}  ==>  {2}", sender, !@new, @new);
            IsRemoteAudioMuteSupported = @new;
        }

        void OnActiveSenderAudioVolumeChanged(IZalbeRaSender sender, int old, int @new)
        {
            Log.Info(Tag, "{0}  event.audio.volume  {1}  ==>  {2}", sender, old, @new);
            AudioVolume = @new;
        }

        void OnActiveSenderIsRemoteViewSupportedChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.remote.view.is-supported  {1}  ==>  {2}", sender, !@new, @new);
            IsRemoteViewSupported = @new;
        }

        void OnActiveSenderIsRemoteViewEnabledChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.remote.view.is-enabled  {1}  ==>  {2}", sender, !@new, @new);
            IsRemoteViewEnabled = @new;
        }

        void OnActiveSenderIsProjectionLockedChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.projection.locked  {1}  ==>  {2}", sender, !@new, @new);
            IsProjectionLocked = @new;
        }

        void OnActiveSenderIsAutoPresentDisabledChanged(IZalbeRaSender sender, bool @new)
        {
            Log.Info(Tag, "{0}  event.auto.present.disabled  {1}  ==>  {2}", sender, !@new, @new);
            IsAutoPresentDisabled = @new;
        }

        /// <summary>
        /// Response-time samples are forwarded unchanged, without logging and without being stored.
        /// </summary>
        void OnActiveSenderResponseTime(IZalbeRaSender sender, ulong sequence, TimeSpan time)
        {
            RaiseResponseTime(sequence, time);
        }

        /// <summary>
        /// Runs only from the Disconnected branch of OnConnectionStatusChanged. Each value it
        /// assigns matches what InitializeTask sets for the same property.
        /// </summary>
        void ResetProperties()
        {
            Log.Highlight(Tag, "properties.reset");

            // Only the values the receiver supplies are reset here. User choices such as codec,
            // bitrate and volume are kept for the next session.
            OccupiedScreenPosition = definitions.ScreenPosition.None;

            IsAudioVolumeSupported = false;
            IsRemoteAudioMuteSupported = false;

            // With no receiver, remote view is treated as supported and enabled.
            IsRemoteViewSupported = true;
            // IsRemoteViewEnabled is also pushed by Register as a user setting, and it is reset to
            // true here. A session that turned remote view off therefore leaves the next one
            // starting with it on.
            IsRemoteViewEnabled = true;

            IsProjectionLocked = false;
        }

        #endregion

        #endregion


        #region Events

        /// <summary>
        /// The two-value events carry the old value and then the new one. The boolean events carry
        /// only the new value.
        /// </summary>
        public event Action<ZalbeRaService, string, string> UsernameChanged;
        public event Action<ZalbeRaService, string, string> PasscodeChanged;

        public event Action<ZalbeRaService, ServiceStatus, ServiceStatus> ServiceStatusChanged;
        public event Action<ZalbeRaService, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;
        public event Action<ZalbeRaService, LoginStatus, LoginStatus> LoginStatusChanged;
        public event Action<ZalbeRaService, StreamingStatus, StreamingStatus> StreamingStatusChanged;

        public event Action<ZalbeRaService> Loaded;
        public event Action<ZalbeRaService> Unloaded;
        public event Action<ZalbeRaService> Connected;
        public event Action<ZalbeRaService> Disconnected;
        public event Action<ZalbeRaService> LoggedIn;
        public event Action<ZalbeRaService> LoggedOut;
        public event Action<ZalbeRaService> Playing;
        public event Action<ZalbeRaService> Paused;
        public event Action<ZalbeRaService> Stopped;

        public event Action<ZalbeRaService, IZalbeRaReceiverEndpoint, IZalbeRaReceiverEndpoint> EndpointChanged;

        public event Action<ZalbeRaService, ScreenLayout, ScreenLayout> ScreenLayoutChanged;

        public event Action<ZalbeRaService, bool> IsScreenPositionSupportedChanged;
        public event Action<ZalbeRaService, ScreenPosition, ScreenPosition> ScreenPositionChanged;
        public event Action<ZalbeRaService, ScreenPosition, ScreenPosition> OccupiedScreenPositionChanged;

        public event Action<ZalbeRaService, ulong, TimeSpan> ResponseTime;
        public event Action<ZalbeRaService, Latency, Latency> LatencyChanged;

        public event Action<ZalbeRaService, VideoCodec, VideoCodec> VideoCodecChanged;
        public event Action<ZalbeRaService, int, int> VideoMaxFpsChanged;
        public event Action<ZalbeRaService, Size, Size> VideoMaxResolutionChanged;
        public event Action<ZalbeRaService, int, int> VideoMaxBitrateChanged;
        public event Action<ZalbeRaService, int, int> VideoQualityChanged;
        public event Action<ZalbeRaService, VideoSource, VideoSource> VideoSourceChanged;

        public event Action<ZalbeRaService, bool> IsAudioMutedChanged;
        public event Action<ZalbeRaService, bool> IsAudioVolumeSupportedChanged;
        public event Action<ZalbeRaService, bool> IsRemoteAudioMuteSupportedChanged;
        public event Action<ZalbeRaService, int, int> AudioVolumeChanged;

        public event Action<ZalbeRaService, bool> IsRemoteViewSupportedChanged;
        public event Action<ZalbeRaService, bool> IsRemoteViewEnabledChanged;

        public event Action<ZalbeRaService, bool> IsProjectLockedChanged;
        public event Action<ZalbeRaService, bool> IsAutoPresentDisabledChanged;
        public event Action<ZalbeRaService, bool> IsCanvasSupportChanged;

        #endregion


        #region Event Raisers

        /// <summary>
        /// Each raiser passes its arguments to the base-class RaiseEvent, with this service as the
        /// first event argument.
        /// </summary>
        private void RaiseUsernameChanged(string old, string @new)
        {
            RaiseEvent(UsernameChanged, this, old, @new);
        }

        private void RaisePasscodeChanged(string old, string @new)
        {
            RaiseEvent(PasscodeChanged, this, old, @new);
        }

        private void RaiseScreenLayoutChanged(ScreenLayout old, ScreenLayout @new)
        {
            RaiseEvent(ScreenLayoutChanged, this, old, @new);
        }

        private void RaiseScreenPositionChanged(ScreenPosition old, ScreenPosition @new)
        {
            RaiseEvent(ScreenPositionChanged, this, old, @new);
        }

        private void RaiseOccupiedScreenPositionChanged(ScreenPosition old, ScreenPosition @new)
        {
            RaiseEvent(OccupiedScreenPositionChanged, this, old, @new);
        }

        private void RaiseEndpointChanged(IZalbeRaReceiverEndpoint old, IZalbeRaReceiverEndpoint @new)
        {
            RaiseEvent(EndpointChanged, this, old, @new);
        }

        private void RaiseLatencyChanged(Latency old, Latency @new)
        {
            RaiseEvent(LatencyChanged, this, old, @new);
        }

        private void RaiseVideoCodecChanged(VideoCodec old, VideoCodec @new)
        {
            RaiseEvent(VideoCodecChanged, this, old, @new);
        }

        private void RaiseVideoMaxFpsChanged(int old, int @new)
        {
            RaiseEvent(VideoMaxFpsChanged, this, old, @new);
        }

        private void RaiseVideoMaxResolutionChanged(Size old, Size @new)
        {
            RaiseEvent(VideoMaxResolutionChanged, this, old, @new);
        }

        private void RaiseVideoMaxBitrateChanged(int old, int @new)
        {
            RaiseEvent(VideoMaxBitrateChanged, this, old, @new);
        }

        private void RaiseVideoQualityChanged(int old, int @new)
        {
            RaiseEvent(VideoQualityChanged, this, old, @new);
        }

        private void RaiseVideoSourceChanged(VideoSource old, VideoSource @new)
        {
            RaiseEvent(VideoSourceChanged, this, old, @new);
        }

        private void RaiseIsAudioMutedChanged(bool old, bool @new)
        {
            // Boolean change events carry only the new value. Listeners infer the old value as its
            // negation.
            RaiseEvent(IsAudioMutedChanged, this, @new);
        }

        private void RaiseIsAudioVolumeSupported(bool old, bool @new)
        {
            RaiseEvent(IsAudioVolumeSupportedChanged, this, @new);
        }

        private void RaiseIsRemoteAudioMuteSupported(bool old, bool @new)
        {
            RaiseEvent(IsRemoteAudioMuteSupportedChanged, this, @new);
        }

        private void RaiseAudioVolumeChanged(int old, int @new)
        {
            RaiseEvent(AudioVolumeChanged, this, old, @new);
        }

        private void RaiseIsRemoteViewSupported(bool old, bool @new)
        {
            RaiseEvent(IsRemoteViewSupportedChanged, this, @new);
        }

        private void RaiseIsRemoteViewEnabledChanged(bool old, bool @new)
        {
            RaiseEvent(IsRemoteViewEnabledChanged, this, @new);
        }

        private void RaiseIsProjectLockedChanged(bool old, bool @new)
        {
            RaiseEvent(IsProjectLockedChanged, this, @new);
        }

        private void RaiseIsAutoPresentDisabledChanged(bool old, bool @new)
        {
            RaiseEvent(IsAutoPresentDisabledChanged, this, @new);
        }

        private void RaiseIsCanvasSupportChanged(bool old, bool @new)
        {
            RaiseEvent(IsCanvasSupportChanged, this, @new);
        }

        private void RaiseServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            RaiseEvent(ServiceStatusChanged, this, old, @new);
        }

        private void RaiseConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            RaiseEvent(ConnectionStatusChanged, this, old, @new);
        }

        private void RaiseLoginStatusChanged(LoginStatus old, LoginStatus @new)
        {
            RaiseEvent(LoginStatusChanged, this, old, @new);
        }

        private void RaiseStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
            RaiseEvent(StreamingStatusChanged, this, old, @new);
        }

        private void RaiseLoaded()
        {
            RaiseEvent(Loaded, this);
        }

        private void RaiseUnloaded()
        {
            RaiseEvent(Unloaded, this);
        }

        private void RaiseConnected()
        {
            RaiseEvent(Connected, this);
        }

        private void RaiseDisconnected()
        {
            RaiseEvent(Disconnected, this);
        }

        private void RaiseLoggedIn()
        {
            RaiseEvent(LoggedIn, this);
        }

        private void RaiseLoggedOut()
        {
            RaiseEvent(LoggedOut, this);
        }

        private void RaisePlaying()
        {
            RaiseEvent(Playing, this);
        }

        private void RaisePaused()
        {
            RaiseEvent(Paused, this);
        }

        private void RaiseStopped()
        {
            RaiseEvent(Stopped, this);
        }

        private void RaiseResponseTime(ulong sequence, TimeSpan time)
        {
            RaiseEvent(ResponseTime, this, sequence, time);
        }

        #endregion


        #region Transactions

        /// <summary>
        /// Overridden as a no-op. The tasks below check ServiceStatus themselves where they need a
        /// loaded service.
        /// </summary>
        protected override void EnsureLoaded()
        {
            return;
        }

        /// <summary>
        /// The same path reaches every factory, so all senders are built from one library path.
        /// </summary>
        public void Initialize(string path, TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                false, 
                onComplete, 
                onError, 
                this, 
                new Action<string>(InitializeTask),
                path
            );
        }

        /// <summary>
        /// The body of CloseTask catches its own exceptions, so a failed close normally still ends
        /// in the success callback.
        /// </summary>
        public void Close(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                false, 
                onComplete, 
                onError, 
                this, 
                new Action(CloseTask)
            );
        }

        /// <summary>
        /// Query needs the senders built by Initialize. QueryTask fails with QueryFailed when no
        /// sender completes.
        /// </summary>
        public void Query(string address, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Func<string, IZalbeRaReceiverEndpoint>(QueryTask),
                address
            );
        }

        /// <summary>
        /// Every sender is asked, and the receivers from all completed senders are merged.
        /// </summary>
        public void Discover(TaskCompleted<ZalbeRaService, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete,
                onError,
                this,
                new Func<IEnumerable<IZalbeRaReceiverEndpoint>>(DiscoverTask)
            );
        }

        /// <summary>
        /// This overload resolves the address through QueryTask first. The endpoint overload below
        /// skips that query.
        /// </summary>
        public void Login(string address, string username, string passcode, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Func<string, string, string, IZalbeRaReceiverEndpoint>(LoginTask),
                address,
                username,
                passcode
            );
        }

        public void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete,
                onError,
                this,
                new Func<IZalbeRaReceiverEndpoint, string, string, IZalbeRaReceiverEndpoint>(LoginTask),
                endpoint,
                username,
                passcode
            );
        }

        /// <summary>
        /// DisconnectTask logs its own errors and does not rethrow them.
        /// </summary>
        public void Disconnect(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Action(DisconnectTask)
            );
        }

        /// <summary>
        /// Unlike Stop and Disconnect, Play and Pause rethrow their errors, so failures reach
        /// onError.
        /// </summary>
        public void Play(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Action(PlayTask)
            );
        }

        public void Pause(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Action(PauseTask)
            );
        }

        public void Stop(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
        {
            Execute
            (
                onComplete, 
                onError, 
                this, 
                new Action(StopTask)
            );
        }

        /// <summary>
        /// The empty callbacks drop both completion and error, so the caller learns nothing of the
        /// outcome. EnableLoggingTask also only logs its failures.
        /// </summary>
        public void EnableLogging(string path)
        {
            Execute<ZalbeRaService>((s) => { }, (s, c, m) => { }, this, new Action<string>(EnableLoggingTask), path);
        }

        public void DisableLogging()
        {
            Execute<ZalbeRaService>((s) => { }, (s, c, m) => { }, this, new Action(DisableLoggingTask));
        }

        /// <summary>
        /// The same empty callbacks apply here. The three flags go to every loaded sender
        /// unchanged.
        /// </summary>
        public void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer)
        {
            Execute<ZalbeRaService>((s) => { }, (s, c, m) => { }, this, new Action<bool, bool, bool>(SetEncryptSettingTask), encProbe, encMessage, validateCer);
        }

        #endregion


        #region Commands

        private void InitializeTask(string path)
        {
            try
            {
                // The settings are resolved from the Caliburn.Micro IoC container on each call.
                // Here they only decide how much is logged.
                var settings = Caliburn.Micro.IoC.Get<SettingsViewModel>();
                // The library path is included in the log only in debug mode.
                Log.Info(Tag, "task.initialize  STARTED{0}", settings.IsDebugMode ? String.Format("  path= " + path) : String.Empty);

                switch (ServiceStatus)
                {
                    case ServiceStatus.Loading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the loading state");

                    // Initialize is idempotent. A loaded service returns without reloading or
                    // resetting any property.
                    case ServiceStatus.Loaded:
                        return;

                    case ServiceStatus.Unloading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the unloading state");

                    case ServiceStatus.Unloaded:
                        // All properties are reset to defaults before any sender is created. Every
                        // setter raises its change event only when the value actually differs.
                        ServiceStatus = ServiceStatus.Loading;
                        ConnectionStatus = ConnectionStatus.Disconnected;
                        LoginStatus = LoginStatus.LoggedOut;
                        StreamingStatus = StreamingStatus.Stopped;
                        Passcode = string.Empty;
                        Endpoint = null;
                        ScreenLayout = definitions.ScreenLayout.Fullscreen;
                        ScreenPosition = definitions.ScreenPosition.Auto;
                        OccupiedScreenPosition = definitions.ScreenPosition.None;
                        // The defaults chosen here are what Register later pushes into the first
                        // sender that becomes active.
                        Latency = definitions.Latency.Realtime;
                        VideoCodec = definitions.VideoCodec.Auto;
                        VideoMaxFps = 30;
                        VideoMaxResolution = Size.Empty;
                        // The bitrate here is in the same units as VideoMaxBitrate, for example
                        // 5000000.
                        VideoMaxBitrate = 5000000;
                        VideoQuality = 100;
                        VideoSource = definitions.VideoSource.None;
                        IsAudioMuted = false;
                        IsAudioVolumeSupported = false;
                        IsRemoteAudioMuteSupported = false;
                        AudioVolume = 100;
                        IsRemoteViewSupported = true;
                        IsRemoteViewEnabled = true;
                        IsProjectionLocked = false;

                        // Ensure the senders are loaded
                        _senders.Clear();
                        // One sender is built per factory, in factory order, each with the same
                        // path. A factory that throws lands in the catch below, which returns the
                        // service to Unloaded.
                        foreach (var factory in Factories)
                            _senders.Add(factory(path));

                        // Initialize all senders
                        var tasks = MethodTaskTransaction<IZalbeRaSender>.Execute
                        (
                            senders: _senders, 
                            method: (source, complete, error) => source.Initialize(complete, error), 
                            timeout: Timeout
                        ).ToList();

                        // The ToList above materializes the outcomes once, so this logging loop
                        // and the All check below read the same results.
                        foreach (var task in tasks)
                        {
                            if (!task.IsComplete)
                                Log.Error(Tag, "task.initialize  {0}", task);
                            else
                                Log.Info(Tag, "task.initialize  {0}", task);
                        }

                        // Make sure there is at least one active sender
                        if (tasks.All(x => !x.IsComplete))
                            throw new TaskException(ErrorCode.InitializationError, "Failed to initialize all senders!");

                        // Reaching this point means at least one sender completed. If no library
                        // is supported, _senders is empty; All over an empty sequence is true, so
                        // Initialize throws InitializationError instead of loading with no
                        // senders.
                        ServiceStatus = ServiceStatus.Loaded;
                        Log.Info(Tag, "task.initialize  COMPLETE");
                        break;

                    default:
                        throw new TaskException(ErrorCode.InvalidServiceState, string.Format("Unknown service state ({0})", ServiceStatus));
                }
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.initialize  EXCEPTION  {0}", e);

                // Any initialization failure returns the service to Unloaded, which also forces
                // the streaming, login and connection statuses back to their idle values. The
                // exception is then rethrown to the caller.
                ServiceStatus = ServiceStatus.Unloaded;
                throw;
            }
        }

        private void CloseTask()
        {
            try
            {
                Log.Info(Tag, "task.close  STARTED");

                switch (ServiceStatus)
                {
                    // The catch below swallows this throw and the finally block still runs. A
                    // Close during Loading therefore ends with no senders and ServiceStatus
                    // Unloaded.
                    case ServiceStatus.Loading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the loading state");

                    case ServiceStatus.Loaded:
                        // Unloading is published before any work starts, so an Initialize arriving
                        // meanwhile throws on its Unloading case.
                        ServiceStatus = ServiceStatus.Unloading;
                        // Close disconnects any active session before closing the senders.
                        // Disconnect errors are swallowed so that closing always goes ahead.
                        SafelyDisconnectTask();

                        // Every sender is closed, not only the active one. A failure on one sender
                        // is logged and does not stop the others.
                        var tasks = MethodTaskTransaction<IZalbeRaSender>.Execute
                        (
                            senders: _senders, 
                            method: (source, complete, error) => source.Close(complete, error), 
                            timeout: Timeout
                        ).ToList();

                        foreach (var task in tasks)
                        {
                            if (!task.IsComplete)
                                Log.Error(Tag, "task.close  {0}", task);
                            else
                                Log.Info(Tag, "task.close  {0}", task);
                        }
                        break;

                    case ServiceStatus.Unloading:
                        throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the unloading state");

                    case ServiceStatus.Unloaded:
                        // Returning here still runs the finally block. Senders left behind by a
                        // failed Initialize, which does not clear _senders, are dropped as well.
                        return;

                    default:
                        throw new TaskException(ErrorCode.InvalidServiceState, string.Format("Unknown service state ({0})", ServiceStatus));
                }
            }
            catch (Exception e)
            {
                // Close errors, including the stuck-state exceptions above, are logged and not
                // rethrown.
                Log.Error(Tag, "task.close  EXCEPTION  {0}", e);
            }
            finally
            {
                // The senders are dropped on every path. Setting ServiceStatus to Unloaded
                // afterwards cascades, through OnServiceStatusChanged, into Stopped, LoggedOut and
                // Disconnected. A later Initialize then builds fresh senders.
                _senders.Clear();

                // Unloaded is set last, after the list is cleared, so handlers of the Unloaded
                // event see an empty Senders list.
                Log.Info(Tag, "task.close  COMPLETE");
                ServiceStatus = ServiceStatus.Unloaded;
            }
        }

        private IZalbeRaReceiverEndpoint QueryTask(string address)
        {
            try
            {
                Log.Info(Tag, "task.query  STARTED  address= {0}", address);

                // AnySuccess runs the query across the senders. The first completed non-null
                // result, in sender order, is returned. A query can complete with a null result,
                // which is why both checks are needed.
                var tasks = MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint>.AnySuccess
                (
                    senders: _senders, 
                    method: (source, complete, error) => source.Query(address, complete, error), 
                    timeout: Timeout
                ).ToList();

                // The results were materialized by the ToList above, so this loop and the later
                // checks all read the same outcomes.
                foreach (var task in tasks)
                {
                    if (!task.IsComplete)
                        Log.Error(Tag, "task.query  {0}", task);
                    else
                        Log.Info(Tag, "task.query  {0}", task);
                }

                // Make sure at least one sender answered
                if (tasks.All(x => !x.IsComplete))
                    throw new TaskException(ErrorCode.QueryFailed, "Failed to query from all senders!");

                // Handle null query results
                var endpoint = tasks.Where(x => x.IsComplete && x.Result != null)
                                    .Select(x => x.Result)
                                    .FirstOrDefault();

                // For example, with two senders where the first completes with null and the second
                // with an endpoint, the second endpoint is returned. If both complete with null,
                // Query fails with Invalid endpoint.
                if (endpoint == null)
                    throw new TaskException(ErrorCode.QueryFailed, "Invalid endpoint!");

                Log.Info(Tag, "task.query  COMPLETE  address= {0}  endpoint {1}", address, endpoint);
                return endpoint;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.query  EXCEPTION  address= {0}  {1}", address, e);
                throw;
            }
        }

        private IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask()
        {
            try
            {
                Log.Info(Tag, "task.discover  STARTED");

                var tasks = MethodTaskTransaction<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>>.Execute
                (
                    _senders,
                    (source, complete, error) => source.Discover(complete, error),
                    Timeout
                ).ToList();

                foreach (var task in tasks)
                {
                    if (!task.IsComplete)
                        Log.Error(Tag, "task.discover  {0}", task);
                    else
                        Log.Info(Tag, "task.discover  {0}", task);
                }

                // Make sure at least one sender discovered
                if (tasks.All(x => !x.IsComplete))
                    throw new TaskException(ErrorCode.DiscoverFailed, "Failed to discover from any senders!");

                // Combine the receiver lists
                var receivers = tasks.Where(x => x.IsComplete)
                                     .SelectMany(x => x.Result);

                // The combined list is a deferred SelectMany over the already-materialized tasks,
                // and the caller evaluates it on enumeration. Duplicates across senders are kept,
                // so two senders that each find 3 receivers give 6 entries.
                Log.Info(Tag, "task.discover  COMPLETE");
                return receivers;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", e);
                throw;
            }
        }

        private IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
        {
            // Any query failure throws from here, before the other overload's try block is
            // entered. In that case ConnectionStatus is not forced to Disconnected.
            var endpoint = QueryTask(address);
            // A login by address is a query followed by a login to the endpoint found. The first
            // sender to answer determines which library serves the session.
            return LoginTask(endpoint, username, passcode);
        }

        private IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode)
        {
            try
            {
                // Trivial Cases: __________________________________________________________________________________
                switch (LoginStatus)
                {
                    case LoginStatus.LoggedIn:

                        // Logging in again to the endpoint already in use returns at once. There
                        // is no second login and no status change, so repeated calls with the same
                        // endpoint cost nothing.
                        if (endpoint.EqualTo(Endpoint))
                            return endpoint;

                        // A login to a different endpoint first tears down the current session.
                        // Any error from that teardown is swallowed, so the new login goes ahead
                        // even if the old session did not close cleanly.
                        SafelyDisconnectTask();
                        break;

                    case LoginStatus.LoggingIn:
                        throw new TaskException(ErrorCode.InvalidLoginState, "Service is stuck in the logging-in state");

                    case LoginStatus.LoggingOut:
                        throw new TaskException(ErrorCode.InvalidLoginState, "Service is stuck in the logging-out state");

                    case LoginStatus.LoggedOut:
                    default:
                        break;
                }
                // _________________________________________________________________________________________________
                Log.Info(Tag, "task.login  STARTED  endpoint= {0}  username= {1}  code= {2}", 
                    endpoint, username.Hash(), passcode.Hash());

                // Start the new login sequence
                var sender = endpoint.Service;
                // Active is set before Login is sent. Setting it runs Register, which pushes the
                // stored settings to this sender and subscribes to its events. Status changes that
                // the sender raises during login are therefore already forwarded.
                Active = sender;

                var task = MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint>.Execute
                (
                    sender,
                    (source, complete, error) => source.Login(endpoint, username, passcode, complete, error),
                    Timeout
                );

                // Errors, timeouts and other incomplete outcomes are checked in that order, so a
                // timeout is reported with the TimedOut code rather than the generic LoginFailed.
                if (task.IsErrored)
                {
                    Log.Error(Tag, "task.login  {0}", task);
                    throw new TaskException(task.ErrorCode, task.ErrorMessage);
                }

                if (task.IsTimedOut)
                {
                    Log.Error(Tag, "task.login  {0}", task);
                    throw new TaskException(ErrorCode.TimedOut, "Login timed-out.");
                }

                if (!task.IsComplete)
                {
                    Log.Error(Tag, "task.login  {0}", task);
                    throw new TaskException(ErrorCode.LoginFailed, "Login failed.");
                }

                Log.Info(Tag, "task.login  COMPLETE  endpoint= {0}  username= {1}  code= {2}  task= {3}",
                    endpoint, username.Hash(), passcode.Hash(), task);

                // Only the connection status is set here. The login status arrives through the
                // sender's LoginStatusChanged event, which the setting of Active subscribed to.
                ConnectionStatus = ConnectionStatus.Connected;
                // The caller receives the endpoint the sender returns, which can differ from the
                // one passed in. Endpoint itself is not assigned here.
                return task.Result;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.login  EXCEPTION  {0}", e);
                
                // Any login failure forces Disconnected. Through OnConnectionStatusChanged this
                // also forces Stopped and LoggedOut and resets the receiver-dependent properties.
                ConnectionStatus = ConnectionStatus.Disconnected;
                throw;
            }
        }

        /// <summary>
        /// DisconnectTask already catches exceptions from its body. This wrapper also absorbs
        /// anything thrown from DisconnectTask's finally block, such as an exception from a
        /// status-change handler.
        /// </summary>
        private void SafelyDisconnectTask()
        {
            try
            {
                DisconnectTask();
            }
            catch
            {
                /* Handled within DisconnectTask, Exception captured to eat it. */
            }
        }

        private void DisconnectTask()
        {
            try
            {
                // Connected has no case here, so it leaves the switch and goes on to disconnect.
                switch (ConnectionStatus)
                {
                    // These stuck-state throws are caught below and the finally block still runs.
                    // A Disconnect during Connecting therefore still ends with Active cleared,
                    // LoggedOut and Disconnected.
                    case ConnectionStatus.Disconnecting:
                        throw new TaskException(ErrorCode.InvalidDisconnectState, "Service is stuck in the disconnecting state");

                    case ConnectionStatus.Connecting:
                        throw new TaskException(ErrorCode.InvalidDisconnectState, "Service is stuck in the connecting state");

                    case ConnectionStatus.Disconnected:
                        // Even when the service already shows Disconnected, a sender that still
                        // reports itself connected is disconnected. The early return happens only
                        // when there is nothing left to disconnect.
                        if (Active == null || Active.IsDisconnected)
                            return;

                        break;
                }

                Log.Info(Tag, "task.disconnect  STARTED");

                // Disconnecting is published before any work begins. A concurrent Disconnect call
                // then fails on the stuck-state check instead of running twice.
                ConnectionStatus = ConnectionStatus.Disconnecting;

                // Login moves to LoggingOut only if it was not already LoggedOut, which avoids
                // raising a change event for nothing.
                if (LoginStatus != LoginStatus.LoggedOut)
                    LoginStatus = LoginStatus.LoggingOut;
                
                // Streaming is stopped before the sender disconnects. SafelyStopTask always leaves
                // StreamingStatus at Stopped, even when the stop call fails.
                SafelyStopTask();
                // The sender is copied and Active is cleared before Disconnect is sent. Clearing
                // Active unsubscribes from the sender, so its disconnect-time events are no longer
                // forwarded. The service sets its own final statuses in the finally block instead.
                var sender = Active;
                Active = null;

                // The copied sender is disconnected even though Active is now null. Only errors
                // and timeouts are checked; any other outcome is logged as the result.
                var task = MethodTaskTransaction<IZalbeRaSender>.Execute
                (
                    sender,
                    (source, complete, error) => source.Disconnect(complete, error),
                    Timeout
                );

                if (task.IsErrored)
                {
                    Log.Error(Tag, "task.disconnect  {0}", task);
                    throw new TaskException(task.ErrorCode, task.ErrorMessage);
                }
                
                if (task.IsTimedOut)
                {
                    Log.Error(Tag, "task.disconnect  {0}", task);
                    throw new TaskException(ErrorCode.TimedOut, "Disconnect timed-out.");
                }

                Log.Info(Tag, "task.disconnect  {0}", task);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown. Callers of Disconnect always see success,
                // and the finally block still resets the state.
                Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", e);
            }
            finally
            {
                Log.Info(Tag, "task.disconnect  COMPLETE");
                // These final states are applied on every path, including errors and timeouts. The
                // login status is set before the connection status, so the Disconnected handlers
                // see LoggedOut.
                Active = null;
                LoginStatus = LoginStatus.LoggedOut;
                ConnectionStatus = ConnectionStatus.Disconnected;
            }
        }

        private void SafelyStopTask()
        {
            try
            {
                StopTask();
            }
            catch
            {
                /* Handled within StopTask, Exception captured to eat it. */
            }
        }

        private void StopTask()
        {
            try
            {
                switch (StreamingStatus)
                {
                    // This early return still runs the finally block, which logs COMPLETE and
                    // assigns Stopped again.
                    case StreamingStatus.Stopped:
                        return;

                    // These throws are caught below and the finally block sets Stopped. A Stop
                    // during Starting therefore forces Stopped without calling the sender.
                    case StreamingStatus.Starting:
                        throw new TaskException(ErrorCode.InvalidStopState, "Service is stuck in the starting state");

                    case StreamingStatus.Pausing:
                        throw new TaskException(ErrorCode.InvalidStopState, "Service is stuck in the pausing state");

                    case StreamingStatus.Stopping:
                        throw new TaskException(ErrorCode.InvalidStopState, "Service is stuck in the stopping state");

                    case StreamingStatus.Playing:
                    case StreamingStatus.Paused:
                    default:
                        Log.Info(Tag, "task.stop  STARTED");

                        // The transitional state is set before the sender call. A second stop
                        // arriving meanwhile hits the Stopping case and fails instead of stopping
                        // twice.
                        StreamingStatus = StreamingStatus.Stopping;

                        // Stop always targets Active. DisconnectTask calls SafelyStopTask before
                        // it clears Active, which is why the stop must come first there.
                        var task = MethodTaskTransaction<IZalbeRaSender>.Execute
                        (
                            Active,
                            (source, complete, error) => source.Stop(complete, error),
                            Timeout
                        );

                        if (task.IsErrored)
                        {
                            Log.Error(Tag, "task.stop  {0}", task);
                            throw new TaskException(task.ErrorCode, task.ErrorMessage);
                        }

                        if (task.IsTimedOut)
                        {
                            Log.Error(Tag, "task.stop  {0}", task);
                            throw new TaskException(ErrorCode.TimedOut, "Stop timed-out.");
                        }

                        if (!task.IsComplete)
                        {
                            Log.Error(Tag, "task.stop  {0}", task);
                            throw new TaskException(ErrorCode.StopFailed, "Stop failed.");
                        }

                        Log.Info(Tag, "task.stop  {0}", task);
                        break;
                }
            }
            catch (Exception e)
            {
                // Stop errors are logged, not rethrown, and the finally block always reports
                // Stopped. Callers of Stop therefore always see success.
                Log.Error(Tag, "task.stop  EXCEPTION  {0}", e);
            }
            finally
            {
                Log.Info(Tag, "task.stop  COMPLETE");
                StreamingStatus = StreamingStatus.Stopped;
            }
        }

        private void PlayTask()
        {
            try
            {
                // Play and Pause require an established connection. Login is what moves the
                // service to Connected.
                if (ConnectionStatus != ConnectionStatus.Connected)
                    throw new TaskException(ErrorCode.InvalidPlayState, "Service is not connected");

                switch (StreamingStatus)
                {
                    // Only Playing returns early. Stopped and Paused both start playback through
                    // the sender.
                    case StreamingStatus.Playing:
                        return;

                    case StreamingStatus.Starting:
                        throw new TaskException(ErrorCode.InvalidPlayState, "Service is stuck in the starting state");

                    case StreamingStatus.Stopping:
                        throw new TaskException(ErrorCode.InvalidPlayState, "Service is stuck in the stopping state");

                    case StreamingStatus.Pausing:
                        throw new TaskException(ErrorCode.InvalidPlayState, "Service is stuck in the pausing state");

                    case StreamingStatus.Stopped:
                    case StreamingStatus.Paused:
                    default:
                        Log.Info(Tag, "task.play  STARTED");

                        // Starting is set before the sender call, so a second Play arriving
                        // meanwhile hits the Starting case and throws.
                        StreamingStatus = StreamingStatus.Starting;

                        var task = MethodTaskTransaction<IZalbeRaSender>.Execute
                        (
                            Active,
                            (source, complete, error) => source.Play(complete, error),
                            Timeout
                        );

                        if (task.IsErrored)
                        {
                            Log.Error(Tag, "task.play  {0}", task);
                            throw new TaskException(task.ErrorCode, task.ErrorMessage);
                        }

                        if (task.IsTimedOut)
                        {
                            Log.Error(Tag, "task.play  {0}", task);
                            throw new TaskException(ErrorCode.TimedOut, "Play timed-out.");
                        }

                        if (!task.IsComplete)
                        {
                            Log.Error(Tag, "task.play  {0}", task);
                            throw new TaskException(ErrorCode.PlayFailed, "Play failed.");
                        }

                        Log.Info(Tag, "task.play  COMPLETE  {0}", task);

                        // Playing is set from the transaction result, whatever
                        // StreamingStatusChanged events the sender raised during the call.
                        StreamingStatus = StreamingStatus.Playing;
                        break;
                }
            }
            catch (Exception e)
            {
                // This catch also handles the not-connected and stuck-state throws. For example, a
                // Play during Pausing moves the status from Pausing to Stopped before rethrowing.
                Log.Error(Tag, "task.play  EXCEPTION  {0}", e);

                // A failed play or pause leaves the stream Stopped, not in its previous state,
                // before the error is rethrown.
                StreamingStatus = StreamingStatus.Stopped;
                throw;
            }
        }

        private void PauseTask()
        {
            try
            {
                // The connection check is the same as in Play. A Pause during Connecting or
                // Disconnecting throws and, through the catch, sets Stopped.
                if (ConnectionStatus != ConnectionStatus.Connected)
                    throw new TaskException(ErrorCode.InvalidPauseState, "Service is not connected");

                switch (StreamingStatus)
                {
                    case StreamingStatus.Paused:
                        return;

                    case StreamingStatus.Starting:
                        throw new TaskException(ErrorCode.InvalidPauseState, "Service is stuck in the starting state");

                    case StreamingStatus.Pausing:
                        throw new TaskException(ErrorCode.InvalidPauseState, "Service is stuck in the pausing state");

                    case StreamingStatus.Stopping:
                        throw new TaskException(ErrorCode.InvalidPauseState, "Service is stuck in the stopping state");

                    // Pausing is allowed only from Playing; resuming from Paused goes through
                    // Play.
                    case StreamingStatus.Stopped:
                        throw new TaskException(ErrorCode.InvalidPauseState, "Service is stopped, can't pause");

                    case StreamingStatus.Playing:
                    default:
                        Log.Info(Tag, "task.pause  STARTED");

                        StreamingStatus = StreamingStatus.Pausing;

                        var task = MethodTaskTransaction<IZalbeRaSender>.Execute
                        (
                            Active,
                            (source, complete, error) => source.Pause(complete, error),
                            Timeout
                        );

                        if (task.IsErrored)
                        {
                            Log.Error(Tag, "task.pause  {0}", task);
                            throw new TaskException(task.ErrorCode, task.ErrorMessage);
                        }

                        if (task.IsTimedOut)
                        {
                            Log.Error(Tag, "task.pause  {0}", task);
                            throw new TaskException(ErrorCode.TimedOut, "Pause timed-out.");
                        }

                        if (!task.IsComplete)
                        {
                            Log.Error(Tag, "task.pause  {0}", task);
                            throw new TaskException(ErrorCode.PauseFailed, "Pause failed.");
                        }

                        Log.Info(Tag, "task.pause  COMPLETE  {0}", task);

                        // Paused is set from the transaction result. A later Play, not Pause,
                        // resumes the stream.
                        StreamingStatus = StreamingStatus.Paused;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.pause  EXCEPTION  {0}", e);

                StreamingStatus = StreamingStatus.Stopped;
                throw;
            }
        }

        private void EnableLoggingTask(string path)
        {
            try
            {
                // The loaded check comes before the flag test, so calls made before Initialize
                // leave _loggingEnabled unchanged.
                if (ServiceStatus != ServiceStatus.Loaded)
                    throw new TaskException(ErrorCode.InvalidServiceState, "Service is not loaded");

                // A null flag means logging was never set, so the first enable or disable call
                // always reaches the senders. After that, repeated calls with the same setting do
                // nothing.
                if (_loggingEnabled.HasValue && _loggingEnabled.Value)
                    return;

                // The flag is set before the broadcast, so a failing sender does not make the next
                // call retry.
                _loggingEnabled = true;

                // The path goes to every sender unchanged, and the transaction results are
                // ignored.
                MethodTaskTransaction<IZalbeRaSender>.Execute
                (
                    _senders,
                    (source, complete, error) => source.EnableLogging(path, complete, error),
                    Timeout
                );
            }
            catch (Exception e)
            {
                // Logging errors, including calls made while the service is not loaded, are only
                // logged here. EnableLogging also passes empty callbacks.
                Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", e);
            }
        }

        private void DisableLoggingTask()
        {
            try
            {
                if (ServiceStatus != ServiceStatus.Loaded)
                    throw new TaskException(ErrorCode.InvalidServiceState, "Service is not loaded");

                // For example, the first Disable while the flag is still null reaches the senders
                // and sets it to false. A second Disable then returns at once.
                if (_loggingEnabled.HasValue && !_loggingEnabled.Value)
                    return;

                _loggingEnabled = false;

                MethodTaskTransaction<IZalbeRaSender>.Execute
                (
                    _senders,
                    (source, complete, error) => source.DisableLogging(complete, error),
                    Timeout
                );
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", e);
            }
        }

        private void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer)
        {
            // The settings are logged before the loaded check, so even rejected calls leave a
            // record.
            Log.Info(Tag, "SetEncryptSettingTask: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ", encProbe, encMessage, validateCer);

            try
            {
                // A call before Initialize or after Close fails here and is only logged.
                if (ServiceStatus != ServiceStatus.Loaded)
                    throw new TaskException(ErrorCode.InvalidServiceState, "Service is not loaded");

                // The encryption settings go to every sender, not only the active one, and
                // per-sender results are ignored.
                MethodTaskTransaction<IZalbeRaSender>.Execute
                (
                    _senders,
                    (source, complete, error) => source.SetEncryptSetting(encProbe, encMessage, validateCer, complete, error),
                    Timeout
                );
            }
            catch (Exception e)
            {
                Log.Error(Tag, "task.SetEncrytSettingTask  EXCEPTION  {0}", e);
            }
        }

        #endregion


        #region Helpers

        /// <summary>
        /// This is the common path for the per-property setters. The value is sent only to the
        /// active sender, and the result of that call is not checked. The local field is then
        /// updated, and a value equal to the current one is reported as a PropertyNotChanged
        /// TaskException.
        /// </summary>
        private PropertyUpdateResult<TValue> SetProperty<TValue>
        (
            string                                               name, 
            TValue                                               @new,
            Func<TValue>                                         getter,
            PropertyTaskTransaction<IZalbeRaSender, TValue>.Property setter, 
            Func<TValue, bool>                                   updater
        )
        {
            // The old value is read through the getter, which prefers the active sender's value
            // over the local field.
            var old = getter();
            try
            {
                // Only Active receives the value, and the transaction outcome is discarded. Only
                // exceptions thrown out of Execute itself reach the catches below.
                PropertyTaskTransaction<IZalbeRaSender, TValue>.Execute(Active, @new, setter, Timeout);

                // The updater returns false when the field already holds the value. For example,
                // setting VideoMaxFps to 30 while it is 30 throws, even though the sender was
                // still called.
                if (!updater(@new))
                    throw new TaskException<TValue>(ErrorCode.PropertyNotChanged, "Property not changed", @new);

                Log.Info(Tag, "task.property.{0}  SET  {1}  ==>  {2}", name, old, @new);
                // The result pairs the value read through the getter before the call with the
                // requested value.
                return new PropertyUpdateResult<TValue>(old, @new);
            }
            catch (TaskException e)
            {
                // PropertyNotChanged is expected when the value does not change, so it is rethrown
                // without being logged as an error.
                if (e.Code != ErrorCode.PropertyNotChanged)
                {
                    Log.Error(Tag, "task.property.{0}  {1}  ==>  {2}  TASK EXCEPTION  {3}",
                        name, old, @new, e);
                }

                throw;
            }
            catch (Exception e)
            {
                // Any other exception is logged with the plain EXCEPTION label and rethrown. This
                // includes one thrown by a change handler that runs inside the updater.
                Log.Error(Tag, "task.property.{0}  {1}  ==>  {2}  EXCEPTION  {3}",
                    name, old, @new, e);
                throw;
            }
        }

        #endregion
    }
}
