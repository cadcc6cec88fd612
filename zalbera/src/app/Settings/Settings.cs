/*
 * Holds the application's user settings as bindable properties and moves them between this object,
 * a SettingsHelper that reads and writes the config file, and a background work queue. For most
 * settings, a value assigned outside a reload is stored in its field, marks IsDirty, is copied to
 * the helper and raises a change notification. While IsReloading is true, only the field and the
 * notification change. Save queues Write, which pauses the file watcher, stores any pending room
 * list path and asks the helper to save when something is dirty. A change to the config file on
 * disk queues Reload on that same queue. The class also clamps quality and frame rate values,
 * derives an update path from the mode, chooses a display culture that has resources, and pulls an
 * IPv4 address out of a stored setup file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Tasks;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities;
using MessageType = Crestron.Zalbera.Common.Impl.Logger.Log.MessageType;

namespace zalbera.app.Settings
{
    /// <summary>
    /// Change notification and UpdateProperty come from PropertyChangedBaseEx. The queue and
    /// watcher fields are static, so every instance shares whichever pair the most recent
    /// parameterless constructor created.
    /// </summary>
    public class Settings : PropertyChangedBaseEx
    {
        /// <summary>
        /// Passed as the source name with every log entry written from this class.
        /// </summary>
        private const string Tag = "Settings";

        /// <summary>
        /// Shared by every instance. Write switches its events off and back on around each save,
        /// and Shutdown detaches the handler.
        /// </summary>
        private static FileSystemWatcher _monitor;

        /// <summary>
        /// Save posts Write here and OnConfigChanged posts Reload here, so both kinds of work go
        /// through one queue that is replaced with each new instance.
        /// </summary>
        private static BackgroundTaskQueue _work;

        /// <summary>
        /// A single converter, created when the type is first used and shared by all instances and
        /// callers.
        /// </summary>
        public static readonly BitrateConverter BitrateConverter = new BitrateConverter();

        private const double Epsilon = 0.01;

        /// <summary>
        /// Used only by the Released role. Every other mode in Roles uses the internal base path
        /// below.
        /// </summary>
        private const string BaseUpdatePath = "https://updates.example/blob/packages/win";

        private const string BaseInternalUpdatePath = "https://updates.example/blobdev/packages/win";

        /// <summary>
        /// Each of the six modes appears exactly once. DefaultUpdatePath relies on that because
        /// SingleOrDefault throws when two rows match. Debug shares the released folder but takes
        /// the internal base path.
        /// </summary>
        private static readonly IList<Role> Roles = new List<Role>
        {
            new Role { Mode = ModeType.Released,   Folder = "released",  Path = BaseUpdatePath         },
            new Role { Mode = ModeType.Debug,      Folder = "released",  Path = BaseInternalUpdatePath },
            new Role { Mode = ModeType.Alpha,      Folder = "alpha",     Path = BaseInternalUpdatePath },
            new Role { Mode = ModeType.Beta,       Folder = "beta",      Path = BaseInternalUpdatePath },
            new Role { Mode = ModeType.QE,         Folder = "qe",        Path = BaseInternalUpdatePath },
            new Role { Mode = ModeType.Developer,  Folder = "developer", Path = BaseInternalUpdatePath }
        };

        private string _username;

        private string _persistentUserName;

        /// <summary>
        /// Null until a value is assigned. The setter compares it with == before storing, so null
        /// and a number are told apart.
        /// </summary>
        private int? _sessionDelegationOption;

        private string _initialInstallSetup;

        /// <summary>
        /// Set by OnRoomListPathChanged only outside a reload. Write clears it after storing the
        /// path, so the path is written once per change.
        /// </summary>
        private bool _roomListPathChanged;

        private string _roomListPath;

        /// <summary>
        /// Has no initializer, so it holds Developer, the enum's zero value, until a value is
        /// assigned.
        /// </summary>
        private ModeType _mode;

        private string _inputPath;

        private string _updatePath;

        private bool _restoreLocalSpeaker;

        private bool _autoUpdate;

        private bool _forceFullUpdate;

        private bool _enableVirtualSpeaker;

        private bool? _enableVirtualDisplay;

        private bool? _isIsForceCrestronAudioDriverEnabled;

        private bool? _isKeyboardShortcutEnabled;

        private bool _isRealtime = true;

        private UserLockedOptions _userLockedOption = UserLockedOptions.Stop;

        /// <summary>
        /// The starting value of 85 lies inside both the user range from the next two fields and
        /// the fixed 0 to 100 range that Constrain applies.
        /// </summary>
        private double _quality = 85d;

        /// <summary>
        /// Has no initializer, so it starts at 0. Together with the maximum of 100, the user range
        /// at first equals the fixed range.
        /// </summary>
        private double _qualityMinLevel;

        private double _qualityMaxLevel = 100d;

        private double _qualityStep = 1d;

        /// <summary>
        /// This field and the minimum below are stored and saved, but nothing in this class clamps
        /// a value against them.
        /// </summary>
        private double _bitrateMaxLevel = 8500d;

        private double _bitrateMinLevel = 250d;

        /// <summary>
        /// The starting 25 sits inside the 1 to 30 user range that the next two fields set up.
        /// </summary>
        private double _fps = Defaults.Fps;

        private double _fpsMaxLevel = Defaults.FpsMax;

        private double _fpsMinLevel = 1d;

        private double _fpsStep = 1d;

        private bool _showPreferredCodec;

        private VideoCodec _preferredCodec = VideoCodec.H264;

        private bool _isAutoDiscoveryEnabled;

        private bool _isShowConnectDialogOnStartupEnabled;

        private bool _showResponseTime;

        private bool _enableUpdate;

        private bool _isWcSupported;

        private bool _isGlobalizationSupported;

        private string _localCulture;

        private int _maxMonitorsSupported = Defaults.MaxMonitorsSupported;

        private ExtendedDisplayPosition _extendedDisplayPos;

        private MessageType _logging = MessageType.VERBOSE;

        private bool _enableCrashMonitor;

        private string _crashMonitorArgs;

        private bool _enableSecurityPolicies = true;

        private SecurityProtocolType _securityProtocols = SecurityProtocolType.SystemDefault;

        private bool _gstTracing;

        private bool _gstTraceLogging;

        private bool _gstPipelineDiagram;

        private bool _gstFramerateTracer;

        /// <summary>
        /// Each tracer rate field and its levels has no initializer, so it starts at 0, not at the
        /// values listed in Defaults.
        /// </summary>
        private double _gstFramerateTracerRate;

        private double _gstFramerateTracerRateMaxLevel;

        private double _gstFramerateTracerRateMinLevel;

        private double _gstFramerateTracerRateStep;

        private bool _gstBitrateTracer;

        private double _gstBitrateTracerRate;

        private double _gstBitrateTracerRateMaxLevel;

        private double _gstBitrateTracerRateMinLevel;

        private double _gstBitrateTracerRateStep;

        private bool _gstInterlatencyTracer;

        private bool _gstProctimeTracer;

        private bool _gstScheduleTimeTracer;

        private bool _gstQueueLevelTracer;

        private bool _gstBufferTracer;

        /// <summary>
        /// Null until a value is assigned.
        /// </summary>
        private string _defaultDisplay;

        /// <summary>
        /// Public constants for other code to use as fallbacks. In this class, only Fps, FpsMax,
        /// MaxMonitorsSupported, DiscoverScanTime and DiscoverRetry seed a field.
        /// </summary>
        public static class Defaults
        {
            public const double Fps = 25d;
            public const double FpsMax = 30d;
            public const double FpsMin = 1d;
            public const double FpsStep = 1d;
            public const ModeType Mode = ModeType.Released;
            public const bool EnableUpdate = true;
            public const bool AutoUpdate = false;
            public const bool GuestDeployableAutoUpdate = true;
            public const bool ForceFullUpdate = true;
            public const bool EnableVirtualSpeaker = true;
            public const bool EnableVirtualDisplay = true;
            public const bool KeyboardShortCuts = false;
            public const bool ForceCrestronAudioDriver = false;
            public const bool StreamRealtime = true;
            public const bool StreamShowResponseTime = false;
            public const UserLockedOptions StreamLockedOption = UserLockedOptions.Stop;
            public const bool AudioLocalSpeakerRestore = true;
            public const VideoCodec Codec = VideoCodec.H264;
            public const bool DiscoveryAuto = true;
            public const bool IsVirtualDisplayEnabled = false;
            public const bool ShowConnectDialog = true;
            public const bool ShowAgreementDialog = true;
            public const bool IsFlowDirectionRightToLeft = false;
            public const int MaxMonitorsSupported = 3;
            public const ExtendedDisplayPosition ExtendedDisplayPos = ExtendedDisplayPosition.Right;
            public const MessageType Logging = MessageType.VERBOSE;
            public const int SessionDelegationOption = 2;
            public const bool EnableCrashMonitor = false;
            public const string CrashMonitorArgs = "";
            public const bool EnableSecurityPolicies = true;
            public const SecurityProtocolType SecurityProtocols = SecurityProtocolType.SystemDefault;
            /// <summary>
            /// TimeSpan cannot be a const, so this entry is static readonly and is set when the
            /// type is first used. Code that needs a compile-time constant cannot use it.
            /// </summary>
            public static readonly TimeSpan DiscoverScanTime = TimeSpan.FromSeconds(10.25);
            public const int DiscoverRetry = 2;
            public const bool EncryptProbeRequest = false;
            public const bool EncryptMessageChannel = true;
            public const bool ValidateTrustedCertificate = false;
            public const bool EnableEncryptProbeSetting = false;
            public const bool EnableEncryptMessageSetting = false;
            public const bool EnableTrustedCertificateSetting = true;
            public const bool ShowOutlineBorder = true;
            public const bool GstTracing = false;
            public const bool GstTraceLogging = false;
            public const bool GstPipelineDiagram = false;
            public const bool GstFramerateTracer = true;
            public const bool GstBitrateTracer = false;
            public const bool GstInterlatencyTracer = false;
            public const bool GstProcTimeTracer = false;
            public const bool GstScheduleTimeTracer = false;
            public const bool GstQueuelevelTracer = false;
            public const bool GstBufferTracer = false;
            public const double GstFramerateTracerRate = 5;
            public const double GstFramerateTracerRateMaxLevel = 20;
            public const double GstFramerateTracerRateMinLevel = 1;
            public const double GstFramerateTracerRateStep = 1;
            public const double GstBitrateTracerRate = 5;
            public const double GstBitrateTracerRateMaxLevel = 20;
            public const double GstBitrateTracerRateMinLevel = 1;
            public const double GstBitrateTracerRateStep = 1;
            public const string DefaultDisplay = "Primary";
        }

        /// <summary>
        /// Developer has the value 0, so default(ModeType) reads as Developer. NONE shares that
        /// value, so Roles and IsDebugMode treat NONE exactly like Developer, and turning the value
        /// into text may give either name.
        /// </summary>
        public enum ModeType
        {
            Developer,
            Alpha,
            Beta,
            QE,
            Released,
            Debug,

            // Name the shell uses for the presenters tool's mode
            NONE = Developer
        }

        /// <summary>
        /// Nothing is the zero value, so an unset value of this type means Nothing, while the field
        /// that holds it starts at Stop.
        /// </summary>
        public enum UserLockedOptions
        {
            Nothing,
            Pause,
            Stop
        }

        /// <summary>
        /// A row of the Roles table. DefaultUpdatePath joins Path and Folder with slashes.
        /// </summary>
        private class Role
        {
            public ModeType Mode { get; set; }

            public string Folder { get; set; }

            public string Path { get; set; }
        }

        public Settings()
        {
            // The helper is created first because the watcher's folder and file name, and Reload,
            // all come from it. The FileSystemWatcher constructor throws when the user settings
            // folder does not exist, so that folder must be present before this constructor runs.
            SettingsHelper = new SettingsHelper();
            // The queue and the watcher are static, so each new instance built with this
            // constructor replaces those of the one before; the copy constructor leaves them
            // unchanged.
            _work = new BackgroundTaskQueue("tasks.settings");
            // Only last-write changes to the config file in the user settings folder are watched.
            _monitor = new FileSystemWatcher(SettingsHelper.UserSettingsPath, 
                SettingsHelper.ZalberaConfigName)
            {
                NotifyFilter = NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };
            // OnConfigChanged receives the watcher's events on a thread-pool thread and only
            // queues work, so nothing is read from disk on that thread.
            _monitor.Changed += OnConfigChanged;
            
            // The config is loaded only after the watcher is attached, so a change made while
            // loading is still seen.
            Reload();
            // Null when the helper has no startup settings. The value is captured once here and is
            // not refreshed by later reloads, because its setter is private and nothing else in
            // this class assigns it.
            IsVirtualDisplayEnabledInXml = SettingsHelper.UserStartupSettings?.VirtualDisplayEnabled;
        }

        /// <summary>
        /// A copy made here creates no SettingsHelper of its own, so its change handlers, Save and
        /// GetSetupAppIpAddress depend on state this constructor never sets.
        /// </summary>
        public Settings(Settings other)
        {
            // Every copied value goes through the public setters, so the clamps and the UserName
            // rule apply just as they do in Populate.
            Populate(other);
        }

        /// <summary>
        /// While true, the change callbacks keep each new value in its field only. IsDirty is left
        /// alone and nothing is copied to the helper, except in OnPersistentUserNameChanged.
        /// </summary>
        internal bool IsReloading { get; set; }

        /// <summary>
        /// Static, so SettingsHelper here names the type and its static Mode, not this class's
        /// instance helper. The result is recomputed on every read.
        /// </summary>
        internal static string DefaultUpdatePath
        {
            get
            {
                var mode = SettingsHelper.Mode;
                // An unknown mode falls back to the first role, the released channel. For example,
                // Alpha gives BaseInternalUpdatePath + "/alpha/".
                var role = Roles.SingleOrDefault(x => x.Mode == mode) ?? Roles.First();
                // For example, Debug gives the internal base path followed by /released/, and the
                // result always ends with a slash.
                return $"{role.Path}/{role.Folder}/";
            }
        }

        /// <summary>
        /// Read from the helper's application section on each access, with 5 passed as the default
        /// value.
        /// </summary>
        public int MaxLogs => SettingsHelper.GetSetting(SettingsHelper.ApplicationSection, "logs.max", 5);

        public int CurrentLog
        {
            // Read fresh from the helper on each get, with 0 passed as the default value.
            get => SettingsHelper.GetSetting(SettingsHelper.ApplicationSection, "logs.current", 0);
            // The setter stores the new value with Set.
            set => SettingsHelper.Set(SettingsHelper.ApplicationSection, "logs.current", value.ToString());
        }

        public bool? IsVirtualDisplayEnabledInXml { get; private set; }

        /// <summary>
        /// Null until GetConfigCultureInfo or a caller sets it. GetFlowDirection reads it.
        /// </summary>
        public CultureInfo CurrentCultureInfo { get; set; }

        /// <summary>
        /// Set only by the parameterless constructor. Every callback, Write, Reload,
        /// GetRoomListPath and the setup file lookup go through it.
        /// </summary>
        private SettingsHelper SettingsHelper { get; }

        /// <summary>
        /// Static and reached through the type, so it can be read before any instance exists. The
        /// same holds for UserConfigPath below.
        /// </summary>
        public static string UserSettingsPath => SettingsHelper.UserSettingsPath;

        public static string UserConfigPath => SettingsHelper.UserConfigPath;

        public string UserName
        {
            get => _username;
            set
            {
                // Clearing a name that was set puts the old value back, so UserName can go from
                // text to empty only through the backing field.
                UpdateProperty(ref _username, value, nameof(UserName),
                    (old, @new) =>
                    {
                        // Example: with an old value "abc" and an empty new value, this guard
                        // holds and the nested assignment stores "abc" again. That nested call
                        // sees a non-empty new value, so it does not recurse further.
                        if (string.IsNullOrEmpty(@new) && !string.IsNullOrEmpty(old))
                        {
                            UserName = old;
                        }
                    });
            }
        }

        /// <summary>
        /// Assigned by SaveUserName. Its callback also sets UserName and the helper's name.
        /// </summary>
        internal string PersistentUserName
        {
            get => _persistentUserName;
            set => UpdateProperty(ref _persistentUserName, value, OnPersistentUserNameChanged);
        }

        /// <summary>
        /// Stores the new name in the helper and raises UserName as well, whether or not a reload
        /// is running.
        /// </summary>
        private void OnPersistentUserNameChanged(string arg1, string arg2)
        {
            // IsDirty is set without checking IsReloading, unlike most callbacks in this class.
            IsDirty = true;
            // The chained assignment hands arg2 itself to the helper, not UserName read back. With
            // an empty arg2, the helper gets the empty name while UserName keeps its previous
            // text.
            SettingsHelper.UserName = UserName = arg2;
        }

        /// <summary>
        /// Unlike the other settings, this setter compares and notifies by itself instead of using
        /// UpdateProperty. It raises the notification even during a reload.
        /// </summary>
        public int? SessionDelegationOption
        {
            get => _sessionDelegationOption;
            set
            {
                // Nullable values compare equal when both are null, so assigning null twice raises
                // no change.
                if (_sessionDelegationOption == value)
                {
                    // No change.
                    return;
                }

                _sessionDelegationOption = value;
                // During a reload the value is taken in but not marked dirty or copied to the
                // helper, so loading the file does not trigger a save of the same values.
                if (!IsReloading)
                {
                    IsDirty = true;
                    SettingsHelper.SessionDelegationOption = value;
                }
                NotifyOfPropertyChange(() => SessionDelegationOption);
            }
        }

        /// <summary>
        /// Assigned through SaveInitialInstallSetupVal, which then queues a save.
        /// </summary>
        public string InitialInstallSetupVal
        {
            get => _initialInstallSetup;
            set => UpdateProperty(ref _initialInstallSetup, value, OnInitialInstallSetupValChanged);
        }

        private void OnInitialInstallSetupValChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.InitialInstallSetupVal = arg2;
            }
            NotifyOfPropertyChange(() => InitialInstallSetupVal);
        }

        /// <summary>
        /// The new path stays in this field until Write runs. GetRoomListPath reads the stored
        /// setting, so it returns the old path until the queued Write has stored the new one.
        /// </summary>
        public string RoomListPath
        {
            get => _roomListPath;
            set => UpdateProperty(ref _roomListPath, value, OnRoomListPathChanged);
        }

        /// <summary>
        /// The path is not copied to the helper here; the flag tells Write to store it on the next
        /// save.
        /// </summary>
        private void OnRoomListPathChanged(string arg1, string arg2)
        {
            // This callback raises no property notification of its own, unlike the others in this
            // class.
            if (!IsReloading)
            {
                IsDirty = true;
                _roomListPathChanged = true;
            }
        }

        /// <summary>
        /// IsDebugMode and, through the helper, the update path both depend on this value.
        /// </summary>
        public ModeType Mode
        {
            get => _mode;
            set => UpdateProperty(ref _mode, value, OnModeChanged);
        }

        private void OnModeChanged(ModeType arg1, ModeType arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                // DefaultUpdatePath reads Mode through the helper type from a static context, so
                // the helper's Mode is static. This assignment therefore changes the update path
                // that every caller sees.
                SettingsHelper.Mode = arg2;
            }
            NotifyOfPropertyChange(() => Mode);
        }

        public string InputPath
        {
            get => _inputPath;
            set => UpdateProperty(ref _inputPath, value, OnInputPathChanged);
        }

        private void OnInputPathChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.InputPath = arg2;
            }
            NotifyOfPropertyChange(() => InputPath);
        }

        /// <summary>
        /// This is the instance value that gets copied to the helper. The static GetUpdatePath asks
        /// the helper instead of reading this field.
        /// </summary>
        public string UpdatePath
        {
            get => _updatePath;
            set => UpdateProperty(ref _updatePath, value, OnUpdatePathChanged);
        }

        private void OnUpdatePathChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.UpdatePath = arg2;
            }
            NotifyOfPropertyChange(() => UpdatePath);
        }

        /// <summary>
        /// Starts false in this object, although Defaults lists true for this setting.
        /// </summary>
        public bool RestoreLocalSpeaker
        {
            get => _restoreLocalSpeaker;
            set => UpdateProperty(ref _restoreLocalSpeaker, value, OnRestoreLocalSpeakerChanged);
        }

        private void OnRestoreLocalSpeakerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.RestoreLocalSpeaker = arg2;
            }
            NotifyOfPropertyChange(() => RestoreLocalSpeaker);
        }

        public bool AutoUpdate
        {
            get => _autoUpdate;
            set => UpdateProperty(ref _autoUpdate, value, OnAutoUpdateChanged);
        }

        private void OnAutoUpdateChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.AutoUpdate = arg2;
            }
            NotifyOfPropertyChange(() => AutoUpdate);
        }

        public bool ForceFullUpdate
        {
            get => _forceFullUpdate;
            set => UpdateProperty(ref _forceFullUpdate, value, OnForceFullUpdateChanged);
        }

        public bool EnableVirtualSpeaker
        {
            get => _enableVirtualSpeaker;
            set => UpdateProperty(ref _enableVirtualSpeaker, value, OnEnableVirtualSpeakerChanged);
        }

        /// <summary>
        /// Nullable, so null is a third state separate from false and is passed to the helper
        /// unchanged.
        /// </summary>
        public bool? EnableVirtualDisplay
        {
            get => _enableVirtualDisplay;
            set => UpdateProperty(ref _enableVirtualDisplay, value, OnEnableVirtualDisplayChanged);
        }

        private void OnForceFullUpdateChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ForceFullUpdate = arg2;
            }
            NotifyOfPropertyChange(() => ForceFullUpdate);
        }

        private void OnEnableVirtualSpeakerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EnableVirtualSpeaker = arg2;
            }
            NotifyOfPropertyChange(() => EnableVirtualSpeaker);
        }

        private void OnEnableVirtualDisplayChanged(bool? arg1, bool? arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EnableVirtualDisplay = arg2;
            }
            NotifyOfPropertyChange(() => EnableVirtualDisplay);
        }

        /// <summary>
        /// Nullable like EnableVirtualDisplay. A null value reaches the helper as null outside a
        /// reload.
        /// </summary>
        public bool? IsForceCrestronAudioDriverEnabled
        {
            get => _isIsForceCrestronAudioDriverEnabled;
            set => UpdateProperty(ref _isIsForceCrestronAudioDriverEnabled, value, OnForceCrestronAudioDriverEnabledChanged);
        }

        private void OnForceCrestronAudioDriverEnabledChanged(bool? arg1, bool? arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ForceCrestronAudioDriverEnabled = arg2;
            }
            NotifyOfPropertyChange(() => IsForceCrestronAudioDriverEnabled);
        }

        /// <summary>
        /// Nullable, starting null until a value is assigned.
        /// </summary>
        public bool? IsKeyboardShortcutsEnabled
        {
            get => _isKeyboardShortcutEnabled;
            set => UpdateProperty(ref _isKeyboardShortcutEnabled, value, OnKeyboardShortcutChanged);
        }

        private void OnKeyboardShortcutChanged(bool? arg1, bool? arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.IsKeyboardShortcusEnabled = arg2;
            }
            NotifyOfPropertyChange(() => IsKeyboardShortcutsEnabled);
        }

        /// <summary>
        /// Starts true, which matches the streaming default in Defaults.
        /// </summary>
        public bool IsRealtime
        {
            get => _isRealtime;
            set => UpdateProperty(ref _isRealtime, value, OnIsRealTimeChanged);
        }

        private void OnIsRealTimeChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.IsRealtime = arg2;
            }
            NotifyOfPropertyChange(() => IsRealtime);
        }

        /// <summary>
        /// Starts at Stop, although the enum's zero value is Nothing.
        /// </summary>
        public UserLockedOptions UserLockedOption
        {
            get => _userLockedOption;
            set => UpdateProperty(ref _userLockedOption, value, OnUserLockedOptionChanged);
        }

        private void OnUserLockedOptionChanged(UserLockedOptions arg1, UserLockedOptions arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.UserLockedOption = arg2;
            }
            NotifyOfPropertyChange(() => UserLockedOption);
        }

        /// <summary>
        /// The new value is clamped first to the user range and then to the fixed 0 to 100 range,
        /// so the fixed range wins when the two conflict.
        /// </summary>
        public double Quality
        {
            get => _quality;
            // Example with the starting range of 0 to 100: assigning 120 stores 100 through the
            // user maximum. With QualityMinLevel at 10, assigning -5 stores 10 through the user
            // minimum.
            set => Constrain(ref _quality, value, 
                QualityMinLevel, QualityMaxLevel, 0.0d, 100.00d, OnQualityChanged);
        }

        /// <summary>
        /// Constrain hands the clamped value to UpdateProperty, so arg2 is the stored value and
        /// never the unclamped one that was assigned.
        /// </summary>
        private void OnQualityChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.Quality = arg2;
            }
            NotifyOfPropertyChange(() => Quality);
        }

        /// <summary>
        /// Changing a level does not clamp Quality again. With Quality at 85 and a new maximum of
        /// 50, Quality stays 85 until it is next assigned.
        /// </summary>
        public double QualityMaxLevel
        {
            get => _qualityMaxLevel;
            set => UpdateProperty(ref _qualityMaxLevel, value, OnQualityMaxLevelChanged);
        }

        private void OnQualityMaxLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.QualityMaxLevel = arg2;
            }
            NotifyOfPropertyChange(() => QualityMaxLevel);
        }

        /// <summary>
        /// Nothing here keeps this value at or below QualityMaxLevel.
        /// </summary>
        public double QualityMinLevel
        {
            get => _qualityMinLevel;
            set => UpdateProperty(ref _qualityMinLevel, value, OnQualityMinLevelChanged);
        }

        private void OnQualityMinLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.QualityMinLevel = arg2;
            }
            NotifyOfPropertyChange(() => QualityMinLevel);
        }

        /// <summary>
        /// This value is stored and saved only. Nothing in this class rounds Quality to the step.
        /// </summary>
        public double QualityStep
        {
            get => _qualityStep;
            set => UpdateProperty(ref _qualityStep, value, OnQualityStepChanged);
        }

        private void OnQualityStepChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.QualityStep = arg2;
            }
            NotifyOfPropertyChange(() => QualityStep);
        }

        /// <summary>
        /// Stored and passed to the helper only. No Bitrate value in this class is clamped against
        /// this level.
        /// </summary>
        public double BitrateMaxLevel
        {
            get => _bitrateMaxLevel;
            set => UpdateProperty(ref _bitrateMaxLevel, value, OnBitrateMaxLevelChanged);
        }

        private void OnBitrateMaxLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.BitrateMaxLevel = arg2;
            }
            NotifyOfPropertyChange(() => BitrateMaxLevel);
        }

        public double BitrateMinLevel
        {
            get => _bitrateMinLevel;
            set => UpdateProperty(ref _bitrateMinLevel, value, OnBitrateMinLevelChanged);
        }

        private void OnBitrateMinLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.BitrateMinLevel = arg2;
            }
            NotifyOfPropertyChange(() => BitrateMinLevel);
        }

        /// <summary>
        /// The clamp uses FpsMinLevel and FpsMaxLevel at the time of assignment and then the fixed
        /// 1 to 240 range. With the defaults 1 and 30, assigning 60 stores 30 and assigning 0
        /// stores 1.
        /// </summary>
        public double Fps
        {
            get => _fps;
            set => Constrain(ref _fps, value, 
                FpsMinLevel, FpsMaxLevel, 1.0d, 240.00d, OnFpsChanged);
        }

        private void OnFpsChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.Fps = arg2;
            }
            NotifyOfPropertyChange(() => Fps);
        }

        /// <summary>
        /// Raising or lowering this limit leaves the current Fps as it is. Only the next Fps
        /// assignment applies the new limit.
        /// </summary>
        public double FpsMaxLevel
        {
            get => _fpsMaxLevel;
            set => UpdateProperty(ref _fpsMaxLevel, value, OnFpsMaxLevelChanged);
        }

        private void OnFpsMaxLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.FpsMaxLevel = arg2;
            }
            NotifyOfPropertyChange(() => FpsMaxLevel);
        }

        /// <summary>
        /// Nothing here keeps this value at or below FpsMaxLevel.
        /// </summary>
        public double FpsMinLevel
        {
            get => _fpsMinLevel;
            set => UpdateProperty(ref _fpsMinLevel, value, OnFpsMinLevelChanged);
        }

        private void OnFpsMinLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.FpsMinLevel = arg2;
            }
            NotifyOfPropertyChange(() => FpsMinLevel);
        }

        /// <summary>
        /// Like QualityStep, this value is saved but not applied to Fps anywhere in this class.
        /// </summary>
        public double FpsStep
        {
            get => _fpsStep;
            set => UpdateProperty(ref _fpsStep, value, OnFpsStepChanged);
        }

        private void OnFpsStepChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.FpsStep = arg2;
            }
            NotifyOfPropertyChange(() => FpsStep);
        }

        public bool ShowPreferredCodec
        {
            get => _showPreferredCodec;
            set => UpdateProperty(ref _showPreferredCodec, value, OnShowPreferredCodecChanged);
        }

        /// <summary>
        /// This value is only marked dirty; it is never copied to the helper, so it is not part of
        /// what SaveSettings writes.
        /// </summary>
        private void OnShowPreferredCodecChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
            }
            NotifyOfPropertyChange(() => ShowPreferredCodec);
        }

        /// <summary>
        /// Starts at H264, the same value as Defaults.Codec.
        /// </summary>
        public VideoCodec PreferredCodec
        {
            get => _preferredCodec;
            set => UpdateProperty(ref _preferredCodec, value, OnPreferredCodecChanged);
        }

        private void OnPreferredCodecChanged(VideoCodec arg1, VideoCodec arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.PreferredCodec = arg2;
            }
            NotifyOfPropertyChange(() => PreferredCodec);
        }

        /// <summary>
        /// Starts false in this object, while Defaults lists true for automatic discovery.
        /// </summary>
        public bool IsAutoDiscoveryEnabled
        {
            get => _isAutoDiscoveryEnabled;
            set => UpdateProperty(ref _isAutoDiscoveryEnabled, value, OnIsAutoDiscoveryEnabledChanged);
        }

        private void OnIsAutoDiscoveryEnabledChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.IsAutoDiscoveryEnabled = arg2;
            }
            NotifyOfPropertyChange(() => IsAutoDiscoveryEnabled);
        }

        public bool IsShowConnectDialogOnStartupEnabled
        {
            get => _isShowConnectDialogOnStartupEnabled;
            set => UpdateProperty(ref _isShowConnectDialogOnStartupEnabled, value, OnIsShowConnectDialogOnStartupEnabledChanged);
        }

        private void OnIsShowConnectDialogOnStartupEnabledChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.IsShowConnectDialogOnStartupEnabled = arg2;
            }
            NotifyOfPropertyChange(() => IsShowConnectDialogOnStartupEnabled);
        }

        public bool ShowResponseTime
        {
            get => _showResponseTime;
            set => UpdateProperty(ref _showResponseTime, value, OnShowResponseTimeChanged);
        }

        private void OnShowResponseTimeChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ShowResponseTime = arg2;
            }
            NotifyOfPropertyChange(() => ShowResponseTime);
        }

        /// <summary>
        /// A plain auto property. Setting it raises no notification, marks nothing dirty and copies
        /// nothing to the helper.
        /// </summary>
        public bool IsShowAgreementDialog { get; set; }

        public bool EnableUpdate
        {
            get => _enableUpdate;
            set => UpdateProperty(ref _enableUpdate, value, OnEnableUpdateChanged);
        }

        private void OnEnableUpdateChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EnableUpdate = arg2;
            }
            NotifyOfPropertyChange(() => EnableUpdate);
        }

        /// <summary>
        /// Starts false and is not read back from the helper anywhere in this class.
        /// </summary>
        public bool IsWcSupported
        {
            get => _isWcSupported;
            set => UpdateProperty(ref _isWcSupported, value, OnIsWCSupported);
        }

        /// <summary>
        /// Marked dirty but not copied to the helper, so saving does not store it.
        /// </summary>
        private void OnIsWCSupported(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
            }
            NotifyOfPropertyChange(() => IsWcSupported);
        }

        public bool IsGlobalizationSupported
        {
            get => _isGlobalizationSupported;
            set => UpdateProperty(ref _isGlobalizationSupported, value, OnIsGlobalizationSupportedChanged);
        }

        /// <summary>
        /// Marked dirty but not copied to the helper, so saving does not store it.
        /// </summary>
        private void OnIsGlobalizationSupportedChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
            }
            NotifyOfPropertyChange(() => IsGlobalizationSupported);
        }

        /// <summary>
        /// GetConfigCultureInfo does not read this property. It asks the helper for the configured
        /// culture instead.
        /// </summary>
        public string LocalCulture
        {
            get => _localCulture;
            set => UpdateProperty(ref _localCulture, value, OnLocalCultureChanged);
        }

        private void OnLocalCultureChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.LocalCulture = arg2;
            }

            NotifyOfPropertyChange(() => LocalCulture);
        }

        /// <summary>
        /// Starts at 3 from Defaults. No range check is applied, so any int, including zero or a
        /// negative number, is stored.
        /// </summary>
        public int MaxMonitorsSupported
        {
            get => _maxMonitorsSupported;
            set => UpdateProperty(ref _maxMonitorsSupported, value, OnMaxMonitorsSupportedChanged);
        }

        private void OnMaxMonitorsSupportedChanged(int arg1, int arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.MaxMonitorsSupported = arg2;
            }
            NotifyOfPropertyChange(() => MaxMonitorsSupported);
        }

        /// <summary>
        /// Also set by SaveExtendedDisplayPos, which then queues a save.
        /// </summary>
        public ExtendedDisplayPosition ExtendedDisplayPos
        {
            get => _extendedDisplayPos;
            set => UpdateProperty(ref _extendedDisplayPos, value, OnExtendedDisplayPosChanged);
        }

        private void OnExtendedDisplayPosChanged(ExtendedDisplayPosition arg1, ExtendedDisplayPosition arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ExtendedDisplayPos = arg2;
            }
            NotifyOfPropertyChange(() => ExtendedDisplayPos);
        }

        /// <summary>
        /// True when debug or verbose logging is enabled or the mode is Developer; the
        /// non-short-circuit | operator evaluates all three checks.
        /// </summary>
        public bool IsDebugMode =>
            Log.IsEnabled(MessageType.DEBUG) |
            Log.IsEnabled(MessageType.VERBOSE) |
            Mode == ModeType.Developer;

        /// <summary>
        /// Starts at VERBOSE. That alone does not make IsDebugMode true, since IsDebugMode asks Log
        /// rather than this property.
        /// </summary>
        public MessageType Logging
        {
            get => _logging;
            set => UpdateProperty(ref _logging, value, OnLoggingChanged);
        }

        private void OnLoggingChanged(MessageType arg1, MessageType arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.Logging = arg2;
            }
            NotifyOfPropertyChange(() => Logging);
        }

        public bool EnableCrashMonitor
        {
            get => _enableCrashMonitor;
            set => UpdateProperty(ref _enableCrashMonitor, value, OnEnableCrashMonitorChanged);
        }

        private void OnEnableCrashMonitorChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EnableCrashMonitor = arg2;
            }
            NotifyOfPropertyChange(() => EnableCrashMonitor);
        }

        /// <summary>
        /// Starts null. The Defaults entry is not used to seed it.
        /// </summary>
        public string CrashMonitorArgs
        {
            get => _crashMonitorArgs;
            set => UpdateProperty(ref _crashMonitorArgs, value, OnCrashMonitorArgsChanged);
        }

        private void OnCrashMonitorArgsChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.CrashMonitorArgs = arg2;
            }
            NotifyOfPropertyChange(() => CrashMonitorArgs);
        }

        public bool EnableSecurityPolicies
        {
            get => _enableSecurityPolicies;
            set => UpdateProperty(ref _enableSecurityPolicies, value, OnEnableSecurityPoliciesChanged);
        }

        private void OnEnableSecurityPoliciesChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EnableSecurityPolicies = arg2;
            }
            NotifyOfPropertyChange(() => EnableSecurityPolicies);
        }

        /// <summary>
        /// Stored and copied to the helper only. Nothing in this class applies the value to any
        /// network setting.
        /// </summary>
        public SecurityProtocolType SecurityProtocols
        {
            get => _securityProtocols;
            set => UpdateProperty(ref _securityProtocols, value, OnSecurityProtocolsChanged);
        }

        private void OnSecurityProtocolsChanged(SecurityProtocolType arg1, SecurityProtocolType arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.SecurityProtocols = arg2;
            }
            NotifyOfPropertyChange(() => SecurityProtocols);
        }

        /// <summary>
        /// No bounds are checked, so a zero or negative span is stored as given.
        /// </summary>
        public TimeSpan DiscoverScanTime
        {
            get => _discoverScanTime;
            set => UpdateProperty(ref _discoverScanTime, value, OnDiscoverScanTimeChanged);
        }

        private void OnDiscoverScanTimeChanged(TimeSpan arg1, TimeSpan arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.DiscoverScanTime = arg2;
            }
            NotifyOfPropertyChange(() => DiscoverScanTime);
        }

        /// <summary>
        /// This field and the retry field come from Defaults, while the encryption and border fields below use
        /// literal values that match their Defaults entries.
        /// </summary>
        private TimeSpan _discoverScanTime = Defaults.DiscoverScanTime;

        /// <summary>
        /// Starts at 2 from Defaults. Any int is accepted.
        /// </summary>
        public int DiscoverRetry
        {
            get => _discoverRetry;
            set => UpdateProperty(ref _discoverRetry, value, OnDiscoverRetryChanged);
        }

        private void OnDiscoverRetryChanged(int arg1, int arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.DiscoverRetry = arg2;
            }
            NotifyOfPropertyChange(() => DiscoverRetry);
        }

        private int _discoverRetry = Defaults.DiscoverRetry;

        public bool EncryptProbeRequest
        {
            get => _encryptProbeRequest;
            set => UpdateProperty(ref _encryptProbeRequest, value, OnEncryptProbeRequestChanged);
        }

        private void OnEncryptProbeRequestChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EncryptProbeRequest = arg2;
            }
            NotifyOfPropertyChange(() => EncryptProbeRequest);
        }

        public bool EncryptMessageChannel
        {
            get => _encryptMessageChannel;
            set => UpdateProperty(ref _encryptMessageChannel, value, OnEncryptMessageChannelChanged);
        }

        private void OnEncryptMessageChannelChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.EncryptMessageChannel = arg2;
            }
            NotifyOfPropertyChange(() => EncryptMessageChannel);
        }

        public bool ValidateTrustedCertificate
        {
            get => _validateTrustedCertificate;
            set => UpdateProperty(ref _validateTrustedCertificate, value, OnValidateTrustedCertificateChanged);
        }

        private void OnValidateTrustedCertificateChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ValidateTrustedCertificate = arg2;
            }
            NotifyOfPropertyChange(() => ValidateTrustedCertificate);
        }

        /// <summary>
        /// These flags are stored and copied to the helper only. Nothing in this class reads them
        /// to change its own behaviour.
        /// </summary>
        private bool _encryptProbeRequest;
        private bool _encryptMessageChannel = true;
        private bool _validateTrustedCertificate;

        public bool ShowOutlineBorder
        {
            get => _showOutlineBorder;
            set => UpdateProperty(ref _showOutlineBorder, value, OnShowOutlineBorderChanged);
        }

        private void OnShowOutlineBorderChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.ShowOutlineBorder = arg2;
            }
            NotifyOfPropertyChange(() => ShowOutlineBorder);
        }

        private bool _showOutlineBorder = true;

        /// <summary>
        /// This flag is separate from IsShowAgreementDialog. Only this one marks IsDirty and
        /// reaches the helper when it changes.
        /// </summary>
        public bool IsShowAgreementOnStartupEnabled
        {
            get => _isShowAgreementOnStartupEnabled;
            set => UpdateProperty(ref _isShowAgreementOnStartupEnabled, value, OnIsShowAgreementOnStartupEnabledChanged);
        }
        
        private void OnIsShowAgreementOnStartupEnabledChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.IsShowAgreementOnStartupEnabled = arg2;
            }
            NotifyOfPropertyChange(() => IsShowAgreementOnStartupEnabled);
        }
        private bool _isShowAgreementOnStartupEnabled;


        /// <summary>
        /// The tracer flags and rates below are gathered into RuntimeSettings each time that
        /// property is read.
        /// </summary>
        public bool GstTracing
        {
            get => _gstTracing;
            set => UpdateProperty(ref _gstTracing, value, OnGstTracingChanged);
        }

        private void OnGstTracingChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstTracing = arg2;
            }
            NotifyOfPropertyChange(() => GstTracing);
        }

        public bool GstTraceLogging
        {
            get => _gstTraceLogging;
            set => UpdateProperty(ref _gstTraceLogging, value, OnGstTraceLoggingChanged);
        }

        private void OnGstTraceLoggingChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstTraceLogging = arg2;
            }
            NotifyOfPropertyChange(() => GstTraceLogging);
        }

        public bool GstPipelineDiagram
        {
            get => _gstPipelineDiagram;
            set => UpdateProperty(ref _gstPipelineDiagram, value, OnGstTracePipelineDiagramChanged);
        }

        private void OnGstTracePipelineDiagramChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstPipelineDiagram = arg2;
            }
            NotifyOfPropertyChange(() => GstPipelineDiagram);
        }

        public bool GstFramerateTracer
        {
            get => _gstFramerateTracer;
            set => UpdateProperty(ref _gstFramerateTracer, value, OnGstFramerateTracerChanged);
        }

        private void OnGstFramerateTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstFramerateTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstFramerateTracer);
        }

        /// <summary>
        /// No clamp is applied, so a rate outside the minimum and maximum levels below is stored as
        /// given.
        /// </summary>
        public double GstFramerateTracerRate
        {
            get => _gstFramerateTracerRate;
            set => UpdateProperty(ref _gstFramerateTracerRate, value, OnGstFramerateTracerRateChanged);
        }

        private void OnGstFramerateTracerRateChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstFramerateTracerRate = arg2;
            }
            NotifyOfPropertyChange(() => GstFramerateTracerRate);
        }

        public double GstFramerateTracerRateMaxLevel
        {
            get => _gstFramerateTracerRateMaxLevel;
            set => UpdateProperty(ref _gstFramerateTracerRateMaxLevel, value, OnGstFramerateTracerRateMaxLevelChanged);
        }

        private void OnGstFramerateTracerRateMaxLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstFramerateTracerRateMaxLevel = arg2;
            }
            NotifyOfPropertyChange(() => GstFramerateTracerRateMaxLevel);
        }

        public double GstFramerateTracerRateMinLevel
        {
            get => _gstFramerateTracerRateMinLevel;
            set => UpdateProperty(ref _gstFramerateTracerRateMinLevel, value, OnGstFramerateTracerRateMinLevelChanged);
        }

        private void OnGstFramerateTracerRateMinLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstFramerateTracerRateMinLevel = arg2;
            }
            NotifyOfPropertyChange(() => GstFramerateTracerRateMinLevel);
        }

        /// <summary>
        /// This value is saved through the helper but is not part of RuntimeSettings.
        /// </summary>
        public double GstFramerateTracerRateStep
        {
            get => _gstFramerateTracerRateStep;
            set => UpdateProperty(ref _gstFramerateTracerRateStep, value, OnGstFramerateTracerRateStepChanged);
        }

        private void OnGstFramerateTracerRateStepChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstFramerateTracerRateStep = arg2;
            }
            NotifyOfPropertyChange(() => GstFramerateTracerRateStep);
        }

        public bool GstBitrateTracer
        {
            get => _gstBitrateTracer;
            set => UpdateProperty(ref _gstBitrateTracer, value, OnGstBitrateTracerChanged);
        }

        private void OnGstBitrateTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBitrateTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstBitrateTracer);
        }

        /// <summary>
        /// Like the frame rate tracer rate, this value is stored without checking it against its
        /// levels.
        /// </summary>
        public double GstBitrateTracerRate
        {
            get => _gstBitrateTracerRate;
            set => UpdateProperty(ref _gstBitrateTracerRate, value, OnGstBitrateTracerRateChanged);
        }

        private void OnGstBitrateTracerRateChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBitrateTracerRate = arg2;
            }
            NotifyOfPropertyChange(() => GstBitrateTracerRate);
        }

        public double GstBitrateTracerRateMaxLevel
        {
            get => _gstBitrateTracerRateMaxLevel;
            set => UpdateProperty(ref _gstBitrateTracerRateMaxLevel, value, OnGstBitrateTracerRateMaxLevelChanged);
        }

        private void OnGstBitrateTracerRateMaxLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBitrateTracerRateMaxLevel = arg2;
            }
            NotifyOfPropertyChange(() => GstBitrateTracerRateMaxLevel);
        }

        public double GstBitrateTracerRateMinLevel
        {
            get => _gstBitrateTracerRateMinLevel;
            set => UpdateProperty(ref _gstBitrateTracerRateMinLevel, value, OnGstBitrateTracerRateMinLevelChanged);
        }

        private void OnGstBitrateTracerRateMinLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBitrateTracerRateMinLevel = arg2;
            }
            NotifyOfPropertyChange(() => GstBitrateTracerRateMinLevel);
        }

        public double GstBitrateTracerRateStep
        {
            get => _gstBitrateTracerRateStep;
            set => UpdateProperty(ref _gstBitrateTracerRateStep, value, OnGstBitrateTracerRateStepLevelChanged);
        }

        private void OnGstBitrateTracerRateStepLevelChanged(double arg1, double arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBitrateTracerRateStep = arg2;
            }
            NotifyOfPropertyChange(() => GstBitrateTracerRateStep);
        }

        public bool GstInterlatencyTracer
        {
            get => _gstInterlatencyTracer;
            set => UpdateProperty(ref _gstInterlatencyTracer, value, OnGstInterlatencyTracerChanged);
        }

        private void OnGstInterlatencyTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstInterlatencyTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstInterlatencyTracer);
        }

        public bool GstProctimeTracer
        {
            get => _gstProctimeTracer;
            set => UpdateProperty(ref _gstProctimeTracer, value, OnGstProctimeTracerChanged);
        }

        private void OnGstProctimeTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstProcTimeTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstProctimeTracer);
        }

        public bool GstScheduleTimeTracer
        {
            get => _gstScheduleTimeTracer;
            set => UpdateProperty(ref _gstScheduleTimeTracer, value, OnGstScheduletimeTracerChanged);
        }

        private void OnGstScheduletimeTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstScheduleTimeTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstScheduleTimeTracer);
        }

        public bool GstQueueLevelTracer
        {
            get => _gstQueueLevelTracer;
            set => UpdateProperty(ref _gstQueueLevelTracer, value, OnGstQueueLevelTracerChanged);
        }

        private void OnGstQueueLevelTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstQueueLevelTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstQueueLevelTracer);
        }

        public bool GstBufferTracer
        {
            get => _gstBufferTracer;
            set => UpdateProperty(ref _gstBufferTracer, value, OnGstBufferTracerChanged);
        }

        private void OnGstBufferTracerChanged(bool arg1, bool arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.GstBufferTracer = arg2;
            }
            NotifyOfPropertyChange(() => GstBufferTracer);
        }

        /// <summary>
        /// Starts null until a value is assigned.
        /// </summary>
        public string DefaultDisplay
        {
            get => _defaultDisplay;
            set => UpdateProperty(ref _defaultDisplay, value, OnDefaultDisplayChanged);
        }

        private void OnDefaultDisplayChanged(string arg1, string arg2)
        {
            if (!IsReloading)
            {
                IsDirty = true;
                SettingsHelper.DefaultDisplay = arg2;
            }
            NotifyOfPropertyChange(() => DefaultDisplay);
        }

        /// <summary>
        /// When value is true, other is cleared first, so the two flags are never both true after
        /// this call; a false value leaves other alone.
        /// </summary>
        private void Interlock(ref bool property, bool value, ref bool other, string name, string otherName)
        {
            if (value)
            {
                // These calls pass no change callback, so IsDirty and the helper are untouched.
                // For example, with property false, other true and value true, other becomes false
                // first and then property becomes true.
                UpdateProperty(ref other, false, otherName);
            }

            UpdateProperty(ref property, value, name);
        }

        /// <summary>
        /// The checks run in a fixed order: user max, user min, hard upper, hard lower. The hard
        /// bounds therefore override min and max. For example, min 5, max 3 and value 4 give 5.
        /// </summary>
        private void Constrain(ref double property, double value, double min, double max,
            double lowerBound, double upperBound, Action<double, double> onChangedCallback)
        {
            // When min is greater than max, the min check runs last and its value is kept.
            if (value > max)
            {
                value = max;
            }

            if (value < min)
            {
                value = min;
            }

            // The fixed bounds come after the user range. Example: min -10, max 50, value -3,
            // bounds 0 to 100. The user checks keep -3, and the lower bound then raises it to 0.
            if (value > upperBound)
            {
                value = upperBound;
            }

            if (value < lowerBound)
            {
                value = lowerBound;
            }

            // A NaN value fails every comparison above and reaches UpdateProperty unchanged.
            UpdateProperty(ref property, value, onChangedCallback);
        }

        public FlowDirection GetFlowDirection()
        {
            // Throws if CurrentCultureInfo was never set; GetConfigCultureInfo sets it on most of
            // its paths.
            var isRightToLeft = CurrentCultureInfo.TextInfo.IsRightToLeft;
            return isRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Quality is copied before its min and max levels, so it is clamped against this object's
        /// current range and not the range of other.
        /// </summary>
        public void Populate(Settings other)
        {
            if (other == null)
            {
                return;
            }

            // Each assignment goes through a public setter. Outside a reload, every value that
            // changes marks IsDirty and is pushed to the helper, and the next Save writes all of
            // them.
            Mode = other.Mode;
            InputPath = other.InputPath;
            RestoreLocalSpeaker = other.RestoreLocalSpeaker;
            AutoUpdate = other.AutoUpdate;
            ForceFullUpdate = other.ForceFullUpdate;
            EnableVirtualSpeaker = other.EnableVirtualSpeaker;
            EnableVirtualDisplay = other.EnableVirtualDisplay;
            IsRealtime = other.IsRealtime;
            UserLockedOption = other.UserLockedOption;

            // Copying a Quality that lies outside this object's current range stores the clamped
            // value, not the value of other.
            Quality = other.Quality;
            QualityMaxLevel = other.QualityMaxLevel;
            QualityMinLevel = other.QualityMinLevel;
            QualityStep = other.QualityStep;

            // Fps is copied after its levels, so, unlike Quality, it is clamped against the range
            // just taken from other. Example: this max is 30, and other has max 60 and Fps 50. The
            // max becomes 60 first, so Fps keeps 50.
            FpsMaxLevel = other.FpsMaxLevel;
            FpsMinLevel = other.FpsMinLevel;
            Fps = other.Fps;
            FpsStep = other.FpsStep;

            BitrateMaxLevel = other.BitrateMaxLevel;
            BitrateMinLevel = other.BitrateMinLevel;

            // A changed path also sets the flag that makes the next Write store it in its own
            // section.
            RoomListPath = other.RoomListPath;
            UpdatePath = other.UpdatePath;

            PreferredCodec = other.PreferredCodec;
            ShowPreferredCodec = other.ShowPreferredCodec;
            IsAutoDiscoveryEnabled = other.IsAutoDiscoveryEnabled;
            IsShowConnectDialogOnStartupEnabled = other.IsShowConnectDialogOnStartupEnabled;
            ShowResponseTime = other.ShowResponseTime;
            Logging = other.Logging;
            EnableCrashMonitor = other.EnableCrashMonitor;
            CrashMonitorArgs = other.CrashMonitorArgs;
            EnableSecurityPolicies = other.EnableSecurityPolicies;
            SecurityProtocols = other.SecurityProtocols;
            MaxMonitorsSupported = other.MaxMonitorsSupported;
            ExtendedDisplayPos = other.ExtendedDisplayPos;
            DiscoverScanTime = other.DiscoverScanTime;
            DiscoverRetry = other.DiscoverRetry;
            EncryptProbeRequest = other.EncryptProbeRequest;
            EncryptMessageChannel = other.EncryptMessageChannel;
            ValidateTrustedCertificate = other.ValidateTrustedCertificate;
            ShowOutlineBorder = other.ShowOutlineBorder;
            // IsShowAgreementDialog is a plain property, so copying it marks nothing dirty.
            IsShowAgreementDialog = other.IsShowAgreementDialog;
            // If other's UserName is empty while this one holds text, the setter puts the text
            // back, so the copy keeps its own name.
            UserName = other.UserName;
            SessionDelegationOption = other.SessionDelegationOption;
            InitialInstallSetupVal = other.InitialInstallSetupVal;
            LocalCulture = other.LocalCulture;
            DefaultDisplay = other.DefaultDisplay;
            IsForceCrestronAudioDriverEnabled = other.IsForceCrestronAudioDriverEnabled;
            IsKeyboardShortcutsEnabled = other.IsKeyboardShortcutsEnabled;
            IsShowAgreementOnStartupEnabled = other.IsShowAgreementOnStartupEnabled;
            IsGlobalizationSupported = other.IsGlobalizationSupported;
            GstTracing = other.GstTracing;
            GstTraceLogging = other.GstTraceLogging;
            GstPipelineDiagram = other.GstPipelineDiagram;
            GstFramerateTracer = other.GstFramerateTracer;
            GstFramerateTracerRate = other.GstFramerateTracerRate;
            GstFramerateTracerRateMaxLevel = other.GstFramerateTracerRateMaxLevel;
            GstFramerateTracerRateMinLevel = other.GstFramerateTracerRateMinLevel;
            GstFramerateTracerRateStep = other.GstFramerateTracerRateStep;
            GstBitrateTracer = other.GstBitrateTracer;
            GstBitrateTracerRate = other.GstBitrateTracerRate;
            GstBitrateTracerRateMaxLevel = other.GstBitrateTracerRateMaxLevel;
            GstBitrateTracerRateMinLevel = other.GstBitrateTracerRateMinLevel;
            GstBitrateTracerRateStep = other.GstBitrateTracerRateStep;
            GstInterlatencyTracer = other.GstInterlatencyTracer;
            GstProctimeTracer = other.GstProctimeTracer;
            GstScheduleTimeTracer = other.GstScheduleTimeTracer;
            GstQueueLevelTracer = other.GstQueueLevelTracer;
            GstBufferTracer = other.GstBufferTracer;
        }

        public string GetSetupAppIpAddress()
        {
            try
            {
                // The name kept under this key must end in an underscore, the address text, then
                // an extension. Anything else leads to an empty result below.
                var setupFileName = SettingsHelper.GetSetting(SettingsHelper.ApplicationSection, "setup.file.name", string.Empty);
                if (string.IsNullOrWhiteSpace(setupFileName))
                {
                    return string.Empty;
                }
                var name = Path.GetFileName(setupFileName);
                if (name.LastIndexOf('_') < 0)
                {
                    return string.Empty;
                }
                // Example: a file name Setup_1.2.3.4.exe leaves 1.2.3.4.exe here, and cutting at
                // the last dot leaves 1.2.3.4.
                name = name.Substring(name.LastIndexOf('_') + 1);
                // Keeps the text after the last underscore up to its last dot; with no dot left,
                // LastIndexOf returns -1 and Substring throws, which the catch below turns into an
                // empty result.
                var address = name.Substring(0, name.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase)).Trim();
                // A name such as Setup_.1.2.3.4.exe would otherwise leave a leading dot in front
                // of the address text, so it is stripped here.
                if (address.StartsWith("."))
                {
                    address = address.Substring(1);
                }
                if (string.IsNullOrWhiteSpace(address))
                {
                    return string.Empty;
                }
                var ipAddress = GetIpV4Address(address);
                // The setup file name is cleared only after a candidate address was extracted, so
                // the address is read from it once; an early return above leaves the name in
                // place.
                SettingsHelper.Set(SettingsHelper.ApplicationSection, "setup.file.name", string.Empty);
                // The value from GetIpV4Address is returned unchanged, so it can be null or empty
                // even though the setup file name has already been cleared.
                return ipAddress;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "Settings.GetSetupAppIpAddress  EXCEPTION  {0}", ex);
            }
            return string.Empty;
        }

        private static string GetIpV4Address(string address)
        {
            try
            {
                // Whitespace alone gives null before any pattern is tried.
                if (string.IsNullOrWhiteSpace(address))
                {
                    return null;
                }
                // The decimal forms are tried before the hex form, and the first pattern that
                // matches supplies the text that is parsed.
                if (!IsIpAddressOctalOrDecimalFormat(address, out var ipAddress) &&
                    !IsIpAddressHexFormat(address, out ipAddress))
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(ipAddress))
                {
                    return null;
                }
                // IPAddress.TryParse also accepts IPv6 text, which is why the address family is
                // checked next.
                if (!IPAddress.TryParse(ipAddress, out IPAddress v4))
                {
                    return null;
                }
                // An address that parses but is not IPv4 yields an empty string, while every other
                // rejection in this method yields null; callers reading the result should treat
                // both as "no address".
                return v4.AddressFamily != AddressFamily.InterNetwork ? string.Empty : v4.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "Settings.GetIpV4Address  EXCEPTION  {0}", ex);
            }
            return null;
        }

        /// <summary>
        /// On success, ipAddress holds only the matched prefix. When neither pattern matches,
        /// IsIpAddressFormat leaves it empty.
        /// </summary>
        private static bool IsIpAddressOctalOrDecimalFormat(string address, out string ipAddress)
        {
            // The dots are unescaped, so each matches any character, and the patterns are anchored
            // only at the start, so Match.Value is just the matching prefix and trailing text is
            // dropped before IPAddress.TryParse sees it.
            if (IsIpAddressFormat(address, @"^0\d{3}.0\d{3}.0\d{3}.0\d{3}", out ipAddress))
            {
                return true;
            }
            // This looser decimal pattern runs only when the four-digit, zero-led form did not
            // match.
            return IsIpAddressFormat(address, @"^\d+.\d+.\d+.\d{1,3}", out ipAddress);
        }

        /// <summary>
        /// The matched text goes to IPAddress.TryParse unchanged. Whether that parser accepts the
        /// hex parts decides the outcome.
        /// </summary>
        private static bool IsIpAddressHexFormat(string address, out string ipAddress)
        {
            // Each group must be exactly two hex digits after "0x" or "X"; the prefix match is
            // case-sensitive, so "0X" is not accepted.
            return IsIpAddressFormat(address, @"^(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}", out ipAddress);
        }

        /// <summary>
        /// Returns true only for a successful, non-blank match. Any exception from Regex.Match,
        /// such as for a null address, is logged, leaves ipAddress empty and gives false.
        /// </summary>
        private static bool IsIpAddressFormat(string address, string expression, out string ipAddress)
        {
            ipAddress = string.Empty;
            try
            {
                var match = Regex.Match(address, expression);
                if (!match.Success)
                {
                    return false;
                }
                ipAddress = match.Value;
                return !string.IsNullOrWhiteSpace(ipAddress);
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "Settings.IsIpAddressFormat  EXCEPTION  {0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Gets the Room List Path
        /// </summary>
        /// <returns>the room list path</returns>
        public string GetRoomListPath()
        {
            // Reads the stored setting directly and not the RoomListPath property, so an unsaved
            // change is not seen here.
            return SettingsHelper.GetSetting(SettingsHelper.CrestronSection, "XMLPath", string.Empty);
        }

        /// <summary>
        /// Gets the Update Path
        /// </summary>
        /// <returns>the update path</returns>
        public static string GetUpdatePath()
        {
            // Static. The role-based default is recomputed from the helper's static mode on each
            // call and handed to the helper with the request.
            return SettingsHelper.GetUpdatePath(DefaultUpdatePath);
        }

        /// <summary>
        /// Gets locale set in config
        /// </summary>
        /// <returns>the locale set in config</returns>
        public string GetConfigLocalCulture()
        {
            // A thin pass-through. GetConfigCultureInfo builds a CultureInfo from this value.
            return SettingsHelper.GetConfigLocalCulture();
        }

        /// <summary>
        /// Gets Config CultureInfo
        /// </summary>
        /// <returns>Config CultureInfo</returns>
        public CultureInfo GetConfigCultureInfo()
        {
            // The UI culture of the calling thread serves both as the comparison point and as the
            // fallback result.
            var cultureInfo = CultureInfo.CurrentUICulture;
            // Throws if the configured culture name is not a known culture; the caller has to
            // handle that.
            var userCulture = new CultureInfo(GetConfigLocalCulture());

            // The configured culture is kept without checking resources when it is already the UI
            // culture.
            if (cultureInfo.Name == userCulture.Name)
            {
                CurrentCultureInfo = userCulture;
                return userCulture;
            }

            // This is a second guard against a culture that is not in the installed list; in that
            // case the UI culture is returned and CurrentCultureInfo is left unchanged.
            if (!CultureInfo.GetCultures(CultureTypes.AllCultures).Contains(userCulture))
            {
                return cultureInfo;
            }

            // Looks up the application's own string resources. GetResourceSet with
            // createIfNotExists set loads the set for the culture if it exists.
            var rm = new ResourceManager(typeof(Properties.Resources));
            // The configured culture is used only if resources exist for that exact culture; with
            // tryParents false, neutral-culture resources are not used as a fallback.
            CurrentCultureInfo = rm.GetResourceSet(userCulture, true, false) == null ? cultureInfo : userCulture;

            // Example: the UI culture is en-US and the config holds fr-FR. If resources exist for
            // fr-FR exactly, fr-FR is stored and returned. Otherwise en-US is stored and returned.
            return CurrentCultureInfo;
        }

        /// <summary>
        /// Builds a new object from the current tracer settings on each read, so later changes to
        /// the settings do not alter an object already handed out.
        /// </summary>
        public Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings RuntimeSettings => 
            new Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings
            {
                Tracing = GstTracing,
                Logging = GstTraceLogging,
                PipelineDiagram = GstPipelineDiagram,
                Framerate = GstFramerateTracer,
                FramerateRate = GstFramerateTracerRate,
                Bitrate = GstBitrateTracer,
                BitrateRate = GstBitrateTracerRate,
                Interlatency = GstInterlatencyTracer,
                Proctime = GstProctimeTracer,
                Scheduletime = GstScheduleTimeTracer,
                Queuelevel = GstQueueLevelTracer,
                Buffer = GstBufferTracer
            };

        /// <summary>
        /// Set by the change callbacks outside a reload and cleared by Write only after
        /// SaveSettings returns.
        /// </summary>
        internal bool IsDirty { get; set; }

        /// <summary>
        /// The value is saved in the background; a value equal to the current one marks nothing
        /// dirty, so Write stores nothing.
        /// </summary>
        public void SaveSessionDelegationOption(int delegationOption)
        {
            // The setter copies the value to the helper and marks it dirty only when it differs,
            // so the queued Write finds something to save.
            SessionDelegationOption = delegationOption;
            Save();
        }

        public void SaveUserName(string userName)
        {
            // The name's callback marks IsDirty even during a reload, so this Write always saves
            // when the name changed.
            PersistentUserName = userName;
            Save();
        }

        public void SaveAgreement(bool agree)
        {
            // Because IsShowAgreementDialog marks nothing dirty, the queued Write calls
            // SaveSettings only if some other change is pending.
            IsShowAgreementDialog = agree;
            Save();
        }

        public void SaveInitialInstallSetupVal(string newVal)
        {
            // Goes through the normal callback, so the value reaches the helper only when it
            // changed and no reload is running.
            InitialInstallSetupVal = newVal;
            Save();
        }

        public void SaveExtendedDisplayPos(ExtendedDisplayPosition extendedPosition)
        {
            ExtendedDisplayPos = extendedPosition;
            Save();
        }
        /// <summary>
        /// Persists the settings.
        /// </summary>
        public void Save()
        {
            // Writes and reloads share one queue, so they run one at a time in the order they were
            // asked for and never overlap.
            _work.Queue(new Action(Write));
        }

        /// <summary>
        /// Logs through the presentation logging utility and not through Log like the rest of this
        /// class.
        /// </summary>
        public void Shutdown()
        {
            Crestron.Zalbera.Presentation.Core.Utilities.Logging.WriteToLog(MessageType.INFO, DateTime.Now, Tag, "Settings.Shutdown");
            // After Shutdown the watcher raises no more events, but it is not disposed and a Save
            // can still be queued.
            if (_monitor != null)
            {
                _monitor.EnableRaisingEvents = false;
                _monitor.Changed -= OnConfigChanged;
            }
        }

        /// <summary>
        /// The watcher can raise Changed several times for one write to the file. Each event queues
        /// its own Reload.
        /// </summary>
        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            // Changes to any file other than the config file are ignored, whatever the watcher's
            // filter lets through.
            if (string.IsNullOrWhiteSpace(e.Name) ||
                !e.Name.Equals(SettingsHelper.ZalberaConfigName, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // The reload runs on the settings queue and not on the watcher's thread, so it cannot
            // run alongside a Write.
            _work.Queue(new Action(Reload));
        }

        /// <summary>
        /// Runs on the settings queue, never on the caller's thread.
        /// </summary>
        private void Write()
        {
            try
            {
                // Ensure there is no configuration change to feedback into settings.
                _monitor.EnableRaisingEvents = false;

                // The room list path is written straight to its own section and does not wait for
                // IsDirty, so it is stored even when the check below returns early.
                if (_roomListPathChanged)
                {
                    // Stored under the same section and key that GetRoomListPath reads.
                    SettingsHelper.Set(SettingsHelper.CrestronSection, "XMLPath", RoomListPath);
                    _roomListPathChanged = false;
                }
                // Only a change made outside a reload sets IsDirty, so a Write queued after a pure
                // reload saves nothing.
                if (!IsDirty)
                {
                    return;
                }
                
                // If SaveSettings throws, IsDirty stays true, so the next queued Write tries
                // again.
                SettingsHelper.SaveSettings();
                IsDirty = false;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "Settings.Write  EXCEPTION  {0}", ex);
            }
            finally
            {
                // Watching is turned back on on every path, including the early return when
                // nothing is dirty and after a failed save.
                _monitor.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// The helper fills this object from the config. The constructor calls this directly, and
        /// file changes call it through the queue.
        /// </summary>
        internal void Reload()
        {
            SettingsHelper.Reload(this);
        }
    }
}
