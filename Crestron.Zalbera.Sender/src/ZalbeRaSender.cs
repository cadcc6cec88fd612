/*
 * An abstract base for a streaming sender that holds its status and settings, raises change
 * events, and routes public commands to abstract task methods that each technology implements.
 * Commands such as Login, Play or Discover wrap a protected abstract *Task method in a delegate
 * and pass it to the Execute helper, together with the caller's completion and error callbacks.
 * Public Set* methods hand the UpdateProperty helper a getter, an abstract Update* method that
 * returns bool, and a lambda that writes through the protected setter. That setter is the same
 * path derived classes use, so the change events are raised the same way either way. The service,
 * connection, login and streaming statuses ignore a move into a transitional state from the
 * matching settled state. Their On*Changed hooks keep connection, login and streaming consistent
 * with each other, then raise both an old/new event and a per-state event.
 */
namespace Crestron.Zalbera.Sender
{
    using Crestron.Zalbera.Presentation.Core.Utilities;
    using Crestron.Zalbera.Common;
    using Crestron.Zalbera.Common.Interfaces.Canvas;
    using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Crestron.Zalbera.Presentation.Core;
    using Crestron.Zalbera.Presentation.Core.Enums;
    using Crestron.Zalbera.Presentation.Core.Interfaces;

    /// <summary>
    /// Derived classes supply the technology-specific work through the abstract *Task and Update*
    /// members and report state through the protected setters. This base owns the events, the state
    /// guards and the wiring to the Execute and UpdateProperty helpers.
    /// </summary>
    public abstract class ZalbeRaSender : ComponentModel, IZalbeRaSender
    {
        private const string Tag = "zalbera.base.";

        /// <summary>
        /// Stores the library description that ToString reads. The name goes to the base component.
        /// </summary>
        protected ZalbeRaSender(string name, LibraryInformation info)
            : base(name)
        {
            Library = info;
        }

        /// <summary>
        /// Static, so a registration lands in the shared LibraryInformation collections for every
        /// sender, not just one instance. Each call adds one factory delegate and one folder, in
        /// that order.
        /// </summary>
        protected static void SetLibraryInfo(Func<string, LibraryInformation> libraryInformation, string folder)
        {
            LibraryInformation.LibraryInfos.Add(libraryInformation);
            LibraryInformation.LibraryFolders.Add(folder);
        }

        /// <summary>
        /// Shows the sender by the Technology of the library passed to the constructor, so two
        /// senders built on the same library print the same text.
        /// </summary>
        public override string ToString()
        {
            return Library.Technology;
        }

        /// <summary>
        /// Set once in the constructor. The private setter keeps it fixed for the object's lifetime
        /// from outside the class.
        /// </summary>
        public LibraryInformation Library { get; private set; }

        #region Events

        /*** Username ***/
        public event Action<IZalbeRaSender, string, string> UsernameChanged;

        /// <summary>
        /// Each private Raise* method below passes the event's current delegate, this sender, and
        /// the old and new values to the RaiseEvent helper. Property setters supply them as
        /// callbacks, so the events fire only through the setter path.
        /// </summary>
        private void RaiseUsernameChanged(string old, string @new)
        {
            RaiseEvent(UsernameChanged, this, old, @new);
        }

        /*** Passcode ***/
        public event Action<IZalbeRaSender, string, string> PasscodeChanged;

        private void RaisePasscodeChanged(string old, string @new)
        {
            RaiseEvent(PasscodeChanged, this, old, @new);
        }


        /*** Service status ***/
        public event Action<IZalbeRaSender, ServiceStatus, ServiceStatus> ServiceStatusChanged;

        private void RaiseServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            RaiseEvent(ServiceStatusChanged, this, old, @new);
        }

        /*** ConnectionStatus status ***/
        public event Action<IZalbeRaSender, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;

        private void RaiseConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            RaiseEvent(ConnectionStatusChanged, this, old, @new);
        }

        /*** LoginStatus status ***/
        public event Action<IZalbeRaSender, LoginStatus, LoginStatus> LoginStatusChanged;

        private void RaiseLoginStatusChanged(LoginStatus old, LoginStatus @new)
        {
            RaiseEvent(LoginStatusChanged, this, old, @new);
        }

        /*** StreamingStatus status ***/
        public event Action<IZalbeRaSender, StreamingStatus, StreamingStatus> StreamingStatusChanged;

        private void RaiseStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
            RaiseEvent(StreamingStatusChanged, this, old, @new);
        }

        /// <summary>
        /// These single-argument events mark arrival at a settled state. The On*Changed hooks raise
        /// them after the matching old/new status event, and only for the settled values handled in
        /// their switch statements.
        /// </summary>
        public event Action<IZalbeRaSender> Loaded;
        public event Action<IZalbeRaSender> Unloaded;
        public event Action<IZalbeRaSender> Connected;
        public event Action<IZalbeRaSender> Disconnected;
        public event Action<IZalbeRaSender> LoggedIn;
        public event Action<IZalbeRaSender> LoggedOut;
        public event Action<IZalbeRaSender> Playing;
        public event Action<IZalbeRaSender> Paused;
        public event Action<IZalbeRaSender> Stopped;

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

        /*** Screen Layout ***/
        public event Action<IZalbeRaSender, ScreenLayout, ScreenLayout> ScreenLayoutChanged;

        /// <summary>
        /// After the event is raised, the layout change also recomputes screen-position support
        /// from the new layout. Subscribers to IsScreenPositionSupportedChanged therefore hear
        /// about it after ScreenLayoutChanged.
        /// </summary>
        private void RaiseScreenLayoutChanged(ScreenLayout old, ScreenLayout @new)
        {
            RaiseEvent(ScreenLayoutChanged, this, old, @new);
            // Goes through the private setter, so a support change (for example FullScreen to a
            // layout that allows positioning, false to true) raises its own event.
            IsScreenPositionSupported = ScreenPositionSupport(@new);
        }

        /*** Screen Position Support ***/
        public event Action<IZalbeRaSender, bool> IsScreenPositionSupportedChanged;

        private void RaiseIsScreenPositionSupportedChanged(bool @new)
        {
            RaiseEvent(IsScreenPositionSupportedChanged, this, @new);
        }

        /*** Screen Position ***/
        public event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> ScreenPositionChanged;

        private void RaiseScreenPositionChanged(ScreenPosition old, ScreenPosition @new)
        {
            RaiseEvent(ScreenPositionChanged, this, old, @new);
        }

        /*** Occupied Screen Position ***/
        public event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> OccupiedScreenPositionChanged;

        private void RaiseOccupiedScreenPositionChanged(ScreenPosition old, ScreenPosition @new)
        {
            RaiseEvent(OccupiedScreenPositionChanged, this, old, @new);
        }

        /*** EndPoint ***/
        public event Action<IZalbeRaSender, IZalbeRaReceiverEndpoint, IZalbeRaReceiverEndpoint> EndpointChanged;

        private void RaiseEndpointChanged(IZalbeRaReceiverEndpoint old, IZalbeRaReceiverEndpoint @new)
        {
            RaiseEvent(EndpointChanged, this, old, @new);
        }

        /*** Latency ***/
        public event Action<IZalbeRaSender, Latency, Latency> LatencyChanged;

        private void RaiseLatencyChanged(Latency old, Latency @new)
        {
            RaiseEvent(LatencyChanged, this, old, @new);
        }

        /*** VideoQualityProperties.Codec ***/
        public event Action<IZalbeRaSender, VideoCodec, VideoCodec> VideoCodecChanged;

        private void RaiseVideoCodecChanged(VideoCodec old, VideoCodec @new)
        {
            RaiseEvent(VideoCodecChanged, this, old, @new);
        }

        /*** VideoQualityProperties.  MaxFPS ***/
        public event Action<IZalbeRaSender, int, int> VideoMaxFpsChanged;

        private void RaiseVideoMaxFpsChanged(int old, int @new)
        {
            RaiseEvent(VideoMaxFpsChanged, this, old, @new);
        }

        /*** VideoQualityProperties.MaxResolution ***/
        public event Action<IZalbeRaSender, Size, Size> VideoMaxResolutionChanged;

        private void RaiseVideoMaxResolutionChanged(Size old, Size @new)
        {
            RaiseEvent(VideoMaxResolutionChanged, this, old, @new);
        }

        /*** VideoQualityProperties.MaxBitrate ***/
        public event Action<IZalbeRaSender, int, int> VideoMaxBitrateChanged;

        private void RaiseVideoMaxBitrateChanged(int old, int @new)
        {
            RaiseEvent(VideoMaxBitrateChanged, this, old, @new);
        }

        /*** VideoQualityProperties.Quality ***/
        public event Action<IZalbeRaSender, int, int> VideoQualityChanged;

        private void RaiseVideoQualityChanged(int old, int @new)
        {
            RaiseEvent(VideoQualityChanged, this, old, @new);
        }

        /*** VideoQualityProperties.Source ***/
        public event Action<IZalbeRaSender, VideoSource, VideoSource> VideoSourceChanged;

        private void RaiseVideoSourceChanged(VideoSource old, VideoSource @new)
        {
            RaiseEvent(VideoSourceChanged, this, old, @new);
        }

        /*** Audio Muting ***/
        public event Action<IZalbeRaSender, bool> IsAudioMutedChanged;

        private void RaiseIsAudioMutedChanged(bool @new)
        {
            RaiseEvent(IsAudioMutedChanged, this, @new);
        }

        /*** Audio Volume Support ***/
        public event Action<IZalbeRaSender, bool> IsAudioVolumeSupportedChanged;

        private void RaiseIsAudioVolumeSupportedChanged(bool @new)
        {
            RaiseEvent(IsAudioVolumeSupportedChanged, this, @new);
        }

        /*** Audio Mute Remote Support ***/
        public event Action<IZalbeRaSender, bool> IsRemoteAudioMuteSupportedChanged;

        private void RaiseIsRemoteAudioMuteSupportedChanged(bool @new)
        {
            RaiseEvent(IsRemoteAudioMuteSupportedChanged, this, @new);
        }

        /*** Audio Volume ***/
        public event Action<IZalbeRaSender, int, int> AudioVolumeChanged;

        private void RaiseAudioVolumeChanged(int old, int @new)
        {
            RaiseEvent(AudioVolumeChanged, this, old, @new);
        }

        /*** Remote View Support ***/
        public event Action<IZalbeRaSender, bool> IsRemoteViewSupportedChanged;

        private void RaiseIsRemoteViewSupportedChanged(bool @new)
        {
            RaiseEvent(IsRemoteViewSupportedChanged, this, @new);
        }

        /*** Enable Remote View ***/
        public event Action<IZalbeRaSender, bool> IsRemoteViewEnabledChanged;

        private void RaiseIsRemoteViewEnabledChanged(bool @new)
        {
            RaiseEvent(IsRemoteViewEnabledChanged, this, @new);
        }

        /*** ResponseTime ***/
        public event Action<IZalbeRaSender, ulong, TimeSpan> ResponseTime;

        /// <summary>
        /// Protected, unlike the other raise methods, so derived classes can report a response
        /// count and duration.
        /// </summary>
        protected void RaiseResponseTime(ulong count, TimeSpan time)
        {
            // Copying the delegate to a local means the null check and the queued call use the
            // same subscriber list, even if a handler unsubscribes in between.
            var handler = ResponseTime;
            if (handler == null) return;
            // Queues the call on EventQueue instead of using RaiseEvent. The wrapper lambda binds
            // this sender as the first argument, and with no subscribers nothing is queued.
            EventQueue.Queue(new Action<Action<IZalbeRaSender, ulong, TimeSpan>, ulong, TimeSpan>(
                (h, c, t) => h(this, c, t)), handler, count, time);
        }

        /*** Protect Presentation Lock ***/
        public event Action<IZalbeRaSender, bool> IsProjectionLockedChanged;

        private void RaiseIsProjectionLockedChanged(bool @new)
        {
            RaiseEvent(IsProjectionLockedChanged, this, @new);
        }

        /*** Disable Youtube auto-present ***/
        public event Action<IZalbeRaSender, bool> IsAutoPresentDisabledChanged;

        private void RaiseIsAutoPresentDisabledChanged(bool @new)
        {
            RaiseEvent(IsAutoPresentDisabledChanged, this, @new);
        }

        /*** Canvas Support ***/
        public event Action<IZalbeRaSender, bool> IsCanvasSupportChanged;

        private void RaiseIsCanvasSupportedChanged(bool @new)
        {
            RaiseEvent(IsCanvasSupportChanged, this, @new);
        }

        #endregion

        #region Username

        private string _username;
        /// <summary>
        /// The protected setter is how derived classes report a username. SetUsername is the public
        /// path, which first asks UpdateUsername to apply the value.
        /// </summary>
        public string Username
        {
            get { return _username; }
            protected set { UpdateProperty(ref _username, value, RaiseUsernameChanged); }
        }

        /// <summary>
        /// Hands UpdateProperty the current-value getter, the technology-specific UpdateUsername,
        /// and a writer that assigns through the protected setter so UsernameChanged is raised
        /// through the normal path. The callbacks receive this sender and the value.
        /// </summary>
        public void SetUsername(string value, TaskPropertyUpdated<IZalbeRaSender, string> onComplete, TaskErrored<IZalbeRaSender, string> onError)
        {
            UpdateProperty(this, value,
                () => Username,
                UpdateUsername,
                (old, @new) => Username = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateUsername(string old, string @new);

        #endregion Username

        #region Passcode

        string _passcode;
        /// <summary>
        /// Only derived classes can set this. Unlike Username, this class has no public Set method
        /// or abstract Update method for it.
        /// </summary>
        public string Passcode
        {
            get { return _passcode; }
            protected set { UpdateProperty(ref _passcode, value, RaisePasscodeChanged); }
        }

        #endregion Passcode

        #region ServiceStatus

        ServiceStatus _serviceStatus;
        public ServiceStatus ServiceStatus
        {
            get { return _serviceStatus; }
            protected set { UpdateServiceStatusProperty(value); }
        }

        /// <summary>
        /// Guards transitions from the two settled states. Loaded to Loading and Unloaded to
        /// Unloading are ignored with no event. Every other value, including a repeat of the
        /// current one, goes to UpdateProperty with OnServiceStatusChanged as the callback.
        /// </summary>
        private void UpdateServiceStatusProperty(ServiceStatus value)
        {
            switch (_serviceStatus)
            {
                // Example: current Unloaded, value Unloading returns here and the status stays
                // Unloaded. Current Unloaded, value Loading falls through and is stored.
                case ServiceStatus.Unloaded:
                    if (value == ServiceStatus.Unloading)
                        return; // cannot do this
                    break;
                case ServiceStatus.Loaded:
                    if (value == ServiceStatus.Loading)
                        return; // cannot do this
                    break;
            }

            // Reached for all transitions not rejected above. Transitional current states such as
            // Loading or Unloading have no case, so they accept any value.
            UpdateProperty(ref _serviceStatus, value, OnServiceStatusChanged);
        }

        #endregion ServiceStatus

        #region ConnectionStatus

        ConnectionStatus _connectionStatus;
        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            protected set { UpdateConnectionStatusProperty(value); }
        }

        /// <summary>
        /// Same guard pattern as the service status. From Disconnected, a request to go to
        /// Disconnecting is dropped, and from Connected, a request to go to Connecting is dropped.
        /// Any other value reaches OnConnectionStatusChanged through UpdateProperty.
        /// </summary>
        private void UpdateConnectionStatusProperty(ConnectionStatus value)
        {
            switch (_connectionStatus)
            {
                case ConnectionStatus.Disconnected:
                    if (value == ConnectionStatus.Disconnecting)
                        return; // cannot do this
                    break;
                case ConnectionStatus.Connected:
                    if (value == ConnectionStatus.Connecting)
                        return; // cannot do this
                    break;
            }

            // OnConnectionStatusChanged may set the streaming and login statuses in turn, so one
            // connection change can cascade into several events.
            UpdateProperty(ref _connectionStatus, value, OnConnectionStatusChanged);
        }

        #endregion ConnectionStatus

        #region LoginStatus
        LoginStatus _loginStatus;
        public LoginStatus LoginStatus
        {
            get { return _loginStatus; }
            protected set { UpdateLoginStatusProperty(value); }
        }

        /// <summary>
        /// From LoggedOut, LoggingOut is ignored, and from LoggedIn, LoggingIn is ignored. Other
        /// values reach OnLoginStatusChanged. The fully qualified enum names select the enum type
        /// rather than this class's LoginStatus property.
        /// </summary>
        private void UpdateLoginStatusProperty(LoginStatus value)
        {
            switch (_loginStatus)
            {
                case Presentation.Core.Enums.LoginStatus.LoggedOut:
                    if (value == Presentation.Core.Enums.LoginStatus.LoggingOut)
                        return; // cannot do this
                    break;
                case Presentation.Core.Enums.LoginStatus.LoggedIn:
                    if (value == Presentation.Core.Enums.LoginStatus.LoggingIn)
                        return; // cannot do this
                    break;
            }

            // OnLoginStatusChanged can set ConnectionStatus, so logging in also drives the
            // connection guard and hooks.
            UpdateProperty(ref _loginStatus, value, OnLoginStatusChanged);
        }

        #endregion LoginStatus

        #region StreamingStatus
        StreamingStatus _streamingStatus;
        public StreamingStatus StreamingStatus
        {
            get { return _streamingStatus; }
            protected set { UpdateStreamingStatusProperty(value); }
        }

        /// <summary>
        /// Three settled states are guarded here: Stopped rejects Stopping, Playing rejects
        /// Starting, and Paused rejects Pausing. For example, current Paused with value Starting is
        /// not guarded and is passed on.
        /// </summary>
        private void UpdateStreamingStatusProperty(StreamingStatus value)
        {
            switch (_streamingStatus)
            {
                case StreamingStatus.Stopped:
                    if (value == Presentation.Core.Enums.StreamingStatus.Stopping)
                        return; // cannot do this
                    break;
                case StreamingStatus.Playing:
                    if (value == Presentation.Core.Enums.StreamingStatus.Starting)
                        return; // cannot do this
                    break;
                case StreamingStatus.Paused:
                    if (value == Presentation.Core.Enums.StreamingStatus.Pausing)
                        return; // cannot do this
                    break;
            }

            // Accepted values go to OnStreamingStatusChanged, which raises the Playing, Paused or
            // Stopped event for those values.
            UpdateProperty(ref _streamingStatus, value, OnStreamingStatusChanged);
        }
        #endregion StreamingStatus

        #region Helpers
        /// <summary>
        /// Each helper compares against one settled value only. During a transitional status such
        /// as Loading or Connecting, both flags of a pair are false.
        /// </summary>
        public bool IsLoaded { get { return ServiceStatus == ServiceStatus.Loaded; } }
        public bool IsUnloaded { get { return ServiceStatus == ServiceStatus.Unloaded; } }
        public bool IsConnected { get { return ConnectionStatus == ConnectionStatus.Connected; } }
        public bool IsDisconnected { get { return ConnectionStatus == ConnectionStatus.Disconnected; } }
        public bool IsLoggedIn { get { return LoginStatus == LoginStatus.LoggedIn; } }
        public bool IsLoggedOut { get { return LoginStatus == LoginStatus.LoggedOut; } }
        public bool IsPlaying { get { return StreamingStatus == StreamingStatus.Playing; } }
        public bool IsPaused { get { return StreamingStatus == StreamingStatus.Paused; } }
        public bool IsStopped { get { return StreamingStatus == StreamingStatus.Stopped; } }
        #endregion Helpers

        #region Endpoint

        /// <summary>
        /// Starts as an empty array, so Endpoints yields an empty sequence rather than null until
        /// the field holds something else.
        /// </summary>
        private IEnumerable<IZalbeRaReceiverEndpoint> _endpoints = new IZalbeRaReceiverEndpoint[0];
        /// <summary>
        /// ToArray gives each caller its own snapshot array, so changing the result cannot alter
        /// the sender's internal sequence.
        /// </summary>
        public IEnumerable<IZalbeRaReceiverEndpoint> Endpoints { get { return _endpoints.ToArray(); } }

        IZalbeRaReceiverEndpoint _endpoint;
        /// <summary>
        /// The setter goes through UpdateReference, not UpdateProperty, with RaiseEndpointChanged
        /// as the callback.
        /// </summary>
        public IZalbeRaReceiverEndpoint Endpoint
        {
            get { return _endpoint; }
            protected set { UpdateReference(ref _endpoint, value, RaiseEndpointChanged); }
        }

        #endregion Endpoint

        #region ScreenLayout

        /// <summary>
        /// Starts at FullScreen, so screen positioning reports as unsupported until the layout
        /// changes.
        /// </summary>
        ScreenLayout _screenLayout = ScreenLayout.FullScreen;
        public ScreenLayout ScreenLayout
        {
            get { return _screenLayout; }
            protected set { UpdateProperty(ref _screenLayout, value, RaiseScreenLayoutChanged); }
        }
        #endregion ScreenLayout

        #region ScreenPositionSupport

        bool _isScreenPositionSupported;
        public bool IsScreenPositionSupported
        {
            // Computed from the current layout on every read. The backing field is only written by
            // the private setter, which feeds the change event.
            get { return ScreenPositionSupport(_screenLayout); }
            private set { UpdateProperty(ref _isScreenPositionSupported, value, RaiseIsScreenPositionSupportedChanged); }
        }

        /// <summary>
        /// FullScreen and Collage are the only layouts that return false. Every other layout value
        /// allows a screen position.
        /// </summary>
        static bool ScreenPositionSupport(ScreenLayout layout)
        {
            if (layout == ScreenLayout.FullScreen || layout == ScreenLayout.Collage)
                return false;
            return true;
        }

        #endregion ScreenPositionSupport

        #region ScreenPosition
        ScreenPosition _screenPosition;
        public ScreenPosition ScreenPosition
        {
            get { return _screenPosition; }
            protected set { UpdateProperty(ref _screenPosition, value, RaiseScreenPositionChanged); }
        }

        /// <summary>
        /// Same pattern as SetUsername. UpdateScreenPosition does the technology work, and the
        /// writer lambda assigns through the protected setter so ScreenPositionChanged follows.
        /// </summary>
        public void SetScreenPosition(ScreenPosition value, TaskPropertyUpdated<IZalbeRaSender, ScreenPosition> onComplete, TaskErrored<IZalbeRaSender, ScreenPosition> onError)
        {
            UpdateProperty(this, value,
                () => ScreenPosition,
                UpdateScreenPosition,
                (old, @new) => ScreenPosition = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new);

        #endregion ScreenPosition

        #region OccupiedScreenPosition

        ScreenPosition _occupiedScreenPosition;
        public ScreenPosition OccupiedScreenPosition
        {
            get { return _occupiedScreenPosition; }
            protected set { UpdateProperty(ref _occupiedScreenPosition, value, RaiseOccupiedScreenPositionChanged); }
        }

        #endregion OccupiedScreenPosition

        #region Latency

        Latency _latency;
        public Latency Latency
        {
            get { return _latency; }
            protected set { UpdateProperty(ref _latency, value, RaiseLatencyChanged); }
        }

        /// <summary>
        /// The caller's callbacks receive this sender and the Latency value. UpdateLatency is the
        /// derived class's hook for applying it.
        /// </summary>
        public void SetLatency(Latency value, TaskPropertyUpdated<IZalbeRaSender, Latency> onComplete, TaskErrored<IZalbeRaSender, Latency> onError)
        {
            UpdateProperty(this, value,
                () => Latency,
                UpdateLatency,
                (old, @new) => Latency = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateLatency(Latency old, Latency @new);

        #endregion Latency

        #region VideoCodec

        VideoCodec _videoCodec;
        public VideoCodec VideoCodec
        {
            get { return _videoCodec; }
            protected set { UpdateProperty(ref _videoCodec, value, RaiseVideoCodecChanged); }
        }

        /// <summary>
        /// Nothing here checks the requested codec against VideoCodecsSupported. Any such check
        /// belongs to UpdateVideoCodec or the UpdateProperty helper.
        /// </summary>
        public void SetVideoCodec(VideoCodec value, TaskPropertyUpdated<IZalbeRaSender, VideoCodec> onComplete, TaskErrored<IZalbeRaSender, VideoCodec> onError)
        {
            UpdateProperty(this, value,
                () => VideoCodec,
                UpdateVideoCodec,
                (old, @new) => VideoCodec = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoCodec(VideoCodec old, VideoCodec @new);
        /// <summary>
        /// Each technology lists its own codecs, which callers can consult before calling
        /// SetVideoCodec.
        /// </summary>
        public abstract IEnumerable<VideoCodec> VideoCodecsSupported { get; }

        #endregion VideoCodec

        #region VideoMaxFps

        int _videoMaxFps;
        public int VideoMaxFps
        {
            get { return _videoMaxFps; }
            protected set { UpdateProperty(ref _videoMaxFps, value, RaiseVideoMaxFpsChanged); }
        }

        /// <summary>
        /// This method and the resolution, bitrate and quality setters below share the same shape.
        /// Each value is written through its protected setter so the matching Video*Changed event
        /// carries the old and new values.
        /// </summary>
        public void SetVideoMaxFps(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value,
                () => VideoMaxFps,
                UpdateVideoMaxFps,
                (old, @new) => VideoMaxFps = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoMaxFps(int old, int @new);

        #endregion VideoMaxFps

        #region VideoMaxResolution

        Size _videoMaxResolution;
        public Size VideoMaxResolution
        {
            get { return _videoMaxResolution; }
            protected set { UpdateProperty(ref _videoMaxResolution, value, RaiseVideoMaxResolutionChanged); }
        }

        /// <summary>
        /// Takes a WPF Size, so the old and new resolutions in the event are compared and reported
        /// as width/height pairs.
        /// </summary>
        public void SetVideoMaxResolution(Size value, TaskPropertyUpdated<IZalbeRaSender, Size> onComplete, TaskErrored<IZalbeRaSender, Size> onError)
        {
            UpdateProperty(this, value,
                () => VideoMaxResolution,
                UpdateVideoMaxResolution,
                (old, @new) => VideoMaxResolution = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoMaxResolution(Size old, Size @new);

        #endregion VideoMaxResolution

        #region VideoMaxBitrate

        int _videoMaxBitrate;
        public int VideoMaxBitrate
        {
            get { return _videoMaxBitrate; }
            protected set { UpdateProperty(ref _videoMaxBitrate, value, RaiseVideoMaxBitrateChanged); }
        }

        public void SetVideoMaxBitrate(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value,
                () => VideoMaxBitrate,
                UpdateVideoMaxBitrate,
                (old, @new) => VideoMaxBitrate = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoMaxBitrate(int old, int @new);

        #endregion VideoMaxBitrate

        #region VideoQuality

        int _videoQuality;
        public int VideoQuality
        {
            get { return _videoQuality; }
            protected set { UpdateProperty(ref _videoQuality, value, RaiseVideoQualityChanged); }
        }

        public void SetVideoQuality(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value,
                () => VideoQuality,
                UpdateVideoQuality,
                (old, @new) => VideoQuality = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoQuality(int old, int @new);

        #endregion VideoQuality

        #region VideoSource

        VideoSource _videoSource;
        public VideoSource VideoSource
        {
            get { return _videoSource; }
            protected set { UpdateProperty(ref _videoSource, value, RaiseVideoSourceChanged); }
        }

        public void SetVideoSource(VideoSource value, TaskPropertyUpdated<IZalbeRaSender, VideoSource> onComplete, TaskErrored<IZalbeRaSender, VideoSource> onError)
        {
            UpdateProperty(this, value,
                () => VideoSource,
                UpdateVideoSource,
                (old, @new) => VideoSource = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateVideoSource(VideoSource old, VideoSource @new);

        #endregion VideoSource

        #region IsAudioMuted

        bool _isAudioMuted;
        public bool IsAudioMuted
        {
            get { return _isAudioMuted; }
            protected set { UpdateProperty(ref _isAudioMuted, value, RaiseIsAudioMutedChanged); }
        }

        /// <summary>
        /// Mute changes raise IsAudioMutedChanged with only the new value, unlike the int and enum
        /// properties, whose events also carry the old value.
        /// </summary>
        public void SetIsAudioMuted(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete, TaskErrored<IZalbeRaSender, bool> onError)
        {
            UpdateProperty(this, value,
                () => IsAudioMuted,
                UpdateIsAudioMuted,
                (old, @new) => IsAudioMuted = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateIsAudioMuted(bool old, bool @new);

        #endregion IsAudioMuted

        #region IsAudioVolumeSupported

        /// <summary>
        /// Capability flags like this one start false and can only be set by derived classes. A
        /// technology must opt in by setting it.
        /// </summary>
        private bool _isAudioVolumeSupported = false;
        public bool IsAudioVolumeSupported
        {
            get { return _isAudioVolumeSupported; }
            protected set { UpdateProperty(ref _isAudioVolumeSupported, value, RaiseIsAudioVolumeSupportedChanged); }
        }

        #endregion IsAudioVolumeSupported

        #region IsRemoteAudioMuteSupported

        private bool _isRemoteAudioMuteSupported = false;
        public bool IsRemoteAudioMuteSupported
        {
            get { return _isRemoteAudioMuteSupported; }
            protected set { UpdateProperty(ref _isRemoteAudioMuteSupported, value, RaiseIsRemoteAudioMuteSupportedChanged); }
        }

        #endregion IsRemoteAudioMuteSupported

        #region AudioVolume

        int _audioVolume;
        public int AudioVolume
        {
            get { return _audioVolume; }
            protected set { UpdateProperty(ref _audioVolume, value, RaiseAudioVolumeChanged); }
        }

        /// <summary>
        /// No range is enforced on the volume here. Any limits come from UpdateAudioVolume or the
        /// UpdateProperty helper.
        /// </summary>
        public void SetAudioVolume(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, TaskErrored<IZalbeRaSender, int> onError)
        {
            UpdateProperty(this, value,
                () => AudioVolume,
                UpdateAudioVolume,
                (old, @new) => AudioVolume = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateAudioVolume(int old, int @new);

        #endregion AudioVolume

        #region IsRemoteViewSupported
        bool _isRemoteViewSupported = false;
        public bool IsRemoteViewSupported
        {
            get { return _isRemoteViewSupported; }
            protected set { UpdateProperty(ref _isRemoteViewSupported, value, RaiseIsRemoteViewSupportedChanged); }
        }
        #endregion IsRemoteViewSupported

        #region IsRemoteViewEnabled
        bool _isRemoteViewEnabled;
        public bool IsRemoteViewEnabled
        {
            get { return _isRemoteViewEnabled; }
            protected set { UpdateProperty(ref _isRemoteViewEnabled, value, RaiseIsRemoteViewEnabledChanged); }
        }

        /// <summary>
        /// Follows the same Set pattern, even when IsRemoteViewSupported is false. Nothing here
        /// consults the support flag before calling UpdateIsRemoteViewEnabled.
        /// </summary>
        public void SetIsRemoteViewEnabled(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete, TaskErrored<IZalbeRaSender, bool> onError)
        {
            UpdateProperty(this, value,
                () => IsRemoteViewEnabled,
                UpdateIsRemoteViewEnabled,
                (old, @new) => IsRemoteViewEnabled = @new,
                onComplete, onError);
        }

        protected abstract bool UpdateIsRemoteViewEnabled(bool old, bool @new);
        #endregion IsRemoteViewEnabled

        #region IsProjectionLocked

        bool _isProjectionLocked;
        public bool IsProjectionLocked
        {
            get { return _isProjectionLocked; }
            protected set { UpdateProperty(ref _isProjectionLocked, value, RaiseIsProjectionLockedChanged); }
        }

        #endregion IsProjectionLocked

        #region DisableYoutubeAutoPresent

        private bool _isAutoPresentDisabled;
        public bool IsAutoPresentDisabled
        {
            get { return _isAutoPresentDisabled; }
            protected set { UpdateProperty(ref _isAutoPresentDisabled, value, RaiseIsAutoPresentDisabledChanged); }
        }

        #endregion DisableYoutubeAutoPresent

        #region IsCanvasSupported

        private bool _isCanvasSupported;

        #endregion IsCanvasSupported

        #region Technology Specific

        /// <summary>
        /// The peripheral video and audio formats are plain auto-properties, so setting them raises
        /// no change event.
        /// </summary>
        public PeripheralVideoFormat PeripheralVideoFormat { get; protected set; }
        public PeripheralAudioFormat PeripheralAudioFormat { get; protected set; }

        /// <summary>
        /// Entering Disconnected first forces streaming to Stopped and login to LoggedOut, so those
        /// setters run before the connection events. This does not loop back, because
        /// OnLoginStatusChanged only touches the connection for LoggedIn.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
        {
            // Example: connected and playing, then the connection drops. The streaming status
            // becomes Stopped (its guard allows a move from Playing), the login status becomes
            // LoggedOut, and then ConnectionStatusChanged and Disconnected are raised.
            if (@new == ConnectionStatus.Disconnected)
            {
                StreamingStatus = StreamingStatus.Stopped;
                LoginStatus = LoginStatus.LoggedOut;
            }

            // The old/new event is raised for every accepted value. The single-argument event is
            // raised only for the two settled states.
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
        /// Reaching LoggedIn implies a connection, so the connection status is set to Connected
        /// first. The connection hook does nothing extra for Connected, so no cycle forms.
        /// </summary>
        protected virtual void OnLoginStatusChanged(LoginStatus old, LoginStatus @new)
        {
            // If the status is already Connected, its guard still lets the assignment through,
            // because only Connecting is rejected from Connected.
            if (@new == Presentation.Core.Enums.LoginStatus.LoggedIn)
                ConnectionStatus = ConnectionStatus.Connected;

            RaiseLoginStatusChanged(old, @new);
            switch (@new)
            {
                case Presentation.Core.Enums.LoginStatus.LoggedOut:
                    RaiseLoggedOut();
                    break;
                case Presentation.Core.Enums.LoginStatus.LoggedIn:
                    RaiseLoggedIn();
                    break;
            }
        }

        /// <summary>
        /// Raises StreamingStatusChanged for every accepted value, then Stopped, Playing or Paused
        /// for those three values. Transitional values get only the old/new event.
        /// </summary>
        protected virtual void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
        {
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
        /// Raises ServiceStatusChanged, then Unloaded or Loaded when those settled values are
        /// reached. Unlike the connection hook, it does not change any other status.
        /// </summary>
        protected virtual void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
        {
            RaiseServiceStatusChanged(old, @new);
            switch (@new)
            {
                case Presentation.Core.Enums.ServiceStatus.Unloaded:
                    RaiseUnloaded();
                    break;
                case Presentation.Core.Enums.ServiceStatus.Loaded:
                    RaiseLoaded();
                    break;
            }
        }

        #endregion Virtual

        #region Executed Asynchronously

        /// <summary>
        /// The explicit interface implementation exposes the base component's Name without adding a
        /// second public Name member.
        /// </summary>
        string IZalbeRaSender.Name { get { return Name; } }

        /// <summary>
        /// Initialize, ReInitialize and Close pass false as Execute's first argument. Every other
        /// command here passes true.
        /// </summary>
        public void Initialize(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            // The Action wraps the abstract InitializeTask, so the derived class's work runs
            // inside Execute. Completion or error is reported to the given callbacks.
            Execute(false, onComplete, onError, this, new Action(InitializeTask));
        }

        protected abstract void InitializeTask();

        public void ReInitialize(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(false, onComplete, onError, this, new Action(ReInitializeTask));
        }

        protected abstract void ReInitializeTask();

        /// <summary>
        /// Interface callers reach the protected virtual method through this explicit
        /// implementation, so the method stays off the class's public surface.
        /// </summary>
        void IZalbeRaSender.BitrateLevelChanged()
        {
            BitrateLevelChanged();
        }

        /// <summary>
        /// Empty by default, so a bitrate-level notification has no effect unless a derived class
        /// overrides it.
        /// </summary>
        protected virtual void BitrateLevelChanged()
        {

        }

        public void Close(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(false, onComplete, onError, this, new Action(CloseTask));
        }

        protected abstract void CloseTask();

        /// <summary>
        /// The address is forwarded as the Func argument. The endpoint that QueryTask returns goes
        /// to onComplete.
        /// </summary>
        public void Query(string address, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Func<string, IZalbeRaReceiverEndpoint>(QueryTask), address);
        }

        protected abstract IZalbeRaReceiverEndpoint QueryTask(string address);

        /// <summary>
        /// Both scan settings are forwarded unchanged to DiscoverTask. The resulting sequence is
        /// handed to onComplete.
        /// </summary>
        public void Discover(TimeSpan scanTime, int retries, TaskCompleted<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Func<TimeSpan, int, IEnumerable<IZalbeRaReceiverEndpoint>>(DiscoverTask), scanTime, retries);
        }

        protected abstract IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask(TimeSpan scanTime, int retries);

        /// <summary>
        /// The explicit Func type with a string first parameter picks the address overload of
        /// LoginTask.
        /// </summary>
        public void Login(string address, string username, string passcode, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Func<string, string, string, IZalbeRaReceiverEndpoint>(LoginTask), address, username, passcode);
        }

        protected abstract IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode);


        /// <summary>
        /// Same flow as the address overload. The Func type with an endpoint first parameter
        /// selects the endpoint overload of LoginTask.
        /// </summary>
        public void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Func<IZalbeRaReceiverEndpoint, string, string, IZalbeRaReceiverEndpoint>(LoginTask), endpoint, username, passcode);
        }

        protected abstract IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode);
        

        /// <summary>
        /// Any status changes that follow the disconnect come from DisconnectTask setting
        /// ConnectionStatus. Disconnected then cascades to Stopped and LoggedOut through
        /// OnConnectionStatusChanged.
        /// </summary>
        public void Disconnect(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(DisconnectTask));
        }

        protected abstract void DisconnectTask();

        public void Play(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(PlayTask));
        }

        protected abstract void PlayTask();

        public void Pause(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(PauseTask));
        }

        protected abstract void PauseTask();

        public void Stop(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(StopTask));
        }

        protected abstract void StopTask();

        public void StartAudio(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(StartAudioTask));
        }

        protected abstract void StartAudioTask();

        public void StopAudio(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(StopAudioTask));
        }

        protected abstract void StopAudioTask();

        /// <summary>
        /// The log path is passed through unchanged to EnableLoggingTask.
        /// </summary>
        public void EnableLogging(string path, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action<string>(EnableLoggingTask), path);
        }

        protected abstract void EnableLoggingTask(string path);

        public void DisableLogging(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action(DisableLoggingTask));
        }

        protected abstract void DisableLoggingTask();

        /// <summary>
        /// The three flags reach SetEncryptSettingTask in the same order they are received.
        /// </summary>
        public void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError)
        {
            Execute(true, onComplete, onError, this, new Action<bool, bool, bool>(SetEncryptSettingTask), encProbe, encMessage, validateCer);
        }

        protected abstract void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer);

        /// <summary>
        /// Runs DisconnectTask and discards any exception it throws, so derived code can disconnect
        /// during cleanup without the failure stopping the caller.
        /// </summary>
        protected void SafelyDisconnectTask()
        {
            // The empty catch takes every exception type, and the caller gets no sign that the
            // disconnect failed.
            try { DisconnectTask(); }
            catch { }
        }

        /// <summary>
        /// Same as SafelyDisconnectTask, but for StopTask: any exception from stopping is
        /// swallowed.
        /// </summary>
        protected void SafelyStopTask()
        {
            try { StopTask(); }
            catch { }
        }

        /// <summary>
        /// Throws a TaskException with NotInitialized only when the status is exactly Unloaded.
        /// Loading, Unloading and Loaded all pass.
        /// </summary>
        protected override void EnsureLoaded()
        {
            if (IsUnloaded)
                throw new TaskException(ErrorCode.NotInitialized, "Service is not initialized");
        }

        /// <summary>
        /// Throws NotLoggedIn only for exactly LoggedOut, so a sender in LoggingIn or LoggingOut
        /// passes this check.
        /// </summary>
        protected void EnsureLoggedIn()
        {
            if (IsLoggedOut)
                throw new TaskException(ErrorCode.NotLoggedIn, "Service is not logged-in");
        }

        #endregion Executed Asynchronously
    }
}
