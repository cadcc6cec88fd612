using zalbera.services.definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows; // Size

namespace zalbera.services
{
    /// <summary>
    /// ZalbeRa Sender.
    /// </summary>
    public abstract class ZalbeRaSender : ComponentModel, IZalbeRaSender
    {
        #region Internals

        private const string Tag = @"zalbera.base.";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalbeRaSender"/> class.
        /// </summary>
        protected ZalbeRaSender(string name, LibraryInformation info)
            : base(name)
        {
            // Library is set once here. The setter is private and nothing else in this class
            // writes it.
            Library = info;
        }

        /// <summary>
        /// Returns a string that represents this sender.
        /// </summary>
        public override string ToString()
        {
            // The text shown for a sender is the library's technology name and does not depend on
            // connection state.
            return Library.Technology;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Underlying library information.
        /// </summary>
        public LibraryInformation Library { get; private set; }

        #endregion

        #region Username

        private string _username;

        /// <summary>
        /// Username.
        /// </summary>
        public string Username
        {
            get { return _username; }
            // UpdateProperty is given RaiseUsernameChanged as its change callback. The callback
            // takes the old and new values.
            protected set { UpdateProperty(ref _username, value, RaiseUsernameChanged); }
        }

        /// <summary>
        /// Sets the username.
        /// </summary>
        public void SetUsername(string value, TaskPropertyUpdated<IZalbeRaSender, string> onComplete, TaskErrored<IZalbeRaSender, string> onError)
        {
            // Same pattern as every SetX method. UpdateUsername, which subclasses implement,
            // receives the old and new values and returns a bool. The last lambda stores the new
            // value through the protected setter, so UsernameChanged fires through the normal
            // property path.
            UpdateProperty(this, value, () => Username, UpdateUsername, (old, @new) => Username = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the username.
        /// </summary>
        protected abstract bool UpdateUsername(string old, string @new);

        #endregion

        #region Passcode
        
        private string _passcode;
        
        /// <summary>
        /// Passcode.
        /// </summary>
        public string Passcode {
            get { return _passcode; }
            // There is no SetPasscode counterpart; only subclasses can change this value.
            protected set { UpdateProperty(ref _passcode, value, RaisePasscodeChanged); }
        }
        
        #endregion

        #region Service Status

        private ServiceStatus _serviceStatus;

        /// <summary>
        /// Service status.
        /// </summary>
        public ServiceStatus ServiceStatus
        {
            get { return _serviceStatus; }
            // Every write goes through the guard below, so subclasses can't bypass the transition
            // rule.
            protected set { UpdateServiceStatusProperty(value); }
        }

        /// <summary>
        /// Updates the service status.
        /// </summary>
        private void UpdateServiceStatusProperty(ServiceStatus value)
        {
            // A late transitional report must not undo a settled state: once Unloaded, an
            // Unloading report is dropped, and once Loaded, a Loading report is dropped. Any other
            // value, including a jump between the two settled states, goes through.
            switch (_serviceStatus)
            {
                case ServiceStatus.Unloaded:
                    if (value == ServiceStatus.Unloading)
                        return;
                    break;
                case ServiceStatus.Loaded:
                    if (value == ServiceStatus.Loading)
                        return;
                    break;
            }

            UpdateProperty(ref _serviceStatus, value, OnServiceStatusChanged);
        }

        #endregion

        #region Connection Status

        private ConnectionStatus _connectionStatus;

        /// <summary>
        /// Connection status.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            protected set { UpdateConnectionStatusProperty(value); }
        }

        /// <summary>
        /// Updates the connection status.
        /// </summary>
        private void UpdateConnectionStatusProperty(ConnectionStatus value)
        {
            // Same rule as service status. Disconnected ignores Disconnecting and Connected
            // ignores Connecting, so a stale transitional report can't leave the sender looking
            // half-connected after the final state is known.
            switch (_connectionStatus)
            {
                case ConnectionStatus.Disconnected:
                    if (value == ConnectionStatus.Disconnecting)
                        return;
                    break;
                case ConnectionStatus.Connected:
                    if (value == ConnectionStatus.Connecting)
                        return;
                    break;
            }

            UpdateProperty(ref _connectionStatus, value, OnConnectionStatusChanged);
        }

        #endregion

        #region Login Status

        private LoginStatus _loginStatus;

        /// <summary>
        /// Login status.
        /// </summary>
        public LoginStatus LoginStatus
        {
            get { return _loginStatus; }
            protected set { UpdateLoginStatusProperty(value); }
        }

        /// <summary>
        /// Updates the login status.
        /// </summary>
        private void UpdateLoginStatusProperty(LoginStatus value)
        {
            // Same rule for login. LoggedOut ignores LoggingOut and LoggedIn ignores LoggingIn.
            switch (_loginStatus)
            {
                case LoginStatus.LoggedOut:
                    if (value == LoginStatus.LoggingOut)
                        return;
                    break;
                case LoginStatus.LoggedIn:
                    if (value == LoginStatus.LoggingIn)
                        return;
                    break;
            }

            UpdateProperty(ref _loginStatus, value, OnLoginStatusChanged);
        }

        #endregion

        #region Streaming Status

        private StreamingStatus _streamingStatus;

        /// <summary>
        /// Streaming status.
        /// </summary>
        public StreamingStatus StreamingStatus
        {
            get { return _streamingStatus; }
            protected set { UpdateStreamingStatusProperty(value); }
        }

        /// <summary>
        /// Updates the streaming status.
        /// </summary>
        private void UpdateStreamingStatusProperty(StreamingStatus value)
        {
            // Streaming has three settled states, and each one ignores only its own transitional
            // value: Stopped drops Stopping, Playing drops Starting, Paused drops Pausing. For
            // example, Paused followed by Starting is accepted, because Starting is not Paused's
            // transitional state.
            switch (_streamingStatus)
            {
                case StreamingStatus.Stopped:
                    if (value == StreamingStatus.Stopping)
                        return;
                    break;
                case StreamingStatus.Playing:
                    if (value == StreamingStatus.Starting)
                        return;
                    break;
                case StreamingStatus.Paused:
                    if (value == StreamingStatus.Pausing)
                        return;
                    break;
            }

            UpdateProperty(ref _streamingStatus, value, OnStreamingStatusChanged);
        }
        #endregion

        #region Helper Properties

        /// <summary>
        /// Is loaded.
        /// </summary>
        public bool IsLoaded { get { return ServiceStatus == ServiceStatus.Loaded; } }

        /// <summary>
        /// Is unloaded.
        /// </summary>
        public bool IsUnloaded { get { return ServiceStatus == ServiceStatus.Unloaded; } }

        /// <summary>
        /// Is connected.
        /// </summary>
        public bool IsConnected { get { return ConnectionStatus == ConnectionStatus.Connected; } }

        /// <summary>
        /// Is disconnected.
        /// </summary>
        public bool IsDisconnected { get { return ConnectionStatus == ConnectionStatus.Disconnected; } }

        /// <summary>
        /// Is logged in.
        /// </summary>
        public bool IsLoggedIn { get { return LoginStatus == LoginStatus.LoggedIn; } }

        /// <summary>
        /// Is logged out.
        /// </summary>
        public bool IsLoggedOut { get { return LoginStatus == LoginStatus.LoggedOut; } }

        /// <summary>
        /// Is playing.
        /// </summary>
        public bool IsPlaying { get { return StreamingStatus == StreamingStatus.Playing; } }

        /// <summary>
        /// Is paused.
        /// </summary>
        public bool IsPaused { get { return StreamingStatus == StreamingStatus.Paused; } }

        /// <summary>
        /// Is stopped.
        /// </summary>
        public bool IsStopped { get { return StreamingStatus == StreamingStatus.Stopped; } }
        #endregion
        #region ZalbeRa properties

        /// <summary>
        /// Starts as an empty array so Endpoints never yields null before the first discovery.
        /// </summary>
        private IEnumerable<IZalbeRaReceiverEndpoint> _endpoints = new IZalbeRaReceiverEndpoint[0];

        /// <summary>
        /// Discovered browsed endpoints.
        /// </summary>
        public IEnumerable<IZalbeRaReceiverEndpoint> Endpoints
        {
            // Returns a copy, so callers can't mutate the stored sequence and a deferred sequence
            // is not enumerated again on later reads.
            get { return _endpoints.ToArray(); }
        }

        private IZalbeRaReceiverEndpoint _endpoint;

        /// <summary>
        /// Associated endpoint.
        /// </summary>
        public IZalbeRaReceiverEndpoint Endpoint
        {
            get { return _endpoint; }
            // Endpoints are interfaces, so this uses UpdateReference instead of UpdateProperty.
            protected set { UpdateReference(ref _endpoint, value, RaiseEndpointChanged); }
        }

        private ScreenLayout _screenLayout;

        /// <summary>
        /// Screen layout.
        /// </summary>
        public ScreenLayout ScreenLayout
        {
            get { return _screenLayout; }
            protected set { UpdateProperty(ref _screenLayout, value, RaiseScreenLayoutChanged); }
        }

        /// <summary>
        /// Position is meaningful only for a known, non-fullscreen layout. Unknown and Fullscreen
        /// give false, and every other layout gives true.
        /// </summary>
        private static bool ScreenPositionSupport(ScreenLayout layout)
        {
            return (layout != ScreenLayout.Unknown && layout != ScreenLayout.Fullscreen);
        }

        private bool _isScreenPositionSupported;

        /// <summary>
        /// Indicates if screen position is supported.
        /// </summary>
        public bool IsScreenPositionSupported
        {
            // The value is derived from the current layout each time it is read.
            get { return ScreenPositionSupport(_screenLayout); }
            private set { UpdateProperty(ref _isScreenPositionSupported, value, RaiseIsScreenPositionSupportedChanged); }
        }

        private ScreenPosition _screenPosition;

        /// <summary>
        /// Screen position.
        /// </summary>
        public ScreenPosition ScreenPosition
        {
            get { return _screenPosition; }
            protected set { UpdateProperty(ref _screenPosition, value, RaiseScreenPositionChanged); }
        }

        /// <summary>
        /// Sets the screen position.
        /// </summary>
        public void SetScreenPosition(ScreenPosition value, TaskPropertyUpdated<IZalbeRaSender, ScreenPosition> onComplete, TaskErrored<IZalbeRaSender, ScreenPosition> onError)
        {
            // IsScreenPositionSupported is not checked here. The subclass decides what happens for
            // Fullscreen or Unknown layouts.
            UpdateProperty(this, value, () => ScreenPosition, UpdateScreenPosition, (old, @new) => ScreenPosition = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the screen position.
        /// </summary>
        protected abstract bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new);

        private ScreenPosition _occupiedScreenPosition;

        /// <summary>
        /// Occupied screen position.
        /// </summary>
        public ScreenPosition OccupiedScreenPosition
        {
            get { return _occupiedScreenPosition; }
            // Only subclasses set this. It has no SetX counterpart, unlike ScreenPosition.
            protected set { UpdateProperty(ref _occupiedScreenPosition, value, RaiseOccupiedScreenPositionChanged); }
        }

        private Latency _latency;

        /// <summary>
        /// Latency.
        /// </summary>
        public Latency Latency
        {
            get { return _latency; }
            protected set { UpdateProperty(ref _latency, value, RaiseLatencyChanged); }
        }

        /// <summary>
        /// Sets the latency.
        /// </summary>
        public void SetLatency(Latency value, TaskPropertyUpdated<IZalbeRaSender, Latency> onComplete, TaskErrored<IZalbeRaSender, Latency> onError)
        {
            UpdateProperty(this, value, () => Latency, UpdateLatency, (old, @new) => Latency = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the latency.
        /// </summary>
        protected abstract bool UpdateLatency(Latency old, Latency @new);

        /// <summary>
        /// Video codecs supported.
        /// </summary>
        public abstract IEnumerable<VideoCodec> VideoCodecsSupported { get; }

        private VideoCodec _videoCodec;

        /// <summary>
        /// Video codec.
        /// </summary>
        public VideoCodec VideoCodec
        {
            get { return _videoCodec; }
            protected set { UpdateProperty(ref _videoCodec, value, RaiseVideoCodecChanged); }
        }

        /// <summary>
        /// Sets the video codec.
        /// </summary>
        public void SetVideoCodec(VideoCodec value, TaskPropertyUpdated<IZalbeRaSender, VideoCodec> onComplete, TaskErrored<IZalbeRaSender, VideoCodec> onError)
        {
            UpdateProperty(this, value, () => VideoCodec, UpdateVideoCodec, (old, @new) => VideoCodec = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the codec.
        /// </summary>
        protected abstract bool UpdateVideoCodec(VideoCodec old, VideoCodec @new);

        private int _videoMaxFps;

        /// <summary>
        /// Video maximum fps.
        /// </summary>
        public int VideoMaxFps
        {
            get { return _videoMaxFps; }
            protected set { UpdateProperty(ref _videoMaxFps, value, RaiseVideoMaxFpsChanged); }
        }

        /// <summary>
        /// Sets the video max fps.
        /// </summary>
        public void SetVideoMaxFps(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            // No range check is done here; the value goes straight to UpdateVideoMaxFps.
            UpdateProperty(this, value, () => VideoMaxFps, UpdateVideoMaxFps, (old, @new) => VideoMaxFps = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the max fps.
        /// </summary>
        protected abstract bool UpdateVideoMaxFps(int old, int @new);

        private Size _videoMaxResolution;

        /// <summary>
        /// Video maximum resolution.
        /// </summary>
        public Size VideoMaxResolution
        {
            get { return _videoMaxResolution; }
            protected set { UpdateProperty(ref _videoMaxResolution, value, RaiseVideoMaxResolutionChanged); }
        }

        /// <summary>
        /// Sets the video max resolution.
        /// </summary>
        public void SetVideoMaxResolution(Size value, TaskPropertyUpdated<IZalbeRaSender, Size> onComplete, TaskErrored<IZalbeRaSender, Size> onError)
        {
            // Size is the WPF struct and is compared by value when deciding whether a change event
            // fires.
            UpdateProperty(this, value, () => VideoMaxResolution, UpdateVideoMaxResolution, (old, @new) => VideoMaxResolution = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the max resolution.
        /// </summary>
        protected abstract bool UpdateVideoMaxResolution(Size old, Size @new);

        private int _videoMaxBitrate;

        /// <summary>
        /// Video maximum bitrate.
        /// </summary>
        public int VideoMaxBitrate
        {
            get { return _videoMaxBitrate; }
            protected set { UpdateProperty(ref _videoMaxBitrate, value, RaiseVideoMaxBitrateChanged); }
        }

        /// <summary>
        /// Sets the video max bitrate.
        /// </summary>
        public void SetVideoMaxBitrate(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value, () => VideoMaxBitrate, UpdateVideoMaxBitrate, (old, @new) => VideoMaxBitrate = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the max bitrate.
        /// </summary>
        protected abstract bool UpdateVideoMaxBitrate(int old, int @new);

        private int _videoQuality;

        /// <summary>
        /// Video quality. (0-100)
        /// </summary>
        public int VideoQuality
        {
            get { return _videoQuality; }
            protected set { UpdateProperty(ref _videoQuality, value, RaiseVideoQualityChanged); }
        }

        /// <summary>
        /// Sets the video quality.
        /// </summary>
        public void SetVideoQuality(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value, () => VideoQuality, UpdateVideoQuality, (old, @new) => VideoQuality = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the quality.
        /// </summary>
        protected abstract bool UpdateVideoQuality(int old, int @new);

        private VideoSource _videoSource;

        /// <summary>
        /// Video source.
        /// </summary>
        public VideoSource VideoSource
        {
            get { return _videoSource; }
            protected set { UpdateProperty(ref _videoSource, value, RaiseVideoSourceChanged); }
        }

        /// <summary>
        /// Sets the video source.
        /// </summary>
        public void SetVideoSource(VideoSource value, TaskPropertyUpdated<IZalbeRaSender, VideoSource> onComplete, TaskErrored<IZalbeRaSender, VideoSource> onError)
        {
            UpdateProperty(this, value, () => VideoSource, UpdateVideoSource, (old, @new) => VideoSource = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the video source.
        /// </summary>
        protected abstract bool UpdateVideoSource(VideoSource old, VideoSource @new);

        private bool _isAudioMuted;

        /// <summary>
        /// Audio muted.
        /// </summary>
        public bool IsAudioMuted
        {
            get { return _isAudioMuted; }
            protected set { UpdateProperty(ref _isAudioMuted, value, RaiseIsAudioMutedChanged); }
        }

        /// <summary>
        /// Sets the audio muted.
        /// </summary>
        public void SetIsAudioMuted(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete, TaskErrored<IZalbeRaSender, bool> onError)
        {
            UpdateProperty(this, value, () => IsAudioMuted, UpdateIsAudioMuted, (old, @new) => IsAudioMuted = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the mute.
        /// </summary>
        protected abstract bool UpdateIsAudioMuted(bool old, bool @new);

        private bool _isAudioVolumeSupported;

        /// <summary>
        /// Indicates if audio volume is supported.
        /// </summary>
        public bool IsAudioVolumeSupported
        {
            get { return _isAudioVolumeSupported; }
            // Only subclasses set this value; callers just observe it.
            protected set { UpdateProperty(ref _isAudioVolumeSupported, value, RaiseIsAudioVolumeSupportedChanged); }
        }

        private bool _isRemoteAudioMuteSupported;

        /// <summary>
        /// Indicates if remote audio mute is supported.
        /// </summary>
        public bool IsRemoteAudioMuteSupported
        {
            get { return _isRemoteAudioMuteSupported; }
            protected set { UpdateProperty(ref _isRemoteAudioMuteSupported, value, RaiseIsRemoteAudioMuteSupportedChanged); }
        }

        private int _audioVolume;

        /// <summary>
        /// Audio volume.
        /// </summary>
        public int AudioVolume
        {
            get { return _audioVolume; }
            protected set { UpdateProperty(ref _audioVolume, value, RaiseAudioVolumeChanged); }
        }

        /// <summary>
        /// Sets the audio volume.
        /// </summary>
        public void SetAudioVolume(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            // Whether volume can be applied is reported by IsAudioVolumeSupported. This method
            // does not consult that flag.
            UpdateProperty(this, value, () => AudioVolume, UpdateAudioVolume, (old, @new) => AudioVolume = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the volume.
        /// </summary>
        protected abstract bool UpdateAudioVolume(int old, int @new);

        private bool _isRemoteViewSupported;

        /// <summary>
        /// Indicates if remote view is supported.
        /// </summary>
        public bool IsRemoteViewSupported
        {
            get { return _isRemoteViewSupported; }
            // Only subclasses set this value.
            protected set { UpdateProperty(ref _isRemoteViewSupported, value, RaiseIsRemoteViewSupportedChanged); }
        }

        private bool _isRemoteViewEnabled;

        /// <summary>
        /// Remote view.
        /// </summary>
        public bool IsRemoteViewEnabled
        {
            get { return _isRemoteViewEnabled; }
            protected set { UpdateProperty(ref _isRemoteViewEnabled, value, RaiseIsRemoteViewEnabledChanged); }
        }

        /// <summary>
        /// Sets the enable remote view.
        /// </summary>
        public void SetIsRemoteViewEnabled(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete, TaskErrored<IZalbeRaSender, bool> onError)
        {
            // IsRemoteViewSupported is not checked before the update is attempted.
            UpdateProperty(this, value, () => IsRemoteViewEnabled, UpdateIsRemoteViewEnabled, (old, @new) => IsRemoteViewEnabled = @new, onComplete, onError);
        }

        /// <summary>
        /// Updates the remote view.
        /// </summary>
        protected abstract bool UpdateIsRemoteViewEnabled(bool old, bool @new);

        private bool _isProjectionLocked;

        /// <summary>
        /// Indicates if projection is locked.
        /// </summary>
        public bool IsProjectionLocked
        {
            get { return _isProjectionLocked; }
            // Only subclasses set this value.
            protected set { UpdateProperty(ref _isProjectionLocked, value, RaiseIsProjectionLockedChanged); }
        }

        private bool _isAutoPresentDisabled;

        /// <summary>
        /// Indicates if auto-present is disabled.
        /// </summary>
        public bool IsAutoPresentDisabled
        {
            get { return _isAutoPresentDisabled; }
            // Only subclasses set this value.
            protected set { UpdateProperty(ref _isAutoPresentDisabled, value, RaiseIsAutoPresentDisabledChanged); }
        }

        private bool _isCanvasSupported;

        #endregion

        #region Auto Success Methods

        /// <summary>
        /// Called whenever connection status changes.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            // A lost connection also ends streaming and login. These setters run first, so their
            // own change events fire before ConnectionStatusChanged. Subscribers to the connection
            // event then see Stopped and LoggedOut already in place.
            if (@new == ConnectionStatus.Disconnected)
            {
                StreamingStatus = StreamingStatus.Stopped;
                LoginStatus = LoginStatus.LoggedOut;
            }

            // The generic change event is raised before the specific Connected or Disconnected
            // event. Transitional states raise only the generic one.
            RaiseConnectionStatusChanged(old, @new);

            switch (@new)
            {
                case ConnectionStatus.Disconnected:
                    RaiseDisconnected();
                    break;
                case ConnectionStatus.Connected:
                    RaiseConnected();
                    break;
            }
        }

        /// <summary>
        /// Called whenever login status changes.
        /// </summary>
        protected virtual void OnLoginStatusChanged(LoginStatus old, LoginStatus @new)
        {
            // Being logged in implies a connection. Setting it here raises ConnectionStatusChanged
            // and Connected ahead of LoginStatusChanged and LoggedIn. If the status is already
            // Connected, UpdateProperty is reached with an unchanged value.
            if (@new == LoginStatus.LoggedIn)
                ConnectionStatus = ConnectionStatus.Connected;

            // Order matches the connection handler: the generic event first, then LoggedIn or
            // LoggedOut for the settled states only.
            RaiseLoginStatusChanged(old, @new);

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

        /// <summary>
        /// Called whenever streaming status changes.
        /// </summary>
        protected virtual void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
            // Only the settled states Stopped, Playing and Paused raise a specific event.
            // Starting, Pausing and Stopping raise only StreamingStatusChanged.
            RaiseStreamingStatusChanged(old, @new);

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
        /// Called whenever service status changes.
        /// </summary>
        protected virtual void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            // Loading and Unloading raise only ServiceStatusChanged. Loaded and Unloaded also
            // raise their specific events after it.
            RaiseServiceStatusChanged(old, @new);

            switch (@new)
            {
                case ServiceStatus.Unloaded:
                    RaiseUnloaded();
                    break;
                case ServiceStatus.Loaded:
                    RaiseLoaded();
                    break;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the username changes.
        /// </summary>
        public event Action<IZalbeRaSender, string, string> UsernameChanged;

        /// <summary>
        /// Raised when the passcode changes.
        /// </summary>
        public event Action<IZalbeRaSender, string, string> PasscodeChanged;

        /// <summary>
        /// Raised when the service status changes.
        /// </summary>
        public event Action<IZalbeRaSender, ServiceStatus, ServiceStatus> ServiceStatusChanged;

        /// <summary>
        /// Raised when the connection status changes.
        /// </summary>
        public event Action<IZalbeRaSender, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;

        /// <summary>
        /// Raised when the login status changes.
        /// </summary>
        public event Action<IZalbeRaSender, LoginStatus, LoginStatus> LoginStatusChanged;

        /// <summary>
        /// Raised when the streaming status changes.
        /// </summary>
        public event Action<IZalbeRaSender, StreamingStatus, StreamingStatus> StreamingStatusChanged;

        /// <summary>
        /// Raised when sender is initialized.
        /// </summary>
        public event Action<IZalbeRaSender> Loaded;

        /// <summary>
        /// Raised when sender is closed.
        /// </summary>
        public event Action<IZalbeRaSender> Unloaded;

        /// <summary>
        /// Raised when sender is connected to an endpoint.
        /// </summary>
        public event Action<IZalbeRaSender> Connected;

        /// <summary>
        /// Raised when sender is disconnected from an endpoint.
        /// </summary>
        public event Action<IZalbeRaSender> Disconnected;

        /// <summary>
        /// Raised when sender is authenticated to an endpoint.
        /// </summary>
        public event Action<IZalbeRaSender> LoggedIn;

        /// <summary>
        /// Raised when sender is deauthenticated from an endpoint.
        /// </summary>
        public event Action<IZalbeRaSender> LoggedOut;

        /// <summary>
        /// Raised when the sender starts sharing media.
        /// </summary>
        public event Action<IZalbeRaSender> Playing;

        /// <summary>
        /// Raised when the sender pauses media sharing.
        /// </summary>
        public event Action<IZalbeRaSender> Paused;

        /// <summary>
        /// Raised when the sender stops media sharing.
        /// </summary>
        public event Action<IZalbeRaSender> Stopped;

        /// <summary>
        /// Raised when the screen layout changes.
        /// </summary>
        public event Action<IZalbeRaSender, ScreenLayout, ScreenLayout> ScreenLayoutChanged;

        /// <summary>
        /// Raised when the screen position support changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsScreenPositionSupportedChanged;

        /// <summary>
        /// Raised when the screen position changes.
        /// </summary>
        public event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> ScreenPositionChanged;

        /// <summary>
        /// Raised when the occupied screen position changes.
        /// </summary>
        public event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> OccupiedScreenPositionChanged;

        /// <summary>
        /// Raised when the endpoint changes.
        /// </summary>
        public event Action<IZalbeRaSender, IZalbeRaReceiverEndpoint, IZalbeRaReceiverEndpoint> EndpointChanged;

        /// <summary>
        /// Raised when the latency changes.
        /// </summary>
        public event Action<IZalbeRaSender, Latency, Latency> LatencyChanged;

        /// <summary>
        /// Raised when the video codec changes.
        /// </summary>
        public event Action<IZalbeRaSender, VideoCodec, VideoCodec> VideoCodecChanged;

        /// <summary>
        /// Raised when the MAX FPS changes.
        /// </summary>
        public event Action<IZalbeRaSender, int, int> VideoMaxFpsChanged;

        /// <summary>
        /// Raised when the max resolution changes.
        /// </summary>
        public event Action<IZalbeRaSender, Size, Size> VideoMaxResolutionChanged;

        /// <summary>
        /// Raised when the max biarate changes.
        /// </summary>
        public event Action<IZalbeRaSender, int, int> VideoMaxBitrateChanged;

        /// <summary>
        /// Raised when the video quality changes.
        /// </summary>
        public event Action<IZalbeRaSender, int, int> VideoQualityChanged;

        /// <summary>
        /// Raised when the video source changes.
        /// </summary>
        public event Action<IZalbeRaSender, VideoSource, VideoSource> VideoSourceChanged;

        /// <summary>
        /// Raised when the audio mute changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsAudioMutedChanged;

        /// <summary>
        /// Raised when the audio volume support flag changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsAudioVolumeSupportedChanged;

        /// <summary>
        /// Raised when the remote audio mute support flag changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsRemoteAudioMuteSupportedChanged;

        /// <summary>
        /// Raised when the audio volume changes.
        /// </summary>
        public event Action<IZalbeRaSender, int, int> AudioVolumeChanged;

        /// <summary>
        /// Raised when the remote view support changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsRemoteViewSupportedChanged;

        /// <summary>
        /// Raised when the remote view changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsRemoteViewEnabledChanged;

        /// <summary>
        /// Raised to report a response time measurement.
        /// </summary>
        public event Action<IZalbeRaSender, ulong, TimeSpan> ResponseTime;

        /// <summary>
        /// Raised when projection home is locked.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsProjectionLockedChanged;

        /// <summary>
        /// Raised when automatic projection is disabled.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsAutoPresentDisabledChanged;

        /// <summary>
        /// Raised when screen canvas support changes.
        /// </summary>
        public event Action<IZalbeRaSender, bool> IsCanvasSupportChanged;

        #endregion

        #region Raise Event Methods

        private void RaiseUsernameChanged(string old, string @new)
        {
            // RaiseEvent receives the delegate as it is at this moment, so handlers added later
            // are not included in this raise.
            RaiseEvent(UsernameChanged, this, old, @new);
        }
        private void RaisePasscodeChanged(string old, string @new)
        {
            RaiseEvent(PasscodeChanged, this, old, @new);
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

        private void RaiseScreenLayoutChanged(ScreenLayout old, ScreenLayout @new)
        {
            // Subscribers to the layout event get it before the support flag is recomputed.
            // Setting IsScreenPositionSupported afterwards raises IsScreenPositionSupportedChanged
            // second.
            RaiseEvent(ScreenLayoutChanged, this, old, @new);
            IsScreenPositionSupported = ScreenPositionSupport(@new);
        }

        private void RaiseIsScreenPositionSupportedChanged(bool @new)
        {
            RaiseEvent(IsScreenPositionSupportedChanged, this, @new);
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

        /// <summary>
        /// The change events for bool flags carry only the new value, unlike the other change
        /// events, which carry old and new.
        /// </summary>
        private void RaiseIsAudioMutedChanged(bool @new)
        {
            RaiseEvent(IsAudioMutedChanged, this, @new);
        }

        private void RaiseIsAudioVolumeSupportedChanged(bool @new)
        {
            RaiseEvent(IsAudioVolumeSupportedChanged, this, @new);
        }

        private void RaiseIsRemoteAudioMuteSupportedChanged(bool @new)
        {
            RaiseEvent(IsRemoteAudioMuteSupportedChanged, this, @new);
        }

        private void RaiseAudioVolumeChanged(int old, int @new)
        {
            RaiseEvent(AudioVolumeChanged, this, old, @new);
        }

        private void RaiseIsRemoteViewSupportedChanged(bool @new)
        {
            RaiseEvent(IsRemoteViewSupportedChanged, this, @new);
        }

        private void RaiseIsRemoteViewEnabledChanged(bool @new)
        {
            RaiseEvent(IsRemoteViewEnabledChanged, this, @new);
        }

        private void RaiseIsProjectionLockedChanged(bool @new)
        {
            RaiseEvent(IsProjectionLockedChanged, this, @new);
        }

        private void RaiseIsAutoPresentDisabledChanged(bool @new)
        {
            RaiseEvent(IsAutoPresentDisabledChanged, this, @new);
        }

        private void RaiseIsCanvasSupportedChanged(bool @new)
        {
            RaiseEvent(IsCanvasSupportChanged, this, @new);
        }

        protected void RaiseResponseTime(ulong count, TimeSpan time)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the queue call can't cause a null invocation.
            var evt = ResponseTime;

            // With no subscribers nothing is queued, so no work item is created.
            if (evt == null)
                return;

            // The handler runs later through EventQueue rather than inline. A subscriber therefore
            // can't block or throw into the code that measured the response time. The delegate,
            // count and time are captured at this call.
            EventQueue.Queue(new Action<Action<IZalbeRaSender, ulong, TimeSpan>, ulong, TimeSpan>((h, c, t) => h(this, c, t)), evt, count, time);
        }

        #endregion

        #region Task Execution Wrappers

        /// <summary>
        /// Initializes the sender.
        /// </summary>
        public void Initialize(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // Unlike the other operations, Initialize and Close pass false as the first argument
            // to Execute.
            Execute(false, onComplete, onError, this, (Action)InitializeTask);
        }

        /// <summary>
        /// Closes the sender.
        /// </summary>
        public void Close(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(false, onComplete, onError, this, (Action)CloseTask);
        }

        /// <summary>
        /// Queries an endpoint.
        /// </summary>
        public void Query(string address, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // Query, Discover and Login are given the address or endpoint as-is. Validation, if
            // any, is left to the subclass task.
            Execute(true, onComplete, onError, this, (Func<string, IZalbeRaReceiverEndpoint>)QueryTask, address);
        }

        /// <summary>
        /// Discover endpoints.
        /// </summary>
        public void Discover(TaskCompleted<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // The type arguments are spelled out so this call resolves to the Execute overload
            // with a result type, with the sequence as that result.
            Execute<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>>(true, onComplete, onError, this, (Func<IEnumerable<IZalbeRaReceiverEndpoint>>)DiscoverTask);
        }

        /// <summary>
        /// Logs into an endpoint.
        /// </summary>
        public void Login(string address, string username, string passcode, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // Both Login overloads pass the username and passcode unchanged to LoginTask. Username
            // and Passcode here are set only through their own setters.
            Execute(true, onComplete, onError, this, (Func<string, string, string, IZalbeRaReceiverEndpoint>)LoginTask, address, username, passcode);
        }

        /// <summary>
        /// Logs into an endpoint.
        /// </summary>
        public void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // The endpoint overload lets a caller log in to an endpoint already returned by Query
            // or Discover.
            Execute(true, onComplete, onError, this, (Func<IZalbeRaReceiverEndpoint, string, string, IZalbeRaReceiverEndpoint>)LoginTask, endpoint, username, passcode);
        }

        /// <summary>
        /// Disconnects from the endpoint.
        /// </summary>
        public void Disconnect(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action)DisconnectTask);
        }

        /// <summary>
        /// Plays.
        /// </summary>
        public void Play(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action)PlayTask);
        }

        /// <summary>
        /// Pauses.
        /// </summary>
        public void Pause(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action)PauseTask);
        }

        /// <summary>
        /// Stops.
        /// </summary>
        public void Stop(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action)StopTask);
        }

        /// <summary>
        /// Enables logging.
        /// </summary>
        public void EnableLogging(string path, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action<string>)EnableLoggingTask, path);
        }

        /// <summary>
        /// Disables logging.
        /// </summary>
        public void DisableLogging(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, (Action)DisableLoggingTask);
        }

        /// <summary>
        /// Sets the encrypt setting.
        /// </summary>
        public void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // The three flags are passed in order as probe encryption, message encryption and
            // certificate validation.
            Execute(true, onComplete, onError, this, (Action<bool, bool, bool>)SetEncryptSettingTask, encProbe, encMessage, validateCer);
        }

        #endregion

        #region Task Method Wrappers

        /// <summary>
        /// Initializes the sender.
        /// </summary>
        protected abstract void InitializeTask();

        /// <summary>
        /// Closes the sender.
        /// </summary>
        protected abstract void CloseTask();

        /// <summary>
        /// Queries the endpoint.
        /// </summary>
        protected abstract IZalbeRaReceiverEndpoint QueryTask(string address);

        /// <summary>
        /// Discovers the endpoints.
        /// </summary>
        protected abstract IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask();

        /// <summary>
        /// Logins the endpoint.
        /// </summary>
        protected abstract IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode);

        /// <summary>
        /// Logins the endpoint.
        /// </summary>
        protected abstract IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode);

        /// <summary>
        /// Disconnects.
        /// </summary>
        protected abstract void DisconnectTask();

        /// <summary>
        /// Plays.
        /// </summary>
        protected abstract void PlayTask();

        /// <summary>
        /// Pauses.
        /// </summary>
        protected abstract void PauseTask();

        /// <summary>
        /// Stops.
        /// </summary>
        protected abstract void StopTask();

        /// <summary>
        /// Enables logging.
        /// </summary>
        protected abstract void EnableLoggingTask(string path);

        /// <summary>
        /// Disables logging.
        /// </summary>
        protected abstract void DisableLoggingTask();

        /// <summary>
        /// Sets the encryption settings.
        /// </summary>
        protected abstract void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer);

        /// <summary>
        /// Safely disconnects (ignores any exception).
        /// </summary>
        protected void SafelyDisconnectTask()
        {
            // Any exception from DisconnectTask is discarded. This is for paths where a failure to
            // disconnect must not stop what follows.
            try
            {
                DisconnectTask(); 
            }
            catch { }
        }

        /// <summary>
        /// Safely stop (ignores any exception).
        /// </summary>
        protected void SafelyStopTask()
        {
            // Like SafelyDisconnectTask, every exception is discarded. Callers get no signal that
            // the stop failed.
            try 
            {
                StopTask();
            }
            catch { }
        }

        #endregion

        #region Context Validator Methods

        /// <summary>
        /// Ensures that the sender is loaded before executing a method.
        /// </summary>
        protected override void EnsureLoaded()
        {
            // Only Unloaded is rejected, so calls made while Loading or Unloading get through this
            // check.
            if (IsUnloaded) 
                throw new TaskException(ErrorCode.ServiceUnitialized, "Service is not initialized");
        }

        /// <summary>
        /// Ensures the logged in state before executing a method.
        /// </summary>
        protected void EnsureLoggedIn()
        {
            // Only LoggedOut is rejected. LoggingIn and LoggingOut both pass, so a task may run
            // while a login is still in progress.
            if (IsLoggedOut)
                throw new TaskException(ErrorCode.LoggedOut, "Service is not logged-in");
        }

        #endregion
    }
}
