/*
 * Provides one shared control point over one or more screen-sharing sender back ends. Initialize
 * builds a factory for each library the machine supports. InitializeTask or ReInitializeTask then
 * uses those factories to create and initialize the senders, and moves ServiceStatus from Loading
 * to Loaded. Login resolves an endpoint and makes the endpoint's sender Active. Registering that
 * sender pushes the stored settings to it and copies its event-driven values back into this
 * service. Public calls reach private task methods through the base Execute and UpdateProperty
 * helpers. Each task checks the status, calls the senders through transactions limited by Timeout,
 * and logs the result. The service, connection, login and streaming statuses cascade: unload
 * forces disconnect, and disconnect forces logout, stop and a property reset.
 */
namespace Crestron.Zalbera.Service
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows;
   using Common.Impl.Logger;
   using Common.Interfaces.Canvas;
   using Presentation.Core;
   using Presentation.Core.Enums;
   using Presentation.Core.Interfaces;
   using Presentation.Core.Utilities;
   using Selrono;
   using Quasavia;
   using WinApi = Presentation.Core.WinApi;

   /// <summary>
   /// Takes the UpdateProperty, UpdateReference, GetProperty, Execute and RaiseEvent helpers from
   /// its ComponentModel base, and passes the "manager" tag to the base constructor. The single
   /// Instance carries all state, so every caller shares one set of statuses, one Active sender and
   /// one sender list.
   /// </summary>
   public class ZalbeRaService : ComponentModel
   {
      /// <summary>
      /// Single shared instance, because the constructor is private.
      /// </summary>
      public static ZalbeRaService Instance { get; } = new ZalbeRaService();

      /// <summary>
      /// One delegate per supported library, each building a new sender for a library path. The
      /// field stays null until the three-argument Initialize runs, and InitializeSenders relies on
      /// that null to know it must build the default factories.
      /// </summary>
      private IEnumerable<Func<string, IZalbeRaSender>> _factories;
      /// <summary>
      /// Serves as the log category for every message here and as the name handed to the base
      /// constructor.
      /// </summary>
      private const string Tag = "manager";
      /// <summary>
      /// The sender of the current session, or null when there is none. LoginTask sets it,
      /// DisconnectTask clears it, and the Active setter moves event subscriptions from the old
      /// sender to the new one.
      /// </summary>
      private IZalbeRaSender _active;
      private string _username;
      /// <summary>
      /// Getters read this value only while Active is null. Within this class it is written only
      /// when InitializeDefaults resets it to null.
      /// </summary>
      private IZalbeRaReceiverEndpoint _endpoint;
      /// <summary>
      /// These fields keep the last value either reported by the active sender or set by
      /// InitializeDefaults or ResetProperties. They are the fallback the public getters return
      /// when no sender is active.
      /// </summary>
      private ScreenPosition _occupiedScreenPosition;
      private Latency _latency;
      private VideoSource _videoSource;
      private bool _isAudioMuted;
      private bool _isAudioVolumeSupported;
      private bool _isRemoteAudioMuteSupported;
      private bool _isRemoteViewSupported;
      private ServiceStatus _serviceStatus;
      private ConnectionStatus _connectionStatus;
      private LoginStatus _loginStatus;
      private StreamingStatus _streamingStatus;
      /// <summary>
      /// Has three states: null means logging was never toggled, and true or false is the last
      /// request made. EnableLoggingTask and DisableLoggingTask use it to skip repeats.
      /// </summary>
      private bool? _loggingEnabled;
      private bool _isProjectionLocked;
      private bool _isAutoPresentDisabled;

      /// <summary>
      /// Chooses the sender factories and loads the native libraries. Splashtop is checked before
      /// Blink, so when both flags are set the Splashtop sender comes first in the sender list.
      /// That order later decides which sender's answer QueryTask uses.
      /// </summary>
      public void Initialize(Log.MessageType messageType, bool isDebugMode, string libraryPath)
      {
         // The supported libraries come back as flags, and each HasFlag test below is independent.
         // One, both or neither factory may be added. With neither, InitializeSenders builds no
         // senders and then fails.
         LibraryInformation.TypeOfLibrary type = LibraryInformation.GetSupportedLibraries();
         var factories = new List<Func<string, IZalbeRaSender>>();

         // For this flag, the sender is built around an m360 facade held by a SelronoProvider. The
         // static library information is set up once per Initialize call.
         if (type.HasFlag(LibraryInformation.TypeOfLibrary.Splashtop))
         {
            // Each factory builds a new sender for a given library path. The Splashtop factory
            // wraps the m360 facade and passes on the log message type.
            factories.Add(path => new SelronoZalbeRaSender(path, new SelronoProvider() { Implementer = new m360.net.M360TxFacade() }, messageType));
            SelronoZalbeRaSender.SetLibraryInfo();
         }

         if (type.HasFlag(LibraryInformation.TypeOfLibrary.Blink))
         {
            // Unlike the Splashtop factory, this one receives only the path, so the log message
            // type is not passed to it.
            factories.Add(path => new QuasaviaZalbeRaSender(path));
            QuasaviaZalbeRaSender.SetLibraryInfo();
         }

         // LoadLibraries runs before the factories are stored, so the native libraries are in the
         // process before any sender is created.
         LoadLibraries(libraryPath);
         // Replaces any earlier factory list. Senders that already exist keep running; only the
         // next InitializeSenders builds from the new list.
         _factories = factories;
         IsDebugMode = isDebugMode;
      }

      /// <summary>
      /// When true, InitializeTask and ReInitializeTask include the library path in their STARTED
      /// log lines.
      /// </summary>
      public bool IsDebugMode { get; set; }

      /// <summary>
      /// Holds one sender per factory, in factory order. InitializeSenders fills it, and
      /// ReInitializeTask and CloseTask empty it. Query, discover, username, logging and encryption
      /// calls fan out to all of them, while session calls use only Active.
      /// </summary>
      private readonly IList<IZalbeRaSender> _senders = new List<IZalbeRaSender>();
      /// <summary>
      /// Timeout applied to every sender transaction this service starts.
      /// </summary>
      private TimeSpan _timeout = TimeSpan.FromSeconds(45);
      /// <summary>
      /// These starting values apply only until the first InitializeDefaults, which sets every one
      /// of them again.
      /// </summary>
      private ScreenPosition _screenPosition = ScreenPosition.Unknown;
      private VideoCodec _videoCodec = VideoCodec.Automatic;
      private int _videoMaxFps = 30;
      /// <summary>
      /// System.Windows.Size.Empty is the WPF value whose width and height are negative infinity,
      /// not a zero-by-zero size.
      /// </summary>
      private Size _videoMaxResolution = Size.Empty;
      private int _videoMaxBitrate = 1000000;
      private int _videoQuality = 100;
      private int _audioVolume = 100;
      private bool _isRemoteViewEnabled = true;
      private string _passcode = string.Empty;
      private ScreenLayout _screenLayout = ScreenLayout.Auto;

      /// <summary>
      /// These static delegates adapt each sender's Set method to the transaction helper's Property
      /// shape. SetProperty and Register can then push any setting through the same code. They
      /// capture no instance state, so one copy serves the single service.
      /// </summary>
      private static readonly PropertyTaskTransaction<IZalbeRaSender, ScreenPosition>.Property ScreenPositionSetter =
        (source, value, complete, error) => source.SetScreenPosition(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, Latency>.Property LatencySetter =
        (source, value, complete, error) => source.SetLatency(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, VideoCodec>.Property VideoCodecSetter =
        (source, value, complete, error) => source.SetVideoCodec(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoMaxFpsSetter =
        (source, value, complete, error) => source.SetVideoMaxFps(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, Size>.Property VideoMaxResolutionSetter =
        (source, value, complete, error) => source.SetVideoMaxResolution(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoMaxBitrateSetter =
        (source, value, complete, error) => source.SetVideoMaxBitrate(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property VideoQualitySetter =
        (source, value, complete, error) => source.SetVideoQuality(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, VideoSource>.Property VideoSourceSetter =
        (source, value, complete, error) => source.SetVideoSource(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, bool>.Property IsAudioMutedSetter =
         (source, value, complete, error) => source.SetIsAudioMuted(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, int>.Property AudioVolumeSetter =
        (source, value, complete, error) => source.SetAudioVolume(value, complete, error);

      private static readonly PropertyTaskTransaction<IZalbeRaSender, bool>.Property IsRemoteViewEnabledSetter =
        (source, value, complete, error) => source.SetIsRemoteViewEnabled(value, complete, error);

      /// <summary>
      /// The constructor is private, so Instance is the only object. Everything else runs on that
      /// object.
      /// </summary>
      private ZalbeRaService() : base(Tag)
      {
      }

      /// <summary>
      /// Each transaction reads this value when it starts. A change affects only calls made
      /// afterwards, and every sender call here is bounded by it, including every push inside
      /// Register.
      /// </summary>
      public TimeSpan Timeout
      {
         get
         {
            return _timeout;
         }

         set
         {
            _timeout = value;
         }
      }

      /// <summary>
      /// Assigning this runs OnActiveSenderChanged. The old sender is detached, and the new one
      /// receives every stored setting in its own transaction, each bounded by Timeout. Assigning
      /// Active can therefore take time before it returns.
      /// </summary>
      public IZalbeRaSender Active
      {
         get
         {
            return _active;
         }

         set
         {
            UpdateReference(ref _active, value, OnActiveSenderChanged);
         }
      }

      /// <summary>
      /// Set to the endpoint's Product only after a login succeeds. SafelyDisconnectTask clears it
      /// to an empty string. Before the first login it is null.
      /// </summary>
      public string LoggedInProductId { get; set; }

      /// <summary>
      /// Hands out the live list rather than a copy. A caller that enumerates it while ReInitialize
      /// or Close runs sees it being cleared.
      /// </summary>
      public IEnumerable<IZalbeRaSender> Senders
      {
         get
         {
            return _senders;
         }
      }

      /// <summary>
      /// Unlike most properties here, the getter reads only the stored field and never the active
      /// sender. SetUsernameTask is the only path that changes it from outside.
      /// </summary>
      public string Username
      {
         get
         {
            return _username;
         }

         private set
         {
            UpdateUsername(value);
         }
      }

      /// <summary>
      /// Runs SetUsernameTask through the base UpdateProperty helper, which reports the outcome
      /// through onComplete or onError.
      /// </summary>
      public void SetUsername(
        string value, TaskPropertyUpdated<ZalbeRaService, string> onComplete, TaskErrored<ZalbeRaService, string> onError)
      {
         UpdateProperty(onComplete, onError, this, SetUsernameTask, value);
      }

      public string Passcode
      {
         get
         {
            // Unlike the other getters, this one falls back to an empty string, not the stored
            // passcode field, when there is no active sender.
            return GetProperty(Active, sender => sender.Passcode, () => string.Empty);
         }

         // Only InitializeDefaults assigns this. It raises PasscodeChanged when the stored value
         // changes, even though the getter shows the active sender's passcode.
         private set
         {
            UpdateProperty(ref _passcode, value, RaisePasscodeChanged);
         }
      }

      /// <summary>
      /// The private setter routes every change through OnServiceStatusChanged, so assigning
      /// Unloaded here also forces the streaming, login and connection statuses down.
      /// </summary>
      public ServiceStatus ServiceStatus
      {
         get
         {
            return _serviceStatus;
         }

         private set
         {
            UpdateProperty(ref _serviceStatus, value, OnServiceStatusChanged);
         }
      }

      /// <summary>
      /// Assignments go through OnConnectionStatusChanged. Disconnected therefore also stops
      /// streaming, logs out and resets the sender-reported properties.
      /// </summary>
      public ConnectionStatus ConnectionStatus
      {
         get
         {
            return _connectionStatus;
         }

         private set
         {
            UpdateProperty(ref _connectionStatus, value, OnConnectionStatusChanged);
         }
      }

      /// <summary>
      /// Assignments go through OnLoginStatusChanged. LoggedIn therefore also forces
      /// ConnectionStatus to Connected.
      /// </summary>
      public LoginStatus LoginStatus
      {
         get
         {
            return _loginStatus;
         }

         private set
         {
            UpdateProperty(ref _loginStatus, value, OnLoginStatusChanged);
         }
      }

      /// <summary>
      /// Assignments go through OnStreamingStatusChanged, which raises the specific Playing, Paused
      /// or Stopped event after the generic one.
      /// </summary>
      public StreamingStatus StreamingStatus
      {
         get
         {
            return _streamingStatus;
         }

         private set
         {
            UpdateProperty(ref _streamingStatus, value, OnStreamingStatusChanged);
         }
      }

      /// <summary>
      /// These flags are computed from ServiceStatus and have no storage of their own. During
      /// Loading or Unloading, IsLoaded and IsUnloaded are both false.
      /// </summary>
      public bool IsLoaded
      {
         get
         {
            return ServiceStatus == ServiceStatus.Loaded;
         }
      }

      public bool IsUnloaded
      {
         get
         {
            return ServiceStatus == ServiceStatus.Unloaded;
         }
      }

      /// <summary>
      /// While the status is Connecting or Disconnecting, IsConnected and IsDisconnected are both
      /// false.
      /// </summary>
      public bool IsConnected
      {
         get
         {
            return ConnectionStatus == ConnectionStatus.Connected;
         }
      }

      public bool IsDisconnected
      {
         get
         {
            return ConnectionStatus == ConnectionStatus.Disconnected;
         }
      }

      /// <summary>
      /// During LoggingIn or LoggingOut, IsLoggedIn and IsLoggedOut both read false.
      /// </summary>
      public bool IsLoggedIn
      {
         get
         {
            return LoginStatus == LoginStatus.LoggedIn;
         }
      }

      public bool IsLoggedOut
      {
         get
         {
            return LoginStatus == LoginStatus.LoggedOut;
         }
      }

      /// <summary>
      /// In the Starting, Pausing or Stopping states, IsPlaying, IsPaused and IsStopped all return
      /// false.
      /// </summary>
      public bool IsPlaying
      {
         get
         {
            return StreamingStatus == StreamingStatus.Playing;
         }
      }

      public bool IsPaused
      {
         get
         {
            return StreamingStatus == StreamingStatus.Paused;
         }
      }

      public bool IsStopped
      {
         get
         {
            return StreamingStatus == StreamingStatus.Stopped;
         }
      }

      public IZalbeRaReceiverEndpoint Endpoint
      {
         get
         {
            // Each getter of this kind reads the active sender while one is set, and falls back to
            // the stored field otherwise. The stored fields mirror the sender's values through the
            // event handlers.
            return GetProperty(Active, sender => sender.Endpoint, () => _endpoint);
         }

         private set
         {
            UpdateReference(ref _endpoint, value, RaiseEndpointChanged);
         }
      }

      /// <summary>
      /// There is no public Set method for the layout. It changes only through InitializeDefaults,
      /// Register, or the active sender's ScreenLayoutChanged event.
      /// </summary>
      public ScreenLayout ScreenLayout
      {
         get
         {
            return GetProperty(Active, sender => sender.ScreenLayout, () => _screenLayout);
         }

         private set
         {
            UpdateProperty(ref _screenLayout, value, RaiseScreenLayoutChanged);
         }
      }

      /// <summary>
      /// The private setter and SetScreenPositionTask both go through UpdateScreenPosition, so
      /// sender events and caller requests update the same field and raise the same event.
      /// </summary>
      public ScreenPosition ScreenPosition
      {
         get
         {
            return GetProperty(Active, sender => sender.ScreenPosition, () => _screenPosition);
         }

         private set
         {
            UpdateScreenPosition(value);
         }
      }

      /// <summary>
      /// Every public Set method follows this shape. The value goes through the base UpdateProperty
      /// helper to a matching task method, which calls SetProperty with a log name, a getter, a
      /// sender setter and an updater.
      /// </summary>
      public void SetScreenPosition(
        ScreenPosition value, TaskPropertyUpdated<ZalbeRaService, ScreenPosition> onComplete, TaskErrored<ZalbeRaService, ScreenPosition> onError)
      {
         UpdateProperty(onComplete, onError, this, SetScreenPositionTask, value);
      }

      /// <summary>
      /// Cannot be set from outside. The value comes from the active sender, and ResetProperties
      /// and InitializeDefaults return it to None, not to Unknown.
      /// </summary>
      public ScreenPosition OccupiedScreenPosition
      {
         get
         {
            return GetProperty(Active, sender => sender.OccupiedScreenPosition, () => _occupiedScreenPosition);
         }

         private set
         {
            UpdateOccupiedScreenPosition(value);
         }
      }

      /// <summary>
      /// The fallback starts unset and becomes Low once InitializeDefaults runs.
      /// </summary>
      public Latency Latency
      {
         get
         {
            return GetProperty(Active, sender => sender.Latency, () => _latency);
         }

         private set
         {
            UpdateLatency(value);
         }
      }

      public void SetLatency(
        Latency value, TaskPropertyUpdated<ZalbeRaService, Latency> onComplete, TaskErrored<ZalbeRaService, Latency> onError)
      {
         UpdateProperty(onComplete, onError, this, SetLatencyTask, value);
      }

      public IEnumerable<VideoCodec> VideoCodecsSupported
      {
         get
         {
            // With no active sender, Automatic is the only codec offered.
            return GetProperty(Active, sender => sender.VideoCodecsSupported, () => new[] { VideoCodec.Automatic });
         }
      }

      public VideoCodec VideoCodec
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoCodec, () => _videoCodec);
         }

         private set
         {
            UpdateVideoCodec(value);
         }
      }

      public void SetVideoCodec(
        VideoCodec value, TaskPropertyUpdated<ZalbeRaService, VideoCodec> onComplete, TaskErrored<ZalbeRaService, VideoCodec> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoCodecTask, value);
      }

      /// <summary>
      /// Falls back to 30 frames per second, both from the field initializer and after
      /// InitializeDefaults.
      /// </summary>
      public int VideoMaxFps
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoMaxFps, () => _videoMaxFps);
         }

         private set
         {
            UpdateVideoMaxFps(value);
         }
      }

      public void SetVideoMaxFps(
        int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoMaxFpsTask, value);
      }

      /// <summary>
      /// The fallback stays Size.Empty in both the field initializer and InitializeDefaults.
      /// </summary>
      public Size VideoMaxResolution
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoMaxResolution, () => _videoMaxResolution);
         }

         private set
         {
            UpdateVideoMaxResolution(value);
         }
      }

      public void SetVideoMaxResolution(
        Size value, TaskPropertyUpdated<ZalbeRaService, Size> onComplete, TaskErrored<ZalbeRaService, Size> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoMaxResolutionTask, value);
      }

      /// <summary>
      /// The fallback is 1000000 before the first initialization and 5000000 after it.
      /// </summary>
      public int VideoMaxBitrate
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoMaxBitrate, () => _videoMaxBitrate);
         }

         private set
         {
            UpdateVideoMaxBitrate(value);
         }
      }

      public void SetVideoMaxBitrate(
        int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoMaxBitrateTask, value);
      }

      /// <summary>
      /// The fallback quality is 100 in both the field initializer and InitializeDefaults.
      /// </summary>
      public int VideoQuality
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoQuality, () => _videoQuality);
         }

         private set
         {
            UpdateVideoQuality(value);
         }
      }

      public void SetVideoQuality(
        int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoQualityTask, value);
      }

      /// <summary>
      /// The fallback source is the enum's default until InitializeDefaults sets it to None.
      /// </summary>
      public VideoSource VideoSource
      {
         get
         {
            return GetProperty(Active, sender => sender.VideoSource, () => _videoSource);
         }

         private set
         {
            UpdateVideoSource(value);
         }
      }

      public void SetVideoSource(
        VideoSource value, TaskPropertyUpdated<ZalbeRaService, VideoSource> onComplete, TaskErrored<ZalbeRaService, VideoSource> onError)
      {
         UpdateProperty(onComplete, onError, this, SetVideoSourceTask, value);
      }

      /// <summary>
      /// IsAudioMutedChanged passes only the new value to listeners. The old value is dropped in
      /// RaiseIsAudioMutedChanged.
      /// </summary>
      public bool IsAudioMuted
      {
         get
         {
            return GetProperty(Active, sender => sender.IsAudioMuted, () => _isAudioMuted);
         }

         private set
         {
            UpdateIsAudioMuted(value);
         }
      }

      public void SetIsAudioMuted(
        bool value, TaskPropertyUpdated<ZalbeRaService, bool> onComplete, TaskErrored<ZalbeRaService, bool> onError)
      {
         UpdateProperty(onComplete, onError, this, SetIsAudioMutedTask, value);
      }

      /// <summary>
      /// Only the active sender's event or the two reset methods change this. ResetProperties sets
      /// it to false after every disconnect.
      /// </summary>
      public bool IsAudioVolumeSupported
      {
         get
         {
            return GetProperty(Active, sender => sender.IsAudioVolumeSupported, () => _isAudioVolumeSupported);
         }

         private set
         {
            UpdateProperty(ref _isAudioVolumeSupported, value, RaiseIsAudioVolumeSupported);
         }
      }

      public bool IsRemoteAudioMuteSupported
      {
         get
         {
            return GetProperty(Active, sender => sender.IsRemoteAudioMuteSupported, () => _isRemoteAudioMuteSupported);
         }

         private set
         {
            UpdateProperty(ref _isRemoteAudioMuteSupported, value, RaiseIsRemoteAudioMuteSupported);
         }
      }

      /// <summary>
      /// The fallback volume is 100. The value persists across disconnects because ResetProperties
      /// does not touch it, so the next sender receives it in Register.
      /// </summary>
      public int AudioVolume
      {
         get
         {
            return GetProperty(Active, sender => sender.AudioVolume, () => _audioVolume);
         }

         private set
         {
            UpdateAudioVolume(value);
         }
      }

      public void SetAudioVolume(
        int value, TaskPropertyUpdated<ZalbeRaService, int> onComplete, TaskErrored<ZalbeRaService, int> onError)
      {
         UpdateProperty(onComplete, onError, this, SetAudioVolumeTask, value);
      }

      /// <summary>
      /// This flag decides in Register whether the sender's own remote-view setting is read back.
      /// It is set just before that check, so the check sees the new sender's answer.
      /// </summary>
      public bool IsRemoteViewSupported
      {
         get
         {
            return GetProperty(Active, sender => sender.IsRemoteViewSupported, () => _isRemoteViewSupported);
         }

         private set
         {
            UpdateProperty(ref _isRemoteViewSupported, value, RaiseIsRemoteViewSupported);
         }
      }

      public bool IsRemoteViewEnabled
      {
         get
         {
            return GetProperty(Active, sender => sender.IsRemoteViewEnabled, () => _isRemoteViewEnabled);
         }

         private set
         {
            UpdateIsRemoteViewEnabled(value);
         }
      }

      public void SetIsRemoteViewEnabled(
        bool value, TaskPropertyUpdated<ZalbeRaService, bool> onComplete, TaskErrored<ZalbeRaService, bool> onError)
      {
         UpdateProperty(onComplete, onError, this, SetIsRemoteViewEnabledTask, value);
      }

      /// <summary>
      /// ResetProperties and InitializeDefaults both clear this to false.
      /// </summary>
      public bool IsProjectionLocked
      {
         get
         {
            return GetProperty(Active, sender => sender.IsProjectionLocked, () => _isProjectionLocked);
         }

         private set
         {
            UpdateProperty(ref _isProjectionLocked, value, RaiseIsProjectLockedChanged);
         }
      }

      /// <summary>
      /// Neither ResetProperties nor InitializeDefaults assigns this, so the stored value outlasts
      /// disconnects and reinitialization.
      /// </summary>
      public bool IsAutoPresentDisabled
      {
         get
         {
            return GetProperty(Active, sender => sender.IsAutoPresentDisabled, () => _isAutoPresentDisabled);
         }

         private set
         {
            UpdateProperty(ref _isAutoPresentDisabled, value, RaiseIsAutoPresentDisabledChanged);
         }
      }

      /// <summary>
      /// These updaters return the bool from UpdateProperty, which is false when the stored value
      /// already matches. SetProperty uses that to detect a no-op, while the private setters ignore
      /// it.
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

      /// <summary>
      /// Reads the old value from the stored Username, not from a sender. With an empty sender list
      /// the loop does nothing and only the stored value and its event change.
      /// </summary>
      private PropertyUpdateResult<string> SetUsernameTask(string @new)
      {
         string old = Username;

         try
         {
            // Username values are hashed before logging, so the plain text never reaches the log.
            Log.Info(Tag, "task.username  STARTED  {0}  ==>  {1}",
              DataProtectionExtensions.Instance.Hash(old), DataProtectionExtensions.Instance.Hash(@new));

            // The username goes to every sender, not just Active, and individual failures are only
            // logged. The stored value still changes even if all senders fail.
            foreach (PropertyTaskTransaction<IZalbeRaSender, string> task in PropertyTaskTransaction<IZalbeRaSender, string>.Execute(_senders, @new, (source, value, complete, error) => source.SetUsername(value, complete, error), Timeout))
            {
               // A transaction that errored or timed out reports IsComplete as false. Such
               // failures are logged at error level and do not stop the remaining senders.
               if (!task.IsComplete)
               {
                  Log.Error(Tag, "task.username  {0}", task);
               }
               else
               {
                  Log.Info(Tag, "task.username  {0}", task);
               }
            }

            // The no-change check comes after the senders were already called. Setting the same
            // name twice still sends it to every sender, then throws PropertyNotChanged. The catch
            // below logs that as an EXCEPTION, unlike SetProperty.
            if (!UpdateUsername(@new))
            {
               throw new TaskException<string>(ErrorCode.PropertyNotChanged, "Property not changed", @new);
            }

            Log.Info(Tag, "task.username  COMPLETE  {0}  ==>  {1}",
              DataProtectionExtensions.Instance.Hash(old), DataProtectionExtensions.Instance.Hash(@new));

            return new PropertyUpdateResult<string>(old, @new);
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.username  {0}  ==>  {1}  EXCEPTION  {2}",
              DataProtectionExtensions.Instance.Hash(old), DataProtectionExtensions.Instance.Hash(@new), exception);

            throw;
         }
      }

      /// <summary>
      /// The name string is used only in log lines. Each task passes the public getter, so the
      /// logged old value is the active sender's value when one exists.
      /// </summary>
      private PropertyUpdateResult<ScreenPosition> SetScreenPositionTask(ScreenPosition @new)
      {
         return SetProperty("screen.position", @new, () => ScreenPosition, ScreenPositionSetter, UpdateScreenPosition);
      }

      private PropertyUpdateResult<Latency> SetLatencyTask(Latency @new)
      {
         return SetProperty("latency", @new, () => Latency, LatencySetter, UpdateLatency);
      }

      private PropertyUpdateResult<VideoCodec> SetVideoCodecTask(VideoCodec @new)
      {
         return SetProperty("video.codec", @new, () => VideoCodec, VideoCodecSetter, UpdateVideoCodec);
      }

      private PropertyUpdateResult<int> SetVideoMaxFpsTask(int @new)
      {
         return SetProperty("video.max-fps", @new, () => VideoMaxFps, VideoMaxFpsSetter, UpdateVideoMaxFps);
      }

      private PropertyUpdateResult<Size> SetVideoMaxResolutionTask(Size @new)
      {
         return SetProperty("video.max-resolution", @new, () => VideoMaxResolution, VideoMaxResolutionSetter, UpdateVideoMaxResolution);
      }

      private PropertyUpdateResult<int> SetVideoMaxBitrateTask(int @new)
      {
         return SetProperty("video.max-bitrate", @new, () => VideoMaxBitrate, VideoMaxBitrateSetter, UpdateVideoMaxBitrate);
      }

      private PropertyUpdateResult<int> SetVideoQualityTask(int @new)
      {
         return SetProperty("video.quality", @new, () => VideoQuality, VideoQualitySetter, UpdateVideoQuality);
      }

      private PropertyUpdateResult<VideoSource> SetVideoSourceTask(VideoSource @new)
      {
         return SetProperty("VideoSource", @new, () => VideoSource, VideoSourceSetter, UpdateVideoSource);
      }

      private PropertyUpdateResult<bool> SetIsAudioMutedTask(bool @new)
      {
         return SetProperty("audio.is-muted", @new, () => IsAudioMuted, IsAudioMutedSetter, UpdateIsAudioMuted);
      }

      private PropertyUpdateResult<int> SetAudioVolumeTask(int @new)
      {
         return SetProperty("audio.volume", @new, () => AudioVolume, AudioVolumeSetter, UpdateAudioVolume);
      }

      private PropertyUpdateResult<bool> SetIsRemoteViewEnabledTask(bool @new)
      {
         return SetProperty("remote.view.is-enabled", @new, () => IsRemoteViewEnabled, IsRemoteViewEnabledSetter, UpdateIsRemoteViewEnabled);
      }

      /// <summary>
      /// Runs on every ServiceStatus change with the old and new values.
      /// </summary>
      private void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
      {
         // On unload, the dependent statuses are forced down first, in the order streaming, login,
         // connection. Their events therefore reach listeners before ServiceStatusChanged and
         // Unloaded.
         if (@new == ServiceStatus.Unloaded)
         {
            StreamingStatus = StreamingStatus.Stopped;
            LoginStatus = LoginStatus.LoggedOut;
            ConnectionStatus = ConnectionStatus.Disconnected;
         }

         RaiseServiceStatusChanged(old, @new);

         // Loading and Unloading raise only ServiceStatusChanged. The specific Loaded or Unloaded
         // event follows the generic one only for the two end states.
         if (@new == ServiceStatus.Loaded)
         {
            RaiseLoaded();
         }
         else if (@new == ServiceStatus.Unloaded)
         {
            RaiseUnloaded();
         }
      }

      private void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
      {
         // Connection loss implies Stopped and LoggedOut. Those events fire before
         // ConnectionStatusChanged.
         if (@new == ConnectionStatus.Disconnected)
         {
            StreamingStatus = StreamingStatus.Stopped;
            LoginStatus = LoginStatus.LoggedOut;
         }

         RaiseConnectionStatusChanged(old, @new);

         // Connecting and Disconnecting match no case, so they raise only ConnectionStatusChanged.
         switch (@new)
         {
            case ConnectionStatus.Disconnected:
               RaiseDisconnected();
               // The properties are reset after Disconnected is raised, so Disconnected handlers
               // still read the last values the sender reported.
               ResetProperties();
               break;
            case ConnectionStatus.Connected:
               RaiseConnected();
               break;
         }
      }

      private void OnLoginStatusChanged(LoginStatus old, LoginStatus @new)
      {
         // A sender reporting LoggedIn implies Connected, so Connected is raised before
         // LoginStatusChanged.
         if (@new == LoginStatus.LoggedIn)
         {
            ConnectionStatus = ConnectionStatus.Connected;
         }

         RaiseLoginStatusChanged(old, @new);

         // LoggingIn and LoggingOut fall outside the switch and raise only the generic
         // LoginStatusChanged event.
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
      /// Streaming changes cascade nowhere else. The generic event comes first, then Playing,
      /// Paused or Stopped. The Starting, Pausing and Stopping states raise only the generic event.
      /// </summary>
      private void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
      {
         RaiseStreamingStatusChanged(old, @new);

         switch (@new)
         {
            case StreamingStatus.Playing:
               RaisePlaying();
               break;
            case StreamingStatus.Paused:
               RaisePaused();
               break;
            case StreamingStatus.Stopped:
               RaiseStopped();
               break;
         }
      }

      private void OnActiveSenderChanged(IZalbeRaSender old, IZalbeRaSender @new)
      {
         // The previous sender is always unregistered before the new one is registered, so events
         // from a replaced sender stop updating this service.
         Unregister(old);
         Register(@new);
      }

      /// <summary>
      /// Null is allowed, because the first activation has no old sender and deactivation has no
      /// new one. This list must match Register's subscriptions one for one; a handler missing here
      /// would let a replaced sender keep changing this service.
      /// </summary>
      private void Unregister(IZalbeRaSender sender)
      {
         if (sender == null)
         {
            return;
         }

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

      /// <summary>
      /// Also runs when Active is set to null, and then returns at once without touching any stored
      /// value.
      /// </summary>
      private void Register(IZalbeRaSender sender)
      {
         if (sender == null)
         {
            return;
         }

         // The new sender always gets Unknown for screen position, not the stored value. The
         // stored settings are pushed before the sender's own values are read back into the fields
         // below.
         PropertyTaskTransaction<IZalbeRaSender, ScreenPosition>.Execute(sender, ScreenPosition.Unknown, ScreenPositionSetter, Timeout);
         // The transactions' results are not inspected. A sender that rejects or times out on one
         // setting still becomes registered, and each push can take up to Timeout.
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
         // These reads go through the private setters, so listeners receive change events for
         // every value that differs from what this service held before.
         ScreenLayout = sender.ScreenLayout;
         ScreenPosition = sender.ScreenPosition;
         OccupiedScreenPosition = sender.OccupiedScreenPosition;
         IsAudioVolumeSupported = sender.IsAudioVolumeSupported;
         IsRemoteAudioMuteSupported = sender.IsRemoteAudioMuteSupported;
         IsRemoteViewSupported = sender.IsRemoteViewSupported;

         // Reads the sender's remote-view setting back only when the sender does not support
         // remote view. Otherwise the value already pushed to it is kept.
         if (!IsRemoteViewSupported)
         {
            IsRemoteViewEnabled = sender.IsRemoteViewEnabled;
         }

         IsProjectionLocked = sender.IsProjectionLocked;
         IsAutoPresentDisabled = sender.IsAutoPresentDisabled;
         // Handlers are attached only after the initial sync, so the assignments above do not echo
         // back through these events.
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
      /// Logs only. The sender's service status does not change this service's own ServiceStatus.
      /// </summary>
      private void OnActiveSenderServiceStatusChanged(IZalbeRaSender sender, ServiceStatus old, ServiceStatus @new)
      {
         Log.Info(Tag, "{0}  event.service  {1}  ==>  {2}", sender, old, @new);
      }

      private void OnActiveSenderConnectionStatusChanged(IZalbeRaSender sender, ConnectionStatus old, ConnectionStatus @new)
      {
         Log.Info(Tag, "{0}  event.connection  {1}  ==>  {2}", sender, old, @new);
         // Copying the sender's status into the private setter triggers the same cascades as a
         // local change. A sender reporting Disconnected stops streaming, logs out and resets
         // properties here.
         ConnectionStatus = @new;
      }

      private void OnActiveSenderLoginStatusChanged(IZalbeRaSender sender, LoginStatus old, LoginStatus @new)
      {
         Log.Info(Tag, "{0}  event.authorization  {1}  ==>  {2}", sender, old, @new);
         // A sender reporting LoggedIn also makes this service Connected, through
         // OnLoginStatusChanged.
         LoginStatus = @new;
      }

      private void OnActiveSenderStreamingStatusChanged(IZalbeRaSender sender, StreamingStatus old, StreamingStatus @new)
      {
         Log.Info(Tag, "{0}  event.streaming  {1}  ==>  {2}", sender, old, @new);
         StreamingStatus = @new;
      }

      private void OnActiveSenderScreenLayoutChanged(IZalbeRaSender sender, ScreenLayout old, ScreenLayout @new)
      {
         Log.Info(Tag, "{0}  event.screen.layout  {1}  ==>  {2}", sender, old, @new);
         ScreenLayout = @new;
      }

      private void OnActiveSenderIsScreenPositionSupportedChanged(IZalbeRaSender sender, bool @new)
      {
         // The old value is not carried by the event, so it is logged as the negation of the new
         // one.
         Log.Info(Tag, "{0}  event.screen.position.supported  {1}  ==>  {2}", sender, !@new, @new);
      }

      private void OnActiveSenderScreenPositionChanged(IZalbeRaSender sender, ScreenPosition old, ScreenPosition @new)
      {
         Log.Info(Tag, "{0}  event.screen.position  {1}  ==>  {2}", sender, old, @new);
         ScreenPosition = @new;
      }

      private void OnActiveSenderOccupiedScreenPositionChanged(IZalbeRaSender sender, ScreenPosition old, ScreenPosition @new)
      {
         Log.Info(Tag, "{0}  event.screen.position.occupied  {1}  ==>  {2}", sender, old, @new);
         OccupiedScreenPosition = @new;
      }

      /// <summary>
      /// For this and the other bool-only events, the logged old value is inferred as the negation
      /// of the new one, because the event carries only the new value.
      /// </summary>
      private void OnActiveSenderIsAudioMutedChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.audio.is-muted  {1}  ==>  {2}", sender, !@new, @new);
         IsAudioMuted = @new;
      }

      private void OnActiveSenderIsAudioVolumeSupportedChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.audio.volume.is-supported  {1}  ==>  {2}", sender, !@new, @new);
         IsAudioVolumeSupported = @new;
      }

      private void OnActiveSenderIsRemoteAudioMuteSupportedChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.audio.mute.remote.is-supported  {1}  ==>  {2}", sender, !@new, @new);
         IsRemoteAudioMuteSupported = @new;
      }

      private void OnActiveSenderAudioVolumeChanged(IZalbeRaSender sender, int old, int @new)
      {
         Log.Info(Tag, "{0}  event.audio.volume  {1}  ==>  {2}", sender, old, @new);
         AudioVolume = @new;
      }

      private void OnActiveSenderIsRemoteViewSupportedChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.remote.view.is-supported  {1}  ==>  {2}", sender, !@new, @new);
         IsRemoteViewSupported = @new;
      }

      private void OnActiveSenderIsRemoteViewEnabledChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.remote.view.is-enabled  {1}  ==>  {2}", sender, !@new, @new);
         IsRemoteViewEnabled = @new;
      }

      private void OnActiveSenderIsProjectionLockedChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.projection.locked  {1}  ==>  {2}", sender, !@new, @new);
         IsProjectionLocked = @new;
      }

      private void OnActiveSenderIsAutoPresentDisabledChanged(IZalbeRaSender sender, bool @new)
      {
         Log.Info(Tag, "{0}  event.auto.present.disabled  {1}  ==>  {2}", sender, !@new, @new);
         IsAutoPresentDisabled = @new;
      }

      /// <summary>
      /// The sender's sequence number and time are passed through to listeners unchanged.
      /// </summary>
      private void OnActiveSenderResponseTime(IZalbeRaSender sender, ulong sequence, TimeSpan time)
      {
         RaiseResponseTime(sequence, time);
      }

      /// <summary>
      /// Runs only from OnConnectionStatusChanged, after Disconnected is raised. Settings the
      /// caller chose, such as codec, frame rate, bitrate, quality, volume and mute, are left alone
      /// and are pushed to the next sender in Register.
      /// </summary>
      private void ResetProperties()
      {
         Log.Highlight(Tag, "properties.reset");
         // Occupied position goes back to None here, while InitializeDefaults puts the requested
         // ScreenPosition at Unknown.
         OccupiedScreenPosition = ScreenPosition.None;
         IsAudioVolumeSupported = false;
         IsRemoteAudioMuteSupported = false;
         // After a disconnect, remote view goes back to supported and enabled, the same values
         // InitializeDefaults uses.
         IsRemoteViewSupported = true;
         IsRemoteViewEnabled = true;
         IsProjectionLocked = false;
      }

      /// <summary>
      /// Status and value events pass the service, then the old value, then the new value. The bool
      /// Changed events further down pass only the service and the new value.
      /// </summary>
      public event Action<ZalbeRaService, string, string> UsernameChanged;
      public event Action<ZalbeRaService, string, string> PasscodeChanged;
      public event Action<ZalbeRaService, ServiceStatus, ServiceStatus> ServiceStatusChanged;
      public event Action<ZalbeRaService, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;
      public event Action<ZalbeRaService, LoginStatus, LoginStatus> LoginStatusChanged;
      public event Action<ZalbeRaService, StreamingStatus, StreamingStatus> StreamingStatusChanged;

      /// <summary>
      /// These events carry only the service. Each fires right after the generic status event when
      /// its state is reached.
      /// </summary>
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

      /// <summary>
      /// Each Raise method passes this instance as the first argument, so listeners can tell which
      /// service raised the event without closing over Instance.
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

      /// <summary>
      /// The old value is accepted only to match the UpdateProperty callback shape. It is not
      /// forwarded.
      /// </summary>
      private void RaiseIsAudioMutedChanged(bool old, bool @new)
      {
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

      /// <summary>
      /// The base hook is overridden with no action.
      /// </summary>
      protected override void EnsureLoaded()
      {
      }

      /// <summary>
      /// Not the same as the three-argument Initialize. This one runs InitializeTask. If no
      /// factories exist yet, InitializeSenders calls the other overload with Log.MessageType.None
      /// and this path.
      /// </summary>
      public void Initialize(string path, TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         // Initialize, ReInitialize and Close pass false as the first argument of Execute, unlike
         // the session and streaming calls.
         Execute(false, onComplete, onError, this, new Action<string>(InitializeTask), path);
      }

      public void ReInitialize(string path, TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(false, onComplete, onError, this, new Action<string>(ReInitializeTask), path);
      }

      public void Close(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(false, onComplete, onError, this, new Action(CloseTask));
      }

      /// <summary>
      /// Looks up one address on all senders. QueryTask returns the first non-null endpoint any
      /// sender gives.
      /// </summary>
      public void Query(string address, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Func<string, IZalbeRaReceiverEndpoint>(QueryTask), address);
      }

      /// <summary>
      /// The scan time and retry count reach every sender unchanged, and each sender's discovery
      /// runs under the shared Timeout.
      /// </summary>
      public void Discover(TimeSpan scanTime, int retries, TaskCompleted<ZalbeRaService, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Func<TimeSpan, int, IEnumerable<IZalbeRaReceiverEndpoint>>(DiscoverTask), scanTime, retries);
      }

      /// <summary>
      /// The address overload runs a query first. The endpoint overload goes straight to the login
      /// state checks.
      /// </summary>
      public void Login(string address, string username, string passcode, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Func<string, string, string, IZalbeRaReceiverEndpoint>(LoginTask), address, username, passcode);
      }

      public void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode, TaskCompleted<ZalbeRaService, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Func<IZalbeRaReceiverEndpoint, string, string, IZalbeRaReceiverEndpoint>(LoginTask), endpoint, username, passcode);
      }

      /// <summary>
      /// DisconnectTask catches its own exceptions, so a failed disconnect is logged and normally
      /// not passed to onError.
      /// </summary>
      public void Disconnect(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(DisconnectTask));
      }

      /// <summary>
      /// Goes to PlayTask, which waits 150 ms before checking that the service is connected.
      /// </summary>
      public void Play(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(PlayTask));
      }

      public void Pause(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(PauseTask));
      }

      /// <summary>
      /// StopTask logs its failures instead of rethrowing them, so onError is normally not called
      /// from here.
      /// </summary>
      public void Stop(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(StopTask));
      }
      /// <summary>
      /// Requires Connected and sends StartAudio only to Active. StreamingStatus is neither checked
      /// nor changed, and failures are rethrown to onError.
      /// </summary>
      public void StartAudio(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(StartAudioTask));
      }

      public void StopAudio(TaskCompleted<ZalbeRaService> onComplete, TaskErrored<ZalbeRaService> onError)
      {
         Execute(onComplete, onError, this, new Action(StopAudioTask));
      }

      public void EnableLogging(string path)
      {
         // Fire-and-forget: the completion and error callbacks are empty, and failures appear only
         // in the log.
         Execute(s => { }, (s, c, m) => { }, this, new Action<string>(EnableLoggingTask), path);
      }

      public void DisableLogging()
      {
         Execute(s => { }, (s, c, m) => { }, this, new Action(DisableLoggingTask));
      }

      /// <summary>
      /// Goes to every sender only while the service is Loaded. The three flags are not stored, so
      /// senders created by a later initialization do not receive them.
      /// </summary>
      public void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer)
      {
         Execute(s => { }, (s, c, m) => { }, this, new Action<bool, bool, bool>(SetEncryptSettingTask), encProbe, encMessage, validateCer);
      }

      public void BitrateLevelChanged()
      {
         // Forwarded to every sender, not only the active one, and runs synchronously on the
         // caller's thread.
         foreach (var sender in _senders)
         {
            sender.BitrateLevelChanged();
         }
      }

      private void InitializeTask(string path)
      {
         try
         {
            // The path appears in the log only in debug mode. Otherwise the STARTED line carries
            // no suffix.
            Log.Info(Tag, "task.initialize  STARTED{0}", IsDebugMode ? $"  path= " + path  : string.Empty);

            // Only Unloaded leads to initialization. Loaded is an idempotent no-op, and the case
            // order inside the switch has no effect on which branch is taken.
            switch (ServiceStatus)
            {
               case ServiceStatus.Loaded:
                  return;
               // The transitional states throw here, and the catch then sets Unloaded. Calling
               // Initialize while another load is in progress therefore ends that load in the
               // Unloaded state.
               case ServiceStatus.Loading:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is stuck in the loading state");
               case ServiceStatus.Unloading:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is stuck in the unloading state");
               default:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, $"Unknown service state ({ServiceStatus})");
               case ServiceStatus.Unloaded:
                  PerformInitialization(path);
                  Log.Info(Tag, "task.initialize  COMPLETE");
                  break;
            }
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.initialize  EXCEPTION  {0}", exception);
            // Any failure, including the invalid-state cases, leaves the service Unloaded. That
            // clears streaming, login and connection through OnServiceStatusChanged.
            ServiceStatus = ServiceStatus.Unloaded;
            throw;
         }
      }

      private void ReInitializeTask(string path)
      {
         try
         {
            Log.Info(Tag, "task.reinitialize  STARTED{0}", IsDebugMode ? $"  path= " + path : string.Empty);

            // Unlike InitializeTask, this runs regardless of the current ServiceStatus. It goes
            // through Loading to Loaded even when the service is already loaded.
            SafelyDisconnectTask();
            // Close results are not checked, so a sender that fails to close is still dropped on
            // the next line.
            MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.Close(complete, error), Timeout);
            _senders.Clear();
            PerformInitialization(path);

            Log.Info(Tag, "task.reinitialize  COMPLETE");
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.reinitialize  EXCEPTION  {0}", exception);
            ServiceStatus = ServiceStatus.Unloaded;
            throw;
         }
      }

      /// <summary>
      /// Defaults come first and put the service in Loading, then the senders are built and
      /// initialized, and Loaded is set last. If InitializeSenders throws, the status stays Loading
      /// until the caller's catch sets Unloaded.
      /// </summary>
      private void PerformInitialization(string path)
      {
         InitializeDefaults();
         InitializeSenders(path);
         ServiceStatus = ServiceStatus.Loaded;
      }

      private void InitializeDefaults()
      {
         Log.Info(Tag, "InitializeDefaults");

         // Loading is set first so the status moves through Loading to Loaded, and the resets
         // below raise change events only for values that differ.
         ServiceStatus = ServiceStatus.Loading;
         // If the status was not already Disconnected, this assignment runs the full disconnect
         // cascade, including ResetProperties. The lines below then set several of the same values
         // again.
         ConnectionStatus = ConnectionStatus.Disconnected;
         LoginStatus = LoginStatus.LoggedOut;
         StreamingStatus = StreamingStatus.Stopped;
         Passcode = string.Empty;
         Endpoint = null;
         ScreenLayout = ScreenLayout.Auto;
         ScreenPosition = ScreenPosition.Unknown;
         OccupiedScreenPosition = ScreenPosition.None;
         Latency = Latency.Low;
         VideoCodec = VideoCodec.Automatic;
         VideoMaxFps = 30;
         VideoMaxResolution = Size.Empty;
         // This default differs from the field initializer of 1000000. After initialization the
         // fallback bitrate is 5000000.
         VideoMaxBitrate = 5000000;
         VideoQuality = 100;
         VideoSource = VideoSource.None;
         IsAudioMuted = false;
         IsAudioVolumeSupported = false;
         IsRemoteAudioMuteSupported = false;
         AudioVolume = 100;
         IsRemoteViewSupported = true;
         IsRemoteViewEnabled = true;
         IsProjectionLocked = false;
      }

      private void InitializeSenders(string path)
      {
         Log.Info(Tag, "InitializeSenders");

         // Initialize(path, ...) alone has no factories yet: the default senders are built here.
         if (_factories == null)
            Initialize(Log.MessageType.None, IsDebugMode, path);

         // Every call replaces the sender instances, also those of a failed initialization.
         // ReInitialize closes the old ones first.
         _senders.Clear();
         // Every factory receives the same path. Because senders are added in factory order, the
         // Splashtop sender precedes the Blink sender when both exist.
         foreach (IZalbeRaSender sender in _factories.Select(factory => factory.Invoke(path)))
         {
            _senders.Add(sender);
         }

         // ToList fixes the transactions once, so the logging loop and the All check below read
         // the same results.
         List<MethodTaskTransaction<IZalbeRaSender>> tasks = MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.Initialize(complete, error), Timeout).ToList();

         foreach (MethodTaskTransaction<IZalbeRaSender> task in tasks)
         {
            if (!task.IsComplete)
            {
               Log.Error(Tag, "task.initialize  {0}", task);
            }
            else
            {
               Log.Info(Tag, "task.initialize  {0}", task);
            }
         }

         // Initialization succeeds if at least one sender initializes. For example, with two
         // factories, one failure is only logged and the service still becomes Loaded.
         if (tasks.All(x => !x.IsComplete))
         {
            throw new TaskException(ErrorCode.ServiceInitializeFailed, "Failed to initialize all senders!");
         }
      }

      private void CloseTask()
      {
         try
         {
            Log.Info(Tag, "task.close  STARTED");

            // Loading, Unloading and unknown states throw inside the try. The catch only logs them
            // and the finally still clears the senders and sets Unloaded. Close therefore always
            // ends Unloaded and never reports an error, and in those states the senders are
            // dropped without Close being called on them.
            switch (ServiceStatus)
            {
               // Closing an unloaded service returns at once. The finally still runs, so the
               // "COMPLETE" line is logged and the already-empty sender list is cleared again.
               case ServiceStatus.Unloaded:
                  return;
               case ServiceStatus.Loading:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is stuck in the loading state");
               case ServiceStatus.Unloading:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is stuck in the unloading state");
               default:
                  throw new TaskException(ErrorCode.ServiceLoadFailed, $"Unknown service state ({ServiceStatus})");
               case ServiceStatus.Loaded:
                  // Unloading is set before the disconnect and sender Close calls. The finally
                  // always clears the sender list and ends in Unloaded, even when Close throws or
                  // returns early.
                  ServiceStatus = ServiceStatus.Unloading;
                  SafelyDisconnectTask();

                  foreach (MethodTaskTransaction<IZalbeRaSender> task in MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.Close(complete, error), Timeout))
                  {
                     if (!task.IsComplete)
                     {
                        Log.Error(Tag, "task.close  {0}", task);
                     }
                     else
                     {
                        Log.Info(Tag, "task.close  {0}", task);
                     }
                  }

                  break;
            }
         }
         catch (Exception exception)
         {
            // Close swallows the exception rather than rethrowing it, so onError is not reached
            // for failures inside this method.
            Log.Error(Tag, "task.close  EXCEPTION  {0}", exception);
         }
         finally
         {
            // Senders are dropped whether or not their Close completed. A later Initialize builds
            // fresh instances from the factories.
            _senders.Clear();
            Log.Info(Tag, "task.close  COMPLETE");
            ServiceStatus = ServiceStatus.Unloaded;
         }
      }

      /// <summary>
      /// For example, with two senders where the first errors and the second returns an endpoint,
      /// the All check passes and the second sender's endpoint is returned. If the only completed
      /// sender returns null, the call fails with "Invalid endpoint!".
      /// </summary>
      private IZalbeRaReceiverEndpoint QueryTask(string address)
      {
         try
         {
            Log.Info(Tag, "task.query  STARTED  address= {0}", address);

            // Uses AnySuccess, where DiscoverTask uses Execute. The results are listed once so the
            // loop and both checks below see the same transactions.
            var tasks = MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint>.AnySuccess(_senders, (source, complete, error) => source.Query(address, complete, error), Timeout).ToList();

            foreach (MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint> task in tasks)
            {
               if (!task.IsComplete)
               {
                  Log.Error(Tag, "task.query  {0}", task);
               }
               else
               {
                  Log.Info(Tag, "task.query  {0}", task);
               }
            }

            // The query fails only when every sender fails. Any single success is enough, but it
            // still needs a non-null result (checked below).
            if (tasks.All(x => !x.IsComplete))
            {
               throw new TaskException(ErrorCode.EndpointQueryFailed, "Failed to query from all senders!");
            }

            // Only the first non-null result is used. If several senders answer, the order of the
            // sender list decides which endpoint wins.
            IZalbeRaReceiverEndpoint result = tasks.Where(x => x.IsComplete && x.Result != null).Select(x => x.Result).FirstOrDefault();

            if (result == null)
            {
               throw new TaskException(ErrorCode.EndpointQueryFailed, "Invalid endpoint!");
            }

            Log.Info(Tag, "task.query  COMPLETE  address= {0}  endpoint {1}", address, result);

            return result;
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.query  EXCEPTION  address= {0}  {1}", address, exception);
            throw;
         }
      }

      /// <summary>
      /// For example, if one sender finds two receivers and the other times out, the result holds
      /// those two. Endpoints seen by more than one sender are not merged, so duplicates can
      /// appear.
      /// </summary>
      private IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask(TimeSpan scanTime, int retries)
      {
         try
         {
            Log.Info(Tag, "task.discover  STARTED");

            List<MethodTaskTransaction<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>>> tasks = MethodTaskTransaction<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>>.Execute(_senders, (source, complete, error) => source.Discover(scanTime, retries, complete, error), Timeout).ToList();

            foreach (MethodTaskTransaction<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>> task in tasks)
            {
               if (!task.IsComplete)
               {
                  Log.Error(Tag, "task.discover  {0}", task);
               }
               else
               {
                  Log.Info(Tag, "task.discover  {0}", task);
               }
            }

            // An empty sender list also reaches this throw, because All is true for an empty
            // sequence.
            if (tasks.All(x => !x.IsComplete))
            {
               throw new TaskException(ErrorCode.ServiceDiscoverFailed, "Failed to discover from any senders!");
            }

            // The sequence is lazy, so it is enumerated only when the caller reads it. Senders
            // that failed or timed out are left out instead of failing the whole discovery.
            IEnumerable<IZalbeRaReceiverEndpoint> result = tasks.Where(x => x.IsComplete).SelectMany(x => x.Result);

            Log.Info(Tag, "task.discover  COMPLETE");

            return result;
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.discover  EXCEPTION  {0}", exception);
            throw;
         }
      }

      private IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
      {
         // The address overload resolves the endpoint through QueryTask first. A failed query
         // therefore surfaces as a query error code, not a login error code.
         IZalbeRaReceiverEndpoint endpoint = QueryTask(address);
         return LoginTask(endpoint, username, passcode);
      }

      /// <summary>
      /// Checks the current login state, tears down an old session when needed, activates the
      /// endpoint's sender and runs its Login under Timeout. Success marks the service Connected,
      /// and any failure marks it Disconnected.
      /// </summary>
      private IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode)
      {
         try
         {
            // LoggedOut matches no case and falls straight through to the login below.
            switch (LoginStatus)
            {
               case LoginStatus.LoggedIn:
                  // Logging in again to the same endpoint is a no-op that returns the caller's
                  // endpoint object. A different endpoint first tears down the current session.
                  if (endpoint.EqualTo(Endpoint))
                  {
                     return endpoint;
                  }

                  // Errors from the teardown are swallowed, so a login to a new endpoint proceeds
                  // even if the old session did not close cleanly.
                  SafelyDisconnectTask();
                  break;
               case LoginStatus.LoggingIn:
                  throw new TaskException(ErrorCode.ServiceLoginInvalidState, "Service is stuck in the logging-in state");
               case LoginStatus.LoggingOut:
                  throw new TaskException(ErrorCode.ServiceLoginInvalidState, "Service is stuck in the logging-out state");
            }

            Log.Info(Tag, "task.login  STARTED  endpoint= {0}  username= {1}  code= {2}", endpoint,
              DataProtectionExtensions.Instance.Hash(username), DataProtectionExtensions.Instance.Hash(passcode));

            // The endpoint carries the sender that found it. That sender becomes Active for this
            // session.
            var service = endpoint.Service;
            // Active is set before the login call, and registering it pushes the stored settings
            // to the sender. Its status events can then drive LoginStatus during the login itself.
            Active = service;

            MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint> task = MethodTaskTransaction<IZalbeRaSender, IZalbeRaReceiverEndpoint>.Execute(service, (source, complete, error) => source.Login(endpoint, username, passcode, complete, error), Timeout);

            // Checked in this order: a sender error keeps its own code and message, a timeout
            // becomes TimedOut, and any other incomplete result becomes ServiceLoginFailed.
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
               throw new TaskException(ErrorCode.ServiceLoginFailed, "Login failed.");
            }

            Log.Info(Tag, "task.login  COMPLETE  endpoint= {0}  username= {1}  code= {2}  task= {3}", endpoint,
              DataProtectionExtensions.Instance.Hash(username), DataProtectionExtensions.Instance.Hash(passcode), task);

            // The product id is recorded only after all three failure checks pass.
            LoggedInProductId = endpoint.Product;
            // Setting Connected here repeats what OnLoginStatusChanged does when the sender
            // reports LoggedIn. Both paths end in the same state.
            ConnectionStatus = ConnectionStatus.Connected;

            // Returns the endpoint the sender produced, which can be a different object from the
            // argument. The same-endpoint shortcut above returns the argument itself.
            return task.Result;
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.login  EXCEPTION  {0}", exception);
            // Any login failure, including the query in the address overload, forces Disconnected.
            // That in turn forces Stopped and LoggedOut and resets the sender-reported properties.
            ConnectionStatus = ConnectionStatus.Disconnected;
            throw;
         }
      }

      /// <summary>
      /// DisconnectTask already catches what happens in its body. This outer catch also covers
      /// anything raised from its finally block, so teardown never throws to the caller.
      /// </summary>
      private void SafelyDisconnectTask()
      {
         try
         {
            // The product id is cleared before the disconnect attempt, so it is empty even when
            // the disconnect throws.
            LoggedInProductId = string.Empty;
            DisconnectTask();
         }
         catch
         {
         }
      }

      private void DisconnectTask()
      {
         try
         {
            switch (ConnectionStatus)
            {
               case ConnectionStatus.Connecting:
                  throw new TaskException(ErrorCode.ServiceConnectInvalidState,
                      "Service is stuck in the connecting state");
               // Connect-state gate: Connecting and Disconnecting throw, and the catch below
               // swallows them, but the finally still forces Active to null, LoggedOut and
               // Disconnected. A disconnect request therefore always ends in the Disconnected
               // state, whatever state the sender was in.
               case ConnectionStatus.Disconnecting:
                  throw new TaskException(ErrorCode.ServiceConnectInvalidState,
                      "Service is stuck in the disconnecting state");
               case ConnectionStatus.Disconnected:
                  // Disconnected is already the target state, so the call returns early unless an
                  // active sender still reports itself connected. In that case the sender is
                  // disconnected anyway, so the two stay in step.
                  if (Active == null || Active.IsDisconnected)
                  {
                     return;
                  }

                  break;
            }

            Log.Info(Tag, "task.disconnect  STARTED");

            ConnectionStatus = ConnectionStatus.Disconnecting;

            // A session that is connected but not logged in skips LoggingOut and goes straight
            // from Disconnecting to the LoggedOut set in the finally.
            if (LoginStatus != LoginStatus.LoggedOut)
            {
               LoginStatus = LoginStatus.LoggingOut;
            }

            // Streaming is stopped before the sender is detached, because StopTask sends Stop to
            // Active. Once Active is cleared, that call would target no sender.
            SafelyStopTask();

            // The sender is captured and Active is cleared before the Disconnect call. Clearing
            // Active unregisters its event handlers first, so state events raised by the sender
            // while it disconnects do not feed back into this service's statuses.
            IZalbeRaSender senderToDisconnect = Active;
            Active = null;

            // The Disconnect call targets the captured sender, not Active, which is already null
            // at this point.
            MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(senderToDisconnect, (source, complete, error) => source.Disconnect(complete, error), Timeout);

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
         catch (Exception exception)
         {
            Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", exception);
         }
         finally
         {
            Log.Info(Tag, "task.disconnect  COMPLETE");

            // Repeats the clear for paths that threw before Active was set to null above. The
            // status assignments then run the logout and disconnect cascades, including
            // ResetProperties.
            Active = null;
            LoginStatus = LoginStatus.LoggedOut;
            ConnectionStatus = ConnectionStatus.Disconnected;
         }
      }

      /// <summary>
      /// Used before a disconnect so a stop failure never blocks the teardown. StopTask itself
      /// already catches and logs.
      /// </summary>
      private void SafelyStopTask()
      {
         try
         {
            StopTask();
         }
         catch
         {
         }
      }

      private void StopTask()
      {
         try
         {
            // StopTask never leaves a transitional status behind: every exit path, including the
            // invalid-state throws, reaches the finally that sets Stopped. The exceptions are only
            // logged, so callers of Stop never see an error.
            switch (StreamingStatus)
            {
               // Already stopped: returns at once. The finally still runs, so the "COMPLETE" line
               // is logged and Stopped is assigned again, with no event raised because the value
               // is unchanged.
               case StreamingStatus.Stopped:
                  return;
               case StreamingStatus.Starting:
                  throw new TaskException(ErrorCode.ServiceStopInvalidState, "Service is stuck in the starting state");
               case StreamingStatus.Pausing:
                  throw new TaskException(ErrorCode.ServiceStopInvalidState, "Service is stuck in the pausing state");
               case StreamingStatus.Stopping:
                  throw new TaskException(ErrorCode.ServiceStopInvalidState, "Service is stuck in the stopping state");
               // Playing and Paused fall through here. Stop is sent to Active, which must not be
               // null in these states.
               default:
                  Log.Info(Tag, "task.stop  STARTED");

                  StreamingStatus = StreamingStatus.Stopping;

                  // The sender call happens after Stopping is set, so listeners see Stopping
                  // before the sender acts. The finally then always moves on to Stopped, whatever
                  // the transaction result.
                  MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(Active, (source, complete, error) => source.Stop(complete, error), Timeout);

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
                     throw new TaskException(ErrorCode.ServiceStopFailed, "Stop failed.");
                  }

                  Log.Info(Tag, "task.stop  {0}", task);
                  break;
            }
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.stop  EXCEPTION  {0}", exception);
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
            Log.Info(Tag, "PlayTask: task.play  ENTRY");

            // Fixed 150 ms wait before the state checks. Every play request pays this delay, even
            // one that is then rejected or ignored.
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(150));

            // The connection check runs after the delay, so it sees any status change that lands
            // during the wait.
            if (ConnectionStatus != ConnectionStatus.Connected)
            {
               throw new TaskException(ErrorCode.ServicePlayInvalidState, "Service is not connected");
            }

            // Paused and Stopped reach the default branch, so Play both starts from Stopped and
            // resumes from Paused. For example, Paused goes to Starting and, once the sender
            // completes, to Playing.
            switch (StreamingStatus)
            {
               case StreamingStatus.Playing:
                  Log.Warn(Tag, "PlayTask: task.play  StreamingStatus.Playing. Aborting this request. ");
                  return;
               // A second play while one is Starting returns quietly instead of failing. The
               // caller's completion callback then fires even though this call started nothing.
               case StreamingStatus.Starting:
                  Log.Warn(Tag, "PlayTask: task.play: Another play request is in progress. Aborting this request.");
                  return;
               case StreamingStatus.Pausing:
                  throw new TaskException(ErrorCode.ServicePlayInvalidState, "Service is stuck in the pausing state");
               case StreamingStatus.Stopping:
                  throw new TaskException(ErrorCode.ServicePlayInvalidState, "Service is stuck in the stopping state");
               // Play goes to Active, which LoginTask set. The Connected check above is the only
               // guard before the call.
               default:
                  Log.Info(Tag, "task.play  STARTED");

                  StreamingStatus = StreamingStatus.Starting;

                  MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(Active, (source, complete, error) => source.Play(complete, error), Timeout);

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
                     throw new TaskException(ErrorCode.ServicePlayFailed, "Play failed.");
                  }

                  Log.Info(Tag, "task.play  COMPLETE  {0}", task);

                  // Playing is set only after the sender confirms. If the sender's own event
                  // already set it, this assignment changes nothing and raises nothing.
                  StreamingStatus = StreamingStatus.Playing;
                  break;
            }
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.play  EXCEPTION  {0}", exception);
            // Any failure, including the not-connected check, drops streaming to Stopped before
            // rethrowing. A failed play never leaves the status at Starting.
            StreamingStatus = StreamingStatus.Stopped;
            throw;
         }
      }

      /// <summary>
      /// Unlike PlayTask there is no delay. Only Playing reaches the default branch, so only a
      /// playing stream can be paused.
      /// </summary>
      private void PauseTask()
      {
         try
         {
            if (ConnectionStatus != ConnectionStatus.Connected)
            {
               throw new TaskException(ErrorCode.ServicePauseInvalidState, "Service is not connected");
            }

            switch (StreamingStatus)
            {
               case StreamingStatus.Paused:
                  return;
               case StreamingStatus.Starting:
                  throw new TaskException(ErrorCode.ServicePauseInvalidState, "Service is stuck in the starting state");
               case StreamingStatus.Pausing:
                  throw new TaskException(ErrorCode.ServicePauseInvalidState, "Service is stuck in the pausing state");
               case StreamingStatus.Stopping:
                  throw new TaskException(ErrorCode.ServicePauseInvalidState, "Service is stuck in the stopping state");
               case StreamingStatus.Stopped:
                  throw new TaskException(ErrorCode.ServicePauseInvalidState, "Service is stopped, can't pause");
               // For example, Playing moves to Pausing and then, when the transaction completes,
               // to Paused. Any failure goes to Stopped in the catch.
               default:
                  Log.Info(Tag, "task.pause  STARTED");

                  StreamingStatus = StreamingStatus.Pausing;

                  MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(Active, (source, complete, error) => source.Pause(complete, error), Timeout);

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
                     throw new TaskException(ErrorCode.ServicePauseFailed, "Pause failed.");
                  }

                  Log.Info(Tag, "task.pause  COMPLETE  {0}", task);
                  StreamingStatus = StreamingStatus.Paused;
                  break;
            }
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.pause  EXCEPTION  {0}", exception);
            // A failed pause drops the status to Stopped, not back to Playing. The caller must
            // issue Play again, not resume.
            StreamingStatus = StreamingStatus.Stopped;
            throw;
         }
      }

      private void StartAudioTask()
      {

         try
         {
            // The audio tasks share the connection check with play and pause, but leave
            // StreamingStatus untouched in every outcome.
            if (ConnectionStatus != ConnectionStatus.Connected)
            {
               throw new TaskException(ErrorCode.ServicePlayInvalidState, "Service is not connected");
            }
            Log.Info(Tag, "task.audio.start.enter");

            // StartAudio goes only to Active, under the same Timeout as the other session calls.
            MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(Active, (source, complete, error) => source.StartAudio(complete, error), Timeout);

            if (task.IsErrored)
            {
               Log.Error(Tag, "task.audio.start.error  {0}", task);
               throw new TaskException(task.ErrorCode, task.ErrorMessage);
            }

            if (task.IsTimedOut)
            {
               Log.Error(Tag, "task.audio.start.time-out  {0}", task);
               throw new TaskException(ErrorCode.TimedOut, "Play timed-out.");
            }

            if (!task.IsComplete)
            {
               Log.Error(Tag, "task.audio.start.failed  {0}", task);
               throw new TaskException(ErrorCode.ServicePlayFailed, "Play failed.");
            }

            Log.Info(Tag, "task.audio.start.complete  {0}", task);

         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.audio.start.exception  {0}", exception);
            throw;
         }
      }

      private void StopAudioTask()
      {
         try
         {
            if (ConnectionStatus != ConnectionStatus.Connected)
            {
               throw new TaskException(ErrorCode.ServiceStopInvalidState, "Service is not connected");
            }
            Log.Info(Tag, "task.audio.stop.enter");

            MethodTaskTransaction<IZalbeRaSender> task = MethodTaskTransaction<IZalbeRaSender>.Execute(Active, (source, complete, error) => source.StopAudio(complete, error), Timeout);

            if (task.IsErrored)
            {
               Log.Error(Tag, "task.audio.stop.error  {0}", task);
               throw new TaskException(task.ErrorCode, task.ErrorMessage);
            }

            if (task.IsTimedOut)
            {
               Log.Error(Tag, "task.audio.stop.time-out  {0}", task);
               throw new TaskException(ErrorCode.TimedOut, "Play timed-out.");
            }

            if (!task.IsComplete)
            {
               Log.Error(Tag, "task.audio.stop.failed  {0}", task);
               throw new TaskException(ErrorCode.ServicePlayFailed, "Play failed.");
            }

            Log.Info(Tag, "task.audio.stop.complete  {0}", task);

         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.audio.stop.exception  {0}", exception);
            throw;
         }

      }

      private void EnableLoggingTask(string path)
      {
         try
         {
            // The not-loaded throw is caught below and only logged, so the flag is left as it was
            // and a later call after loading still reaches the senders.
            if (ServiceStatus != ServiceStatus.Loaded)
            {
               throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is not loaded");
            }

            // Null means logging was never toggled, so the first Enable or Disable always reaches
            // the senders.
            if (_loggingEnabled != null && _loggingEnabled.Value)
            {
               return;
            }

            // The flag is set before the sender calls, so a sender failure still counts as
            // enabled, and a repeat call does not retry.
            _loggingEnabled = true;
            // The transaction results are not checked. A sender that fails to enable logging
            // produces no log line here.
            MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.EnableLogging(path, complete, error), Timeout);
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", exception);
         }
      }

      private void DisableLoggingTask()
      {
         try
         {
            if (ServiceStatus != ServiceStatus.Loaded)
            {
               throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is not loaded");
            }

            // Mirrors EnableLoggingTask: a repeat disable is skipped, and a first-ever disable
            // still reaches every sender.
            if (_loggingEnabled != null && !_loggingEnabled.Value)
            {
               return;
            }

            _loggingEnabled = false;
            MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.DisableLogging(complete, error), Timeout);
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", exception);
         }
      }

      private void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer)
      {
         // The settings are logged before the status check, so a request rejected because the
         // service is not loaded still appears in the log with its three flags.
         Log.Info(Tag, "SetEncryptSettingTask: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ", encProbe, encMessage, validateCer);
         try
         {
            if (ServiceStatus != ServiceStatus.Loaded)
            {
               throw new TaskException(ErrorCode.ServiceLoadFailed, "Service is not loaded");
            }
            // Every sender receives the same three flags. The results are not inspected, and only
            // an exception from this call reaches the catch.
            MethodTaskTransaction<IZalbeRaSender>.Execute(_senders, (source, complete, error) => source.SetEncryptSetting(encProbe, encMessage, validateCer, complete, error), Timeout);
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.SetEncrytSettingTask  EXCEPTION  {0}", exception);
         }
      }

      /// <summary>
      /// Shared by every property task. The new value goes to Active alone, the stored field is
      /// updated afterwards, and the old and new values come back to the base UpdateProperty
      /// helper.
      /// </summary>
      private PropertyUpdateResult<TValue> SetProperty<TValue>(string name, TValue @new, Func<TValue> getter, PropertyTaskTransaction<IZalbeRaSender, TValue>.Property setter, Func<TValue, bool> updater)
      {
         // The old value is read through the public getter, which prefers the active sender's live
         // value. The logged and returned old value can therefore differ from the stored field.
         TValue old = getter.Invoke();

         try
         {
            // The setter goes only to Active. The stored field is then updated, and if it already
            // held this value the updater returns false and PropertyNotChanged is thrown.
            PropertyTaskTransaction<IZalbeRaSender, TValue>.Execute(Active, @new, setter, Timeout);

            // The updater runs even when the sender transaction failed or timed out, because the
            // transaction's result is not inspected. The stored field can therefore change while
            // the sender still holds the old value.
            if (!updater.Invoke(@new))
            {
               throw new TaskException<TValue>(ErrorCode.PropertyNotChanged, "Property not changed", @new);
            }

            Log.Info(Tag, "task.property.{0}  SET  {1}  ==>  {2}", name, old, @new);
            return new PropertyUpdateResult<TValue>(old, @new);
         }
         catch (TaskException exception) when (exception.Code == ErrorCode.PropertyNotChanged)
         {
            // The exception filter lets a no-op set pass to the caller without an error log line,
            // while every other TaskException and any other exception is logged before being
            // rethrown.
            throw;
         }
         catch (TaskException exception)
         {
            Log.Error(Tag, "task.property.{0}  {1}  ==>  {2}  TASK EXCEPTION  {3}", name, old, @new, exception);
            throw;
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "task.property.{0}  {1}  ==>  {2}  EXCEPTION  {3}", name, old, @new, exception);
            throw;
         }
      }

      /// <summary>
      /// Public and static, so it can run before Instance is used. A null or omitted path falls
      /// back to LibraryInformation.LibraryPath, and Initialize passes its own libraryPath, which
      /// may be null. The value LoadLibrary returns is not checked, so only a thrown exception ends
      /// the loop early.
      /// </summary>
      public static void LoadLibraries(string libraryPath = null)
      {
         try
         {
            // Each library is loaded in list order, and any exception stops loading the rest.
            // Failure is only logged, so Initialize continues without the remaining libraries.
            foreach (LibraryInformation library in LibraryInformation.InformationList(libraryPath ?? LibraryInformation.LibraryPath))
            {
               Log.Debug(Tag, "process.directory.sdk.load  library= {0}", library.Path);
               WinApi.Native.LoadLibrary(library.Path);
            }
         }
         catch (Exception exception)
         {
            Log.Error(Tag, "process.directory.sdk.load  EXCEPTION  {0}", exception);
         }
      }
   }
}
