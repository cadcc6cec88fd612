/*
 * Holds the application's editable settings for a settings dialog and moves them between the
 * settings store and the view. Each bound property reads and writes one shared Settings object,
 * _current, whose change events are passed on as property notifications, including for the derived
 * text shown beside each value. Reload copies every value from the static SettingsHelper into
 * _current and snapshots it into _saved. Ok queues Write, which pushes only the fields that differ
 * from that snapshot and saves once; Cancel queues Reset back to the snapshot. Initialize must run
 * first: it creates the static queue that runs Reload, Write and Reset, and a file watcher that
 * queues Reload when the config file changes. Static helpers also resolve the UI culture, the
 * update path (including one from a DNS TXT record) and an IPv4 address taken from a setup file
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using CSharp.Toolkit.Common;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;
using Caliburn.Micro.Toolkit.ComponentModel;
using zalbera.app.configs;
using zalbera.dialogs.confirm;
using zalbera.services.definitions;
using zalbera.utilities;
using zalbera.utilities.controls;
using Caliburn.Micro;

namespace zalbera.app
{
    /// <summary>
    /// Exported for MEF composition. It takes part in the confirm dialog through the base class's
    /// Ok, Cancel and IsOkEnabled overrides below.
    /// </summary>
    [Export]
    public class SettingsViewModel : ConfirmContentViewModel
    {
        /// <summary>
        /// Passed to every log call here so the entries can be told apart.
        /// </summary>
        private const string Tag = "settings";

        #region [DATA MEMBERS]

        /// <summary>
        /// One converter shared by all instances. The values passed here hold only until
        /// UpdateBitrateConverter calls UpdateRanges with the loaded quality and bitrate bounds.
        /// </summary>
        public static readonly BitrateConverter BitrateConverter = new BitrateConverter(0, 100, 250, 8500);

        private const string BaseUpdatePath = "https://updates.example/blob/packages/win";

        /// <summary>
        /// Section names shared by the INI reads and writes in this class. The first holds the room
        /// list path and, through GetSettingsPath, also names a folder. The second holds the log
        /// counters and the setup file name.
        /// </summary>
        public const string CrestronSection = "Crestron";
        public const string ApplicationSection = "application";

        /// <summary>
        /// Builds the default update folder from the base path plus a channel name chosen by the
        /// stored mode, ending with a slash. Developer, Alpha, Beta and QE each get their own
        /// folder. Every other mode, Released included, falls to the default branch and keeps
        /// "released". For example, Beta mode yields the base path followed by "/beta/".
        /// </summary>
        private static string DefaultUpdatePath
        {
            get
            {
                var update = "released";
                switch (SettingsHelper.Mode)
                {
                    case Settings.ModeType.Developer:
                        update = "developer";
                        break;
                    case Settings.ModeType.Alpha:
                        update = "alpha";
                        break;
                    case Settings.ModeType.Beta:
                        update = "beta";
                        break;
                    case Settings.ModeType.QE:
                        update = "qe";
                        break;
                    default:
                        break;
                }
                var path = string.Format("{0}/{1}/", BaseUpdatePath, update);
                return path;
            }
        }

        private const string ZalberaConfigNameIni = "config.ini";
        private const string ZalberaConfigNameXml = "config.xml";
        /// <summary>
        /// DnsTxtRecord appends the machine's domain name to this prefix to form the DNS name it
        /// queries. DnsTxtAttributeUpdatePath is the TXT key whose value it looks for.
        /// </summary>
        private const string ZalbeRaUpdateService = "_crestron_zalbera.";
        public const string DnsTxtAttributeUpdatePath = "update_path_win";

        /// <summary>
        /// The static constructor sets this to the XML name, so it is the XML file, not the INI
        /// file, that the watcher reacts to and that UserConfigPath and SystemWideConfigPath point
        /// at.
        /// </summary>
        private static string ZalberaConfigName { get; set; }

        #endregion // DATA MEMBERS


        #region [LABELS]

        /// <summary>
        /// Each label reads its text from the resources on every access instead of storing it.
        /// </summary>
        public string AutoUpdateLabel                           { get { return Properties.Resources.settings_auto_update; } }
        public string AutoDiscoveryLabel                        { get { return Properties.Resources.settings_auto_discovery; } }
        public string UserLockScreenLabel                       { get { return Properties.Resources.settings_when_user_locks_the_screen; } }
        public string ShowConnectionDialogLabel                 { get { return Properties.Resources.settings_show_connection_dialog_on_startup; } }
        public string VideoCodecLabel                           { get { return Properties.Resources.settings_video_codec; } }
        public string LatencyModeLabel                          { get { return Properties.Resources.settings_latency_mode; } }
        public string QualityLabel                              { get { return Properties.Resources.settings_quality; } }
        public string BitrateLabel                              { get { return Properties.Resources.settings_bitrate; } }
        public string MaxFpsLabel                               { get { return Properties.Resources.settings_max_fps; } }
        public string LanguageSelectLabel                       { get { return Properties.Resources.settings_language_select_label; } }
        public string EncryptProbeRequestLabel                  { get { return Properties.Resources.settings_encrypt_probe_request_label; } }
        public string EncryptMessageChannelLabel                { get { return Properties.Resources.settings_encrypt_message_channel_label; } }
        public string ValidateTrustedCertificateLabel           { get { return Properties.Resources.settings_validate_certificate; } }

        #endregion // LABELS


        #region [SETTINGS I/O]

        /// <summary>
        /// Set once by the static constructor to the per-user application-data folder with the two
        /// subfolders appended. The folder is created if it is missing.
        /// </summary>
        public static string UserSettingsPath { get; private set; }

        public static string SystemWideSettingsPath { get; private set; }

        /// <summary>
        /// INI stores on config.ini in the user folder and the machine-wide folder. GetSetting
        /// passes the machine-wide value as the fallback for the user read, so a user value
        /// overrides the machine-wide one.
        /// </summary>
        public static readonly ConfigSettings UserSettingsIni;
        public static readonly ConfigSettings SystemWideSettingsIni;

        /// <summary>
        /// Joins the user folder with ZalberaConfigName, so it points at the XML config rather than
        /// the INI file.
        /// </summary>
        public static string UserConfigPath
        {
            get { return System.IO.Path.Combine(UserSettingsPath, ZalberaConfigName); }
        }

        public static string SystemWideConfigPath
        {
            get { return System.IO.Path.Combine(SystemWideSettingsPath, ZalberaConfigName); }
        }

        /// <summary>
        /// Appends the two subfolder names to the given root and creates the directory.
        /// Directory.CreateDirectory does nothing when the directory already exists, so repeated
        /// starts just get back the existing path.
        /// </summary>
        private static string GetSettingsPath(string path)
        {
            var configPath = System.IO.Path.Combine(System.IO.Path.Combine(path, CrestronSection), "ZalbeRa");
            Directory.CreateDirectory(configPath);
            return configPath;
        }

        /// <summary>
        /// Read from the user INI on every access, with 5 when the key is missing. CurrentLog uses
        /// the same section and writes straight to the file, outside the Ok/Cancel flow and the
        /// dirty check.
        /// </summary>
        public static int MaxLogs { get { return UserSettingsIni.Read(ApplicationSection, "logs.max", 5); } }
        /// <summary>
        /// Proxy properties like this one hold no state of their own. They forward to _current, and
        /// OnCurrentSettingsChanged passes its PropertyChanged on to the view, so each set
        /// refreshes the view and can change IsDirty.
        /// </summary>
        public int MaxMonitorsSupported
        {
            get { return _current.MaxMonitorsSupported; }
            set { _current.MaxMonitorsSupported = value; }
        }
        public Settings.ExtendedDisplayPosition ExtendedDisplayPos
        {
            get { return _current.ExtendedDisplayPos; }
            set { _current.ExtendedDisplayPos = value; }
        }
        public static int CurrentLog
        {
            get { return UserSettingsIni.Read(ApplicationSection, "logs.current", 0); }
            set { UserSettingsIni.Write(ApplicationSection, "logs.current", value); }
        }

        public string RoomListPath
        {
            get { return _current.RoomListPath; }
            set { _current.RoomListPath = value; }
        }
        public Settings.ModeType Mode
        {
            get { return _current.Mode; }
            set { _current.Mode = value; }
        }
        /// <summary>
        /// Both flags are computed from Mode and have no field of their own.
        /// OnCurrentSettingsChanged raises them by name when Mode changes.
        /// </summary>
        public bool IsReleaseMode { get { return _current.Mode == Settings.ModeType.Released; } }
        public bool IsNonReleaseMode
        {
            get { return !IsReleaseMode; }
        }
        public string InputPath
        {
            get { return _current.InputPath; }
            set { _current.InputPath = value; }
        }
        public string UpdatePath
        {
            get { return _current.UpdatePath; }
            set { _current.UpdatePath = value; }
        }

        public bool RestoreLocalSpeaker
        {
            get { return _current.RestoreLocalSpeaker; }
            set { _current.RestoreLocalSpeaker = value; }
        }

        public bool AutoUpdate
        {
            get { return _current.AutoUpdate; }
            set { _current.AutoUpdate = value; }
        }
        /// <summary>
        /// Text form of AutoUpdate. It is refreshed through the AutoUpdate case in
        /// OnCurrentSettingsChanged.
        /// </summary>
        public string AutoUpdateView { get { return AutoUpdate ? Properties.Resources.settings_on : Properties.Resources.settings_off; } }

        public bool ForceFullUpdate
        {
            get { return _current.ForceFullUpdate; }
            set { _current.ForceFullUpdate = value; }
        }
        public bool IsRealtime
        {
            get { return _current.IsRealtime; }
            set { _current.IsRealtime = value; }
        }
        public string IsRealtimeView { get { return IsRealtime ? Properties.Resources.settings_latency_shortest : Properties.Resources.settings_latency_pre_buffer; } }

        public Settings.UserLockedOptions UserLockedOption
        {
            get { return _current.UserLockedOption; }
            set { _current.UserLockedOption = value; }
        }
        /// <summary>
        /// Pause and Stop have their own text. Any other option, including Nothing, shows the
        /// "nothing" text.
        /// </summary>
        public string UserLockedView
        {
            get
            {
                switch (UserLockedOption)
                {
                    case Settings.UserLockedOptions.Pause: return Properties.Resources.settings_user_locked_view_pause;
                    case Settings.UserLockedOptions.Stop: return Properties.Resources.settings_user_locked_view_stop;
                }
                return Properties.Resources.settings_user_locked_view_nothing;
            }
        }

        /// <summary>
        /// Maps the three-way option onto a three-state check box: Nothing is false, Stop is true,
        /// and Pause (or any other value) is null. The setter is the inverse, so null stores Pause,
        /// and each of the three states survives a round trip unchanged.
        /// </summary>
        public bool? UserLockedToggle
        {
            get
            {
                bool? @return = null;
                switch (UserLockedOption)
                {
                    case Settings.UserLockedOptions.Nothing: @return = false; break;
                    case Settings.UserLockedOptions.Stop: @return = true; break;
                }
                return @return;
            }
            set
            {
                if (!value.HasValue) UserLockedOption = Settings.UserLockedOptions.Pause;
                else if (value.Value) UserLockedOption = Settings.UserLockedOptions.Stop;
                else UserLockedOption = Settings.UserLockedOptions.Nothing;
            }
        }

        public double Quality
        {
            get { return _current.Quality; }
            set { _current.Quality = value; }
        }
        /// <summary>
        /// In release mode only the rounded quality is shown, so 75.4 gives "75". Other modes
        /// append the bitrate after a middle dot, giving "75 · " followed by BitrateView.
        /// </summary>
        public string QualityView { get { return IsReleaseMode ? Quality.ToString(@"0") : string.Format(@"{0:0} · {1}", Quality, BitrateView); } }

        /// <summary>
        /// Converts the quality through the shared BitrateConverter, multiplies by 1000 and formats
        /// the result with units. The result depends on the ranges last pushed by
        /// UpdateBitrateConverter.
        /// </summary>
        public string BitrateView { get { return BitrateConverter.ToStringUnits(BitrateConverter.ToBitrate(Quality) * 1000); } }

        /// <summary>
        /// Setting any quality or bitrate bound pushes all four bounds into the shared converter at
        /// once, so BitrateView follows the new range straight away.
        /// </summary>
        public double QualityMaxLevel
        {
            get { return _current.QualityMaxLevel; }
            set
            {
                _current.QualityMaxLevel = value;
                UpdateBitrateConverter();
            }
        }
        public double QualityMinLevel
        {
            get { return _current.QualityMinLevel; }
            set
            {
                _current.QualityMinLevel = value;
                UpdateBitrateConverter();
            }
        }
        public double QualityStep
        {
            get { return _current.QualityStep; }
            set { _current.QualityStep = value; }
        }
        public double BitrateMaxLevel
        {
            get { return _current.BitrateMaxLevel; }
            set
            {
                _current.BitrateMaxLevel = value;
                UpdateBitrateConverter();
            }
        }
        public double BitrateMinLevel
        {
            get { return _current.BitrateMinLevel; }
            set
            {
                _current.BitrateMinLevel = value;
                UpdateBitrateConverter();
            }
        }

        public double Fps
        {
            get { return _current.Fps; }
            set { _current.Fps = value; }
        }
        /// <summary>
        /// Same pattern as QualityView: release mode shows only the rounded rate, and other modes
        /// add the frame interval.
        /// </summary>
        public string FpsView { get { return IsReleaseMode ? Fps.ToString(@"0") : string.Format(@"{0:0} · {1}", Fps, FpsIntervalView); } }
        /// <summary>
        /// Frame interval in milliseconds. 30 fps gives 1000/30 = 33.333, rounded to 33.33 and
        /// shown as "33.33 msec". A rate whose magnitude is 0.1 or less, including 0, shows "0.00
        /// msec" instead of dividing by a value near zero.
        /// </summary>
        public string FpsIntervalView { get { return string.Format(@"{0:0.00} msec", Math.Abs(Fps) > 0.1 ? Math.Round(1000/Fps, 2) : 0); } }

        public double FpsMaxLevel
        {
            get { return _current.FpsMaxLevel; }
            set { _current.FpsMaxLevel = value; }
        }
        public double FpsMinLevel
        {
            get { return _current.FpsMinLevel; }
            set { _current.FpsMinLevel = value; }
        }
        public double FpsStep
        {
            get { return _current.FpsStep; }
            set { _current.FpsStep = value; }
        }

        public bool IsAutoDiscoveryEnabled
        {
            get { return _current.IsAutoDiscoveryEnabled; }
            set { _current.IsAutoDiscoveryEnabled = value; }
        }
        public string IsAutoDiscoveryEnabledView
        {
            get { return _current.IsAutoDiscoveryEnabled ? Properties.Resources.auto_discovery_on : Properties.Resources.auto_discovery_off; }
        }

        public bool IsShowConnectDialogOnStartupEnabled
        {
            get { return _current.IsShowConnectDialogOnStartupEnabled; }
            set { _current.IsShowConnectDialogOnStartupEnabled = value; }
        }
        public string IsShowConnectDialogOnStartupEnabledView
        {
            get { return _current.IsShowConnectDialogOnStartupEnabled ? Properties.Resources.show_connection_dialog_on : Properties.Resources.show_connection_dialog_off; }
        }

        public bool ShowPreferredCodec
        {
            get { return _current.ShowPreferredCodec; }
            set { _current.ShowPreferredCodec = value; }
        }
        public VideoCodec PreferredCodec
        {
            get { return _current.PreferredCodec; }
            set { _current.PreferredCodec = value; }
        }
        /// <summary>
        /// H264 and JPEG get fixed names. Auto and any other value show "Auto".
        /// </summary>
        public string PreferredCodecView
        {
            get
            {
                switch (PreferredCodec)
                {
                    case VideoCodec.H264: return @"H.264";
                    case VideoCodec.JPEG: return @"JPEG";
                    default: return @"Auto";
                }
            }
        }
        /// <summary>
        /// Three-state mapping like UserLockedToggle: Auto is false, H264 is true, and JPEG or any
        /// other codec is null. The setter turns null into JPEG, so any codec other than these
        /// three comes back as JPEG after a round trip.
        /// </summary>
        public bool? PreferredCodecToggle
        {
            get
            {
                bool? @return = null;
                switch (PreferredCodec)
                {
                    case VideoCodec.Auto: @return = false; break;
                    case VideoCodec.H264: @return = true; break;
                }
                return @return;
            }
            set
            {
                PreferredCodec = !value.HasValue ? VideoCodec.JPEG : value.Value ? VideoCodec.H264 : VideoCodec.Auto;
            }
        }

        public bool ShowResponseTime
        {
            get { return _current.ShowResponseTime; }
            set { _current.ShowResponseTime = value; }
        }

        public bool EnableUpdate
        {
            get { return _current.EnableUpdate; }
            set { _current.EnableUpdate = value; }
        }

        public CultureViewModel SelectedCulture
        {
            get { return _current.SelectedCulture; }
            set { _current.SelectedCulture = value; }
        }
        public bool IsGlobalizationSupported
        {
            get { return _current.IsGlobalizationSupported; }
            set { _current.IsGlobalizationSupported = value; }
        }
        public BindableUiCollectionEx<CultureViewModel> SupportedCultures
        {
            get { return _current.SupportedCultures; }
            set { _current.SupportedCultures = value; }
        }
        public System.Windows.Data.ListCollectionView SupportedCulturesView
        {
            get { return _current.SupportedCulturesView; }
            set { _current.SupportedCulturesView = value; }
        }

        public Log.MessageType Logging
        {
            get { return _current.Logging; }
            set { _current.Logging = value; }
        }
        public bool EnableCrashMonitor
        {
            get { return _current.EnableCrashMonitor; }
            set { _current.EnableCrashMonitor = value; }
        }
        public string CrashMonitorArgs
        {
            get { return _current.CrashMonitorArgs; }
            set { _current.CrashMonitorArgs = value; }
        }

        public SecurityProtocolType SecurityProtocols
        {
            get { return _current.SecurityProtocols; }
            set { _current.SecurityProtocols = value; }
        }

        public bool EnableSecurityPolicies
        {
            get { return _current.EnableSecurityPolicies; }
            set { _current.EnableSecurityPolicies = value; }
        }
        /// <summary>
        /// These three return fixed values that do not depend on the loaded settings.
        /// </summary>
        public bool EnableSecureProbeSetting
        {
            get { return false; }
        }
        public bool EnableSecureMessageSetting
        {
            get { return false; }
        }
        public bool EnableValidCertificateSetting
        {
            get { return true; }
        }
        /// <summary>
        /// True in every mode except Released.
        /// </summary>
        public bool EnableSecuritySettings
        {
            get { return Mode != Settings.ModeType.Released; }
        }

        public bool EncryptProbeRequest
        {
            get { return _current.EncryptProbeRequest; }
            set { _current.EncryptProbeRequest = value; }
        }
        public string EncryptProbeRequestView { get { return _current.EncryptProbeRequest ? Properties.Resources.settings_on : Properties.Resources.settings_off; } }

        public bool EncryptMessageChannel
        {
            get { return _current.EncryptMessageChannel; }
            set { _current.EncryptMessageChannel = value; }
        }
        public string EncryptMessageChannelView { get { return _current.EncryptMessageChannel ? Properties.Resources.settings_on : Properties.Resources.settings_off; } }

        public bool ValidateTrustedCertificate
        {
            get { return _current.ValidateTrustedCertificate; }
            set { _current.ValidateTrustedCertificate = value; }
        }
        public string ValidateTrustedCertificateView { get { return _current.ValidateTrustedCertificate ? Properties.Resources.settings_on : Properties.Resources.settings_off; } }

        /// <summary>
        /// Uses the non-short-circuit | operator, so all three checks always run. Any one of them
        /// gives true; for example, Warn logging enabled in release mode still counts.
        /// </summary>
        public bool IsDebugMode
        {
            get { return Log.IsEnabled(Log.MessageType.Debug) | Log.IsEnabled(Log.MessageType.Warn) | (Mode == Settings.ModeType.Developer); }
        }

        public TimeSpan DiscoverScanTime { get { return _current.DiscoverScanTime; } set { _current.DiscoverScanTime = value; } }
        public int DiscoverRetry { get { return _current.DiscoverRetry; } set { _current.DiscoverRetry = value; } }

        /// <summary>
        /// Returns a new Settings built from _current. Reload and OnActivate store it in _saved as
        /// the baseline for IsDirty. The getter also raises the restart-to-change-language message,
        /// turned on when the selected culture's name differs from the one resolved at startup. It
        /// skips that step when either culture is unknown.
        /// </summary>
        public Settings State
        {
            get
            {
                var state = new Settings(_current);
                if (_currentCultureInfo == null || SelectedCulture == null)
                    return state;
                RaiseConfirmMessageChanged(_currentCultureInfo.Name != SelectedCulture.CultureInfo.Name, Properties.Resources.restart_to_change_language);
                return state;
            }
        }
        /// <summary>
        /// Compares _current with the snapshot in _saved through Settings.Equals. The OK button
        /// follows this value.
        /// </summary>
        private bool IsDirty { get { return !_current.Equals(_saved); } }
        public override bool IsOkEnabled { get { return IsDirty; } }

        /// <summary>
        /// The single store behind all settings, created in the static constructor and shared by
        /// every instance. Reload refreshes it from disk before reading it, and Write pushes
        /// changed values back before one SaveSettings call.
        /// </summary>
        private static readonly SettingsHelper SettingsHelper;

        #endregion // SETTINGS I/O


        #region [TOOLTIPS]

        /// <summary>
        /// Static tooltip texts, read from the resources on each access.
        /// </summary>
        public static string AutoUpdateTooltip { get { return Properties.Resources.tooltip_auto_update; } }
        public static string IsAutoDiscoveryEnabledTooltip { get { return Properties.Resources.tooltip_auto_discovery_enable; } }
        public static string IsShowConnectDialogOnStartupEnabledTooltip { get { return Properties.Resources.tooltip_show_connection_dialog; } }
        public static string QualityTooltip { get { return Properties.Resources.tooltip_quality; } }
        public static string FpsTooltip { get { return Properties.Resources.tooltip_Fps; } }
        public static string UserLockedTooltip { get { return Properties.Resources.tooltip_user_locked; } }
        public static string VideoCodecTooltip { get { return Properties.Resources.tooltip_video_codec; } }
        public static string IsRealtimeTooltip { get { return Properties.Resources.tooltip_is_realtime; } }
        public static string CultureSelectionTooltip { get { return Properties.Resources.tooltip_language_selection; } }
        public static string SupportedCulturesTooltip { get { return Properties.Resources.tooltip_supported_languages; } }
        public static string EncryptedProbeRequestTooltip { get { return Properties.Resources.tooltip_Encrypted_Probe_Request; } }
        public static string EncryptedMessageChannelTooltip { get { return Properties.Resources.tooltip_Encrypted_Message_Channel; } }
        public static string ValidateTrustedCertificateTooltip { get { return Properties.Resources.tooltip_Validate_Trusted_Certificate; } }

        #endregion // TOOLTIPS



        /// <summary>
        /// The one editable Settings instance. Reload and Reset change it in place and never
        /// replace it, so the PropertyChanged subscription made in the constructor stays attached.
        /// </summary>
        private readonly Settings _current = new Settings();

        /// <summary>
        /// Runs after the static field initializers and before the type is first used. It creates
        /// both settings folders and their INI stores, then sets ZalberaConfigName, which the
        /// config path properties and the watcher depend on.
        /// </summary>
        static SettingsViewModel()
        {
            UserSettingsPath = GetSettingsPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            UserSettingsIni = new ConfigSettings(System.IO.Path.Combine(UserSettingsPath, ZalberaConfigNameIni));
            SystemWideSettingsPath = GetSettingsPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            SystemWideSettingsIni = new ConfigSettings(System.IO.Path.Combine(SystemWideSettingsPath, ZalberaConfigNameIni));
            ZalberaConfigName = ZalberaConfigNameXml;
            SettingsHelper = new SettingsHelper();
        }

        /// <summary>
        /// Hooks _current's change event so every edit reaches the view and the dirty check.
        /// </summary>
        public SettingsViewModel()
        {
            _current.PropertyChanged += OnCurrentSettingsChanged;
        }

        /// <summary>
        /// Passes on the changed property under its own name, then raises the derived properties
        /// computed from it, which raise no event of their own. For example, a Quality change also
        /// refreshes BitrateView and QualityView, and a Mode change refreshes the release flags.
        /// </summary>
        private void OnCurrentSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(e.PropertyName);

            switch (e.PropertyName)
            {
                // Mode changes the release flags and the text forms; Quality and the bitrate
                // bounds change the bitrate text. All four derived names are raised for any of
                // these four changes.
                case "Mode":
                case "Quality":
                case "BitrateMaxLevel":
                case "BitrateMinLevel":
                    {
                        NotifyOfPropertyChange("IsReleaseMode");
                        NotifyOfPropertyChange("IsNonReleaseMode");
                        NotifyOfPropertyChange("BitrateView");
                        NotifyOfPropertyChange("QualityView");
                    }
                    break;

                case "Fps":
                    {
                        NotifyOfPropertyChange("FpsView");
                    }
                    break;

                case "ShowPreferredCodec":
                case "PreferredCodec":
                    {
                        NotifyOfPropertyChange("PreferredCodecToggle");
                        NotifyOfPropertyChange("PreferredCodecView");
                    }
                    break;

                case "AutoUpdate":
                    {
                        NotifyOfPropertyChange("AutoUpdateView");
                    }
                    break;

                case "IsAutoDiscoveryEnabled":
                    {
                        NotifyOfPropertyChange("IsAutoDiscoveryEnabledView");
                    }
                    break;

                case "IsShowConnectDialogOnStartupEnabled":
                    {
                        NotifyOfPropertyChange("IsShowConnectDialogOnStartupEnabledView");
                    }
                    break;

                case "UserLockedOption":
                    {
                        NotifyOfPropertyChange("UserLockedOption");
                        NotifyOfPropertyChange("UserLockedView");
                        NotifyOfPropertyChange("UserLockedToggle");
                    }
                    break;

                case "IsRealtime":
                    {
                        NotifyOfPropertyChange("IsRealtimeView");
                    }
                    break;

                case "ShowResponseTime":
                    {
                        NotifyOfPropertyChange("ShowResponseTime");
                    }
                    break;

                case "SelectedCulture":
                    {
                        NotifyOfPropertyChange("SelectedCulture");
                    } break;

                case "EncryptProbeRequest":
                {
                    NotifyOfPropertyChange("EncryptProbeRequestView");
                }
                break;
                case "EncryptMessageChannel":
                {
                    NotifyOfPropertyChange("EncryptMessageChannelView");
                }
                break;
                case "ValidateTrustedCertificate":
                {
                    NotifyOfPropertyChange("ValidateTrustedCertificateView");
                }
                break;
            }

            // Only ever turns OK on. Going back to the saved values does not turn it off here;
            // OnActivate sets the button from IsDirty.
            if (IsDirty)
                RaiseOkEnabled(true);

            // _currentCultureInfo stays null until GetConfigCultureInfo stores a culture, and
            // SelectedCulture is null before the culture list is matched. In either case the
            // restart message is left as it is.
            if (_currentCultureInfo == null || SelectedCulture == null)
                return;

            RaiseConfirmMessageChanged(_currentCultureInfo.Name != SelectedCulture.CultureInfo.Name, Properties.Resources.restart_to_change_language);
        }


        #region [PUBLIC]

        /// <summary>
        /// Static, so every instance shares them and each call to Initialize replaces them. _work
        /// runs the queued Reload, Write and Reset calls; _monitor watches the config file.
        /// </summary>
        private static BackgroundTaskQueue _work;
        private static FileSystemWatcher _monitor;

        /// <summary>
        /// Must run before Ok, Cancel, InitializeCultures or any config-file event, because all of
        /// them queue onto _work. The watcher covers only the user folder, only the config file
        /// name and only last-write changes. The first Reload is queued, not run inline.
        /// </summary>
        public void Initialize()
        {
            App.WriteToLog(Log.MessageType.Info, DateTime.Now, Tag, "Settings.Initialize");

            _work = new BackgroundTaskQueue("tasks.settings");
            _monitor =
                new FileSystemWatcher(SettingsViewModel.UserSettingsPath, ZalberaConfigName)
                {
                    NotifyFilter = NotifyFilters.LastWrite,
                    EnableRaisingEvents = true
                };
            _monitor.Changed += OnConfigChanged;
            _work.Queue(new Action(Reload));
        }
        /// <summary>
        /// Takes a fresh snapshot each time the dialog opens, so anything applied earlier counts as
        /// saved. OK is then set from IsDirty, which is normally false right after the snapshot.
        /// </summary>
        protected override void OnActivate()
        {
            Log.Info(Tag, "Settings.OnActivate");
            _saved = State;
            RaiseOkEnabled(IsDirty);
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            Log.Info(Tag, "Settings.OnDeactivate  close= {0}", close);
            base.OnDeactivate(close);
        }
        /// <summary>
        /// Stops watcher events and detaches the handler so that no further Reload is queued from
        /// file changes.
        /// </summary>
        public void Shutdown()
        {
            App.WriteToLog(Log.MessageType.Info, DateTime.Now, Tag, "Settings.Shutdown");
            if (_monitor != null)
            {
                _monitor.EnableRaisingEvents = false;
                _monitor.Changed -= OnConfigChanged;
            }
        }

        #endregion


        #region [STATIC]

        /// <summary>
        /// Picks the culture the UI runs in. If the configured locale has the same name as the
        /// current UI culture, it is used directly. Otherwise a known culture is used only when the
        /// resources have a resource set for exactly that culture (tryParents false), and the UI
        /// culture is used when they do not; both outcomes are stored in _currentCultureInfo. For a
        /// culture not in the list, the UI culture is returned and nothing is stored.
        /// </summary>
        public static CultureInfo GetConfigCultureInfo()
        {
            var installedCulture = CultureInfo.CurrentUICulture;
            // new CultureInfo throws CultureNotFoundException for a name it does not know, and
            // nothing in this method catches it.
            var localeCulture = new CultureInfo(SettingsHelper.GetConfigLocalCulture());
            if ((installedCulture.Name == localeCulture.Name))
            {
                _currentCultureInfo = localeCulture;
                return localeCulture;
            }
            if (CultureInfo.GetCultures(CultureTypes.AllCultures).Contains(localeCulture))
            {
                var resourceManager = new ResourceManager(typeof(Properties.Resources));
                _currentCultureInfo = resourceManager.GetResourceSet(localeCulture, true, false) != null ? localeCulture : installedCulture;
                return _currentCultureInfo;
            }
            return installedCulture;
        }

        /// <summary>
        /// Returns the two library flags combined with bitwise OR. The value does not depend on any
        /// setting.
        /// </summary>
        public static LibraryInformation.TypeOfLibrary GetSupportedLibraries()
        {
            return (LibraryInformation.TypeOfLibrary.SplashtopM360 | LibraryInformation.TypeOfLibrary.AwindMirrorOp);
        }

        /// <summary>
        /// The culture resolved by GetConfigCultureInfo. It is compared with SelectedCulture to
        /// decide on the restart message and is read by GetFlowDirection.
        /// </summary>
        private static CultureInfo _currentCultureInfo;

        /// <summary>
        /// Right-to-left cultures give RightToLeft and all others give LeftToRight. The method
        /// dereferences _currentCultureInfo, so GetConfigCultureInfo must have stored a culture
        /// first.
        /// </summary>
        public FlowDirection GetFlowDirection()
        {
            return !_currentCultureInfo.TextInfo.IsRightToLeft ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Developer mode always uses the channel default and ignores any configured path. In other
        /// modes a configured path wins unless it is null or whitespace, so an empty UpdatePath in
        /// Beta mode gives the beta default.
        /// </summary>
        public static string GetUpdatePath()
        {
            if (SettingsHelper.Mode == Settings.ModeType.Developer)
                return DefaultUpdatePath;

            var configUpdatePath = SettingsHelper.UpdatePath;
            return string.IsNullOrWhiteSpace(configUpdatePath) ? DefaultUpdatePath : configUpdatePath;
        }

        /// <summary>
        /// Runs the blocking DNS lookup in a Task.Run task and returns its result.
        /// </summary>
        private static async Task<string> DnsTxtRecordAsync(string path)
        {
            return await Task.Run(() => DnsTxtRecord(path));
        }
        /// <summary>
        /// Looks up a TXT record named ZalbeRaUpdateService followed by the machine's domain name,
        /// and returns the first update_path_win value that starts with "http". It returns an empty
        /// string when there is no domain, no match, or an error.
        /// </summary>
        private static string DnsTxtRecord(string path)
        {
            try
            {
                // When the domain part adds nothing, the name equals the bare prefix and no query
                // is made.
                var dummy = ZalbeRaUpdateService + System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (ZalbeRaUpdateService.Equals(dummy))
                    return string.Empty;

                var serviceName = dummy;
                var list = DnsQuery.GetTxtRecordsKeyValues(serviceName);
                Log.Info(Tag, string.Format("Settings.GetUpdatePath  DNS TXT RECORD  query for {0}", serviceName));

                // Keeps only pairs whose key matches the update-path attribute, ignoring case, and
                // whose value is non-blank and starts with "http" in any case. The first such
                // pair, in the order the list returns them, wins and its value is returned
                // unchanged.
                var path1 = list
                                    .Where(pair => !string.IsNullOrWhiteSpace(pair.Key))
                                    .Where(pair => string.Equals(pair.Key, DnsTxtAttributeUpdatePath, StringComparison.InvariantCultureIgnoreCase))
                                    .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
                                    .Where(pair => pair.Value.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                                    .Select(pair => pair.Value)
                                    .FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(path1))
                    return path1;

            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.DnsTxtRecord  TXT RECORD  EXCEPTION  {0}", e);
            }
            return string.Empty;
        }


        /// <summary>
        /// Takes the address embedded in the stored setup file name: the text after the last
        /// underscore, cut at the last dot, with one leading dot removed. For a name like
        /// setup_A.B.C.D.exe this gives A.B.C.D, which GetIpV4Address then checks, so the result
        /// may be null, empty or an address. With no dot after the underscore, Substring gets a
        /// length of -1 and throws; the catch turns that into an empty string.
        /// </summary>
        public static string GetSetupAppIpAddress()
        {
            try
            {
                var setupExe = UserSettingsIni.Read(ApplicationSection, "setup.file.name", string.Empty);
                if (string.IsNullOrWhiteSpace(setupExe))
                    return string.Empty;
                var fileName = System.IO.Path.GetFileName(setupExe);
                if (fileName.LastIndexOf('_') < 0)
                    return string.Empty;
                fileName = fileName.Substring(fileName.LastIndexOf('_') + 1);
                var setupIpAddress = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase)).Trim();
                if (setupIpAddress.StartsWith("."))
                    setupIpAddress = setupIpAddress.Substring(1);

                if (string.IsNullOrWhiteSpace(setupIpAddress))
                    return string.Empty;
                var path = setupIpAddress;
                var address = SettingsViewModel.GetIpV4Address(path);
                // Cleared even when GetIpV4Address returned null or an empty string, so the same
                // stored name is used at most once. A missing underscore or a blank result returns
                // earlier and leaves the key in place.
                UserSettingsIni.Write(ApplicationSection, "setup.file.name", string.Empty);
                return address;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.GetSetupAppIpAddress  EXCEPTION  {0}", e);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns null for blank input, for input matching none of the patterns, and for text
        /// IPAddress.TryParse rejects. It returns an empty string when the text parses to a
        /// non-IPv4 address, and otherwise the address in IPAddress's standard form. Only the
        /// matched prefix is parsed, so any text after the fourth group is dropped.
        /// </summary>
        private static string GetIpV4Address(string address)
        {
            try
            {
                string path;
                if (string.IsNullOrWhiteSpace(address))
                    return null;

                // The decimal/octal patterns are tried first and the hex pattern only when they
                // fail. Whichever call succeeds leaves its match in path.
                if (!IsIpAddressOctalOrDecimalFormat(address, out path) && !IsIpAddressHexFormat(address, out path))
                    return null;

                if (string.IsNullOrWhiteSpace(path))
                    return null;
                IPAddress ipAddress;
                if (!IPAddress.TryParse(path, out ipAddress))
                    return null;

                return ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork ? string.Empty : ipAddress.ToString();
            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.GetIpV4Address  EXCEPTION  {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Clears the out value first, so a failed match, or an exception thrown by Regex, leaves
        /// it empty. Succeeds only for a non-blank match; the patterns used here are all anchored
        /// at the start of the string.
        /// </summary>
        private static bool IsIpAddressFormat(string address, string expression, out string ipAddress)
        {
            ipAddress = string.Empty;
            try
            {
                var match = Regex.Match(address, expression);
                if (!match.Success)
                    return false;

                ipAddress = match.Value;
                return !string.IsNullOrWhiteSpace(ipAddress);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.IsIpAddressFormat  EXCEPTION  {0}", e);
            }
            return false;
        }


        /// <summary>
        /// The first pattern is four groups of a zero followed by three digits. The second is
        /// groups of digits with one to three in the last group, which plain dotted-decimal text
        /// matches.
        /// </summary>
        private static bool IsIpAddressOctalOrDecimalFormat(string address, out string ipAddress)
        {
            return IsIpAddressFormat(address, @"^0\d{3}.0\d{3}.0\d{3}.0\d{3}", out ipAddress) ||
                    IsIpAddressFormat(address, @"^\d+.\d+.\d+.\d{1,3}", out ipAddress);
        }

        /// <summary>
        /// Four groups, each a lowercase "0x" or an uppercase "X" followed by two hex digits in
        /// either case.
        /// </summary>
        private static bool IsIpAddressHexFormat(string address, out string ipAddress)
        {
            return IsIpAddressFormat(address, @"^(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}.(0x|X)[0-9a-fA-F]{2}", out ipAddress);
        }

        #endregion // STATIC


        #region [PRIVATE]

        /// <summary>
        /// FileSystemWatcher raises its events on a thread-pool thread. The name is checked again,
        /// ignoring case, and the reload is queued on _work rather than run here. One save can
        /// raise several Changed events, and each of them queues its own Reload.
        /// </summary>
        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Name) || !e.Name.Equals(ZalberaConfigName, StringComparison.InvariantCultureIgnoreCase))
                return;
            _work.Queue(new Action(Reload));
        }
        /// <summary>
        /// Pushes the four current bounds into the shared static converter, which BitrateView uses
        /// in every instance.
        /// </summary>
        private void UpdateBitrateConverter()
        {
            BitrateConverter.UpdateRanges(QualityMinLevel, QualityMaxLevel, BitrateMinLevel, BitrateMaxLevel);
        }

        /// <summary>
        /// Refreshes SettingsHelper from disk, then copies every value into _current through the
        /// proxy properties, so each change fires its notification. The quality and FPS bounds are
        /// set before the values that lie inside them. SelectedCulture stays null until
        /// InitializeCultures has built SupportedCultures, and that method queues another Reload.
        /// The last step snapshots the loaded state into _saved, so after a reload the dialog
        /// counts as unchanged.
        /// </summary>
        private void Reload()
        {
            SettingsHelper.Reload();

            // The room list path is read straight from the INI files, user value first and
            // machine-wide value as the fallback, not through SettingsHelper.
            RoomListPath = GetSetting(CrestronSection, "XMLPath", string.Empty);
            MaxMonitorsSupported = SettingsHelper.MaxMonitorsSupported;
            Mode = SettingsHelper.Mode;
            InputPath = SettingsHelper.InputPath;
            EnableUpdate = SettingsHelper.EnableUpdate;
            UpdatePath = SettingsHelper.UpdatePath;
            AutoUpdate = SettingsHelper.AutoUpdate;
            ForceFullUpdate = SettingsHelper.ForceFullUpdate;
            RestoreLocalSpeaker = SettingsHelper.RestoreLocalSpeaker;
            IsRealtime = SettingsHelper.IsRealtime;
            UserLockedOption = SettingsHelper.UserLockedOption;
            QualityMaxLevel = SettingsHelper.QualityMaxLevel;
            QualityMinLevel = SettingsHelper.QualityMinLevel;
            QualityStep = SettingsHelper.QualityStep;
            Quality = SettingsHelper.Quality;
            PreferredCodec = SettingsHelper.PreferredCodec;
            BitrateMaxLevel = SettingsHelper.BitrateMaxLevel;
            BitrateMinLevel = SettingsHelper.BitrateMinLevel;
            UpdateBitrateConverter();
            FpsMaxLevel = SettingsHelper.FpsMaxLevel;
            FpsMinLevel = SettingsHelper.FpsMinLevel;
            FpsStep = SettingsHelper.FpsStep;
            Fps = SettingsHelper.Fps;
            IsAutoDiscoveryEnabled = SettingsHelper.IsAutoDiscoveryEnabled;
            IsShowConnectDialogOnStartupEnabled = SettingsHelper.IsShowConnectDialogOnStartupEnabled;
            ShowResponseTime = SettingsHelper.ShowResponseTime;
            SelectedCulture = GetSettingsCulture();
            IsGlobalizationSupported = true;
            ExtendedDisplayPos = SettingsHelper.ExtendedDisplayPos;
            // Also pushes the loaded position into DisplayManager, outside _current.
            DisplayManager.ExtendedDisplayPosition = ExtendedDisplayPos;
            Logging = SettingsHelper.Logging;
            EnableCrashMonitor = SettingsHelper.EnableCrashMonitor;
            CrashMonitorArgs = SettingsHelper.CrashMonitorArgs;
            SecurityProtocols = SettingsHelper.SecurityProtocols;
            EnableSecurityPolicies = SettingsHelper.EnableSecurityPolicies;
            DiscoverScanTime = SettingsHelper.DiscoverScanTime;
            DiscoverRetry = SettingsHelper.DiscoverRetry;
            EncryptProbeRequest = SettingsHelper.EncryptProbeRequest;
            EncryptMessageChannel = SettingsHelper.EncryptMessageChannel;
            ValidateTrustedCertificate = SettingsHelper.ValidateTrustedCertificate;
            _saved = State;
        }

        /// <summary>
        /// Starts from the installed UI culture and replaces it with the configured local culture
        /// when that is set and names a known culture. An unknown name is logged and the installed
        /// culture is kept. Returns the entry of SupportedCultures with exactly that name, or null
        /// when the list is not built yet or has no such entry.
        /// </summary>
        private CultureViewModel GetSettingsCulture()
        {
            var @default = CultureInfo.InstalledUICulture;
            var localCulture = SettingsHelper.LocalCulture;
            if (!string.IsNullOrWhiteSpace(localCulture))
            {
                try
                {
                    @default = new CultureInfo(localCulture);
                }
                catch (CultureNotFoundException e)
                {
                    Log.Error(Tag, "Settings.GetSettingsCulture culture Name {0}  EXCEPTION  {1}", localCulture, e);
                }
            }
            return SupportedCultures != null ? SupportedCultures.FirstOrDefault(vm => vm.CultureInfo.Name == @default.Name) : null;
        }

        /// <summary>
        /// Layered read: the machine-wide INI value, or the given default, is passed as the
        /// fallback for the user INI read. For example, with a default of false, machine-wide true
        /// and no user key, the result is true; a user key of false then makes it false.
        /// </summary>
        private static bool GetSetting(string section, string key, bool @default)
        {
            var value = SystemWideSettingsIni.Read(section, key, @default);
            return UserSettingsIni.Read(section, key, value);
        }

        /// <summary>
        /// Same layering for strings; RoomListPath is read this way.
        /// </summary>
        private static string GetSetting(string section, string key, string defaultValue)
        {
            var value = SystemWideSettingsIni.Read(section, key, defaultValue);
            return UserSettingsIni.Read(section, key, value);
        }
        private static double GetSetting(string section, string key, double defaultValue)
        {
            var value = SystemWideSettingsIni.Read(section, key, defaultValue);
            return UserSettingsIni.Read(section, key, value);
        }
        /// <summary>
        /// Same layering for enum values through ReadEnum.
        /// </summary>
        private static T GetEnumSetting<T>(string section, string key, T @default)
        {
            var value = SystemWideSettingsIni.ReadEnum(section, key, @default);
            return UserSettingsIni.ReadEnum(section, key, value);
        }

        /// <summary>
        /// Returns false without writing when there is no snapshot, for example after Cancel has
        /// cleared it. Each field that differs from _saved is copied into SettingsHelper and sets
        /// modified. SaveSettings runs once and only if something changed, yet the method returns
        /// true even when nothing did. Any exception is logged and gives false.
        /// </summary>
        private bool Write()
        {
            if (_saved == null)
                return false;
            var modified = false;
            try
            {
                // The watcher is paused for the whole write and resumed in finally, so the file
                // changes made here do not queue a Reload.
                _monitor.EnableRaisingEvents = false;
                // The room list path goes straight to the user INI and does not set modified,
                // because SettingsHelper does not hold it.
                if (_current.IsRoomListPathChanged(_saved))
                    UserSettingsIni.Write(CrestronSection, "XMLPath", RoomListPath);
                if (_current.IsModeChanged(_saved))
                {
                    SettingsHelper.Mode = Mode;
                    modified = true;
                }
                if (_current.IsInputPathChanged(_saved))
                {
                    SettingsHelper.InputPath = InputPath;
                    modified = true;
                }
                if (_current.IsUpdatePathChanged(_saved))
                {
                    SettingsHelper.UpdatePath = UpdatePath;
                    modified = true;
                }
                if (_current.IsAutoUpdateChanged(_saved))
                {
                    SettingsHelper.AutoUpdate = AutoUpdate;
                    modified = true;
                }
                if (_current.IsForceFullUpdateChanged(_saved))
                {
                    SettingsHelper.ForceFullUpdate = ForceFullUpdate;
                    modified = true;
                }
                if (_current.IsRestoreLocalSpeakerChanged(_saved))
                {
                    SettingsHelper.RestoreLocalSpeaker = RestoreLocalSpeaker;
                    modified = true;
                }
                if (_current.IsRealtimeChanged(_saved))
                {
                    SettingsHelper.IsRealtime = IsRealtime;
                    modified = true;
                }
                if (_current.IsQualityMaxLevelChanged(_saved))
                {
                    SettingsHelper.QualityMaxLevel = QualityMaxLevel;
                    modified = true;
                }
                if (_current.IsQualityMinLevelChanged(_saved))
                {
                    SettingsHelper.QualityMinLevel = QualityMinLevel;
                    modified = true;
                }
                if (_current.IsQualityStepChanged(_saved))
                {
                    SettingsHelper.QualityStep = QualityStep;
                    modified = true;
                }
                if (_current.IsQualityChanged(_saved))
                {
                    SettingsHelper.Quality = Quality;
                    modified = true;
                }
                if (_current.IsBitrateMaxLevelChanged(_saved))
                {
                    SettingsHelper.BitrateMaxLevel = BitrateMaxLevel;
                    modified = true;
                }
                if (_current.IsBitrateMinLevelChanged(_saved))
                {
                    SettingsHelper.BitrateMinLevel = BitrateMinLevel;
                    modified = true;
                }
                if (_current.IsOnUserLockedOptionChanged(_saved))
                {
                    SettingsHelper.UserLockedOption = UserLockedOption;
                    modified = true;
                }
                if (_current.IsPreferredCodecChanged(_saved))
                {
                    SettingsHelper.PreferredCodec = PreferredCodec;
                    modified = true;
                }
                if (_current.IsFpsMaxLevelChanged(_saved))
                {
                    SettingsHelper.FpsMaxLevel = FpsMaxLevel;
                    modified = true;
                }
                if (_current.IsFpsMinLevelChanged(_saved))
                {
                    SettingsHelper.FpsMinLevel = FpsMinLevel;
                    modified = true;
                }
                if (_current.IsFpsStepChanged(_saved))
                {
                    SettingsHelper.FpsStep = FpsStep;
                    modified = true;
                }
                if (_current.IsFpsChanged(_saved))
                {
                    SettingsHelper.Fps = Fps;
                    modified = true;
                }
                if (_current.IsAutoDiscoveryEnabledChanged(_saved))
                {
                    SettingsHelper.IsAutoDiscoveryEnabled = IsAutoDiscoveryEnabled;
                    modified = true;
                }
                if (_current.IsShowConnectDialogOnStartupEnabledChanged(_saved))
                {
                    SettingsHelper.IsShowConnectDialogOnStartupEnabled = IsShowConnectDialogOnStartupEnabled;
                    modified = true;
                }
                if (_current.IsShowResponseTimeChanged(_saved))
                {
                    SettingsHelper.ShowResponseTime = ShowResponseTime;
                    modified = true;
                }
                // Stores only the culture name. SelectedCulture must be set here, or the access
                // throws and the catch below makes Write return false.
                if (_current.IsCultureChanged(_saved))
                {
                    SettingsHelper.LocalCulture = SelectedCulture.CultureInfo.Name;
                    modified = true;
                }
                if (_current.LoggingChanged(_saved))
                {
                    SettingsHelper.Logging = Logging;
                    modified = true;
                }
                if (_current.EnableCrashMonitorChanged(_saved))
                {
                    SettingsHelper.EnableCrashMonitor = EnableCrashMonitor;
                    modified = true;
                }
                if (_current.CrashMonitorArgsChanged(_saved))
                {
                    SettingsHelper.CrashMonitorArgs = CrashMonitorArgs;
                    modified = true;
                }
                if (_current.IsExtendedDisplayPositionChanged(_saved))
                {
                    SettingsHelper.ExtendedDisplayPos = ExtendedDisplayPos;
                    modified = true;
                }
                if (_current.IsDiscoverScanTimeChanged(_saved))
                {
                    SettingsHelper.DiscoverScanTime = DiscoverScanTime;
                    modified = true;
                }
                if (_current.IsDiscoverRetryChanged(_saved))
                {
                    SettingsHelper.DiscoverRetry = DiscoverRetry;
                    modified = true;
                }
                if (_current.EnableSecurityPoliciesChanged(_saved))
                {
                    SettingsHelper.EnableSecurityPolicies = EnableSecurityPolicies;
                    modified = true;
                }
                if (_current.SecurityProtocolsChanged(_saved))
                {
                    SettingsHelper.SecurityProtocols = SecurityProtocols;
                    modified = true;
                }
                if (_current.IsEncryptProbeRequestChanged(_saved))
                {
                    SettingsHelper.EncryptProbeRequest = EncryptProbeRequest;
                    modified = true;
                }
                if (_current.IsEncryptMessageChannelChanged(_saved))
                {
                    SettingsHelper.EncryptMessageChannel = EncryptMessageChannel;
                    modified = true;
                }
                if (_current.IsValidateTrustedCertificateChanged(_saved))
                {
                    SettingsHelper.ValidateTrustedCertificate = ValidateTrustedCertificate;
                    modified = true;
                }

                if (modified)
                    SettingsHelper.SaveSettings();
                return true;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.Write  EXCEPTION  {0}", e);
            }
            finally
            {
                _monitor.EnableRaisingEvents = true;
            }
            return false;
        }

        /// <summary>
        /// Copies the given snapshot back into _current in place, which fires change notifications
        /// for the restored values. A null snapshot is ignored, and a failure during the copy is
        /// only logged.
        /// </summary>
        private void Reset(Settings other)
        {
            if (other == null)
                return;
            try
            {
                _current.Set(other);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "Settings.Reset  EXCEPTION  {0}", e);
            }
        }

        #endregion // PRIVATE


        #region [INTERFACE IMPLEMENTATIONS]

        /// <summary>
        /// Baseline snapshot for IsDirty and Write. Reload and OnActivate set it and Cancel clears
        /// it, so Write does nothing until the next snapshot is taken.
        /// </summary>
        private Settings _saved = null;

        /// <summary>
        /// Queues the write and reports success straight away. The save finishes later on _work,
        /// and the true or false that Write returns is not seen here.
        /// </summary>
        public override bool Ok()
        {
            _work.Queue(new Action(() => Write()));
            return true;
        }

        /// <summary>
        /// _saved is passed as the queued argument before the field is cleared, so Reset still gets
        /// the snapshot.
        /// </summary>
        public override bool Cancel()
        {
            _work.Queue(new Action<Settings>(Reset), _saved);
            _saved = null;
            return false;
        }

        #endregion // INTERFACE IMPLEMENTATIONS


        #region [CULTURES]

        private BindableUiCollectionEx<CultureViewModel> _supportedCultures;
        private System.Windows.Data.ListCollectionView _supportedCulturesView;

        /// <summary>
        /// Builds the language list from every culture except the invariant one that has a resource
        /// set of its own (tryParents false), then adds the installed UI culture. Each entry sets
        /// SelectedCulture when it becomes selected, so picking a language edits _current and can
        /// enable OK. The default view sorts by display name. The Reload queued at the end matches
        /// SelectedCulture against the new list; it needs _work, so Initialize must run first.
        /// </summary>
        public void InitializeCultures()
        {
            _supportedCultures = new BindableUiCollectionEx<CultureViewModel>();
            var resourceManager = new ResourceManager(typeof(Properties.Resources));
            foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (cultureInfo.Equals(CultureInfo.InvariantCulture)) continue;
                var resources = resourceManager.GetResourceSet(cultureInfo, true, false);
                if (resources == null)
                    continue;
                var vm = new CultureViewModel(cultureInfo);
                vm.IsSelectedChanged += (m, v) =>
                {
                    if (v) SelectedCulture = (CultureViewModel)m;
                };
                _supportedCultures.Add(vm);
            }
            // add the UI culture
            var uiCultureVm = new CultureViewModel(CultureInfo.InstalledUICulture);
            uiCultureVm.IsSelectedChanged += (m, v) =>
            {
                if (v) SelectedCulture = (CultureViewModel)m;
            };
            _supportedCultures.Add(uiCultureVm);

            // resolve non-unique cultures
            UpdateUniqueCultures(_supportedCultures);

            // bind to the collection
            SupportedCultures = _supportedCultures;
            // The sort is applied to the default collection view, so every binding that uses this
            // collection's default view sees the sorted order.
            _supportedCulturesView = System.Windows.Data.CollectionViewSource.GetDefaultView(SupportedCultures) as System.Windows.Data.ListCollectionView;
            _supportedCulturesView.CustomSort = new ComparerMethod<CultureViewModel>()
            {
                Comparer = SortCultures
            };
            SupportedCulturesView = _supportedCulturesView;
            _work.Queue(new Action(Reload));
        }

        /// <summary>
        /// Sets IsUnique on an entry when it is the only one in the list with its two-letter
        /// language code, ignoring case. For example, en-US and en-GB both have "en", so neither is
        /// unique, while a lone fr-FR is. Each entry rescans the whole list.
        /// </summary>
        private void UpdateUniqueCultures(BindableUiCollectionEx<CultureViewModel> supportedCultures)
        {
            foreach (var sc in _supportedCultures)
            {
                var isoCode = sc.CultureInfo.TwoLetterISOLanguageName;
                var count = _supportedCultures.Count(x => string.Equals(x.CultureInfo.TwoLetterISOLanguageName, isoCode,
                                                                         StringComparison.InvariantCultureIgnoreCase));
                sc.IsUnique = count == 1;
            }
        }

        /// <summary>
        /// Orders by display name with an ordinal comparison, which compares character codes.
        /// Uppercase ASCII letters therefore sort before lowercase ones, and accented letters sort
        /// after plain ones.
        /// </summary>
        private int SortCultures(CultureViewModel x, CultureViewModel y)
        {
            if (x == null || y == null) return -1;
            return string.CompareOrdinal(x.CultureInfo.DisplayName, y.CultureInfo.DisplayName);
        }

        #endregion
    }
}
