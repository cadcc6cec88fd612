/*
 * Loads two layered XML configuration files, one in a machine folder and one in the per-user
 * folder, and exposes their merged values, with INI readers alongside for keys such as the room
 * list path. Reload deserializes both files and copies Mode, Logging, crash monitor and virtual
 * display values directly. It then runs one loader per section to fill the paired fields, and
 * several loaders also fold machine values and fallbacks into the user fields. PopulateSettings
 * pushes the merged getters into a Settings object, and SaveSettings rebuilds the user file's
 * sections from the user fields and writes it back to the per-user path. Mode, both update paths,
 * UserStartupSettings and UserSettingsPath are static, so all instances share them.
 */
using CSharp.Toolkit.Common;
using CSharp.Toolkit.Extensions;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Utilities;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using static zalbera.app.Settings.Settings;

namespace zalbera.app.Settings
{
    /// <summary>
    /// This class merges the machine-wide and per-user configuration. Each option keeps a user
    /// field and a machine field, and getters resolve them as user, then machine, then a built-in
    /// default. Setters change only the user field, so saving can write back just what the user
    /// set.
    /// </summary>
    public class SettingsHelper
    {
        /// <summary>
        /// Section name handed to GetSetting in PopulateSettings, where the "XMLPath" key under it
        /// supplies the room list path from the INI files.
        /// </summary>
        internal readonly string CrestronSection = "Crestron";
        internal readonly string ApplicationSection = "application";
        /// <summary>
        /// Every Log.Error call in this class passes this tag first, so all of its logged
        /// exceptions can be filtered together.
        /// </summary>
        private const string Tag = "settings";
        /// <summary>
        /// Combined with the machine directory and with UserSettingsPath in the constructor to
        /// build the two INI readers. The XML loaders never use it.
        /// </summary>
        private const string ZalberaConfigNameIni = "config.ini";
        /// <summary>
        /// ZalberaConfigName returns this, so UserConfigPath and SystemWideConfigPath both end in
        /// it and the IsXmlFile checks on those paths succeed.
        /// </summary>
        private const string ZalberaConfigNameXml = "config.xml";
        /// <summary>
        /// This field is separate from _enableVirtualDisplay. The startup loader sets this one, the
        /// update loader and Reload set the other, and SaveSettings reads both.
        /// </summary>
        private bool? _isVirtualDisplayEnabled = true;
        /// <summary>
        /// The user tracer fields start null. GetGstTracerSettings copies the user file's tracer
        /// section into them and then folds machine values and fallbacks into most of them, so
        /// after a Reload they hold resolved values even when the user file has no tracer section.
        /// </summary>
        private bool? _userGstTracing;
        private bool? _userGstTraceLogging;
        private bool? _userGstPipelineDiagram;
        private bool? _userGstFramerateTracer;
        /// <summary>
        /// Unlike the max, min and step fields beside them, the two tracer rate fields are never
        /// resolved by the loader. They stay null unless the user file or a setter provides a
        /// value, and the getter then reads the machine field or Defaults.
        /// </summary>
        private double? _userGstFramerateTracerRate;
        private double? _userGstFramerateTracerRateMaxLevel;
        private double? _userGstFramerateTracerRateMinLevel;
        private double? _userGstFramerateTracerRateStep;
        private bool? _userGstBitrateTracer;
        private double? _userGstBitrateTracerRate;
        private double? _userGstBitrateTracerRateMaxLevel;
        private double? _userGstBitrateTracerRateMinLevel;
        private double? _userGstBitrateTracerRateStep;
        private bool? _userGstInterlatencyTracer;
        private bool? _userGstProcTimeTracer;
        private bool? _userGstScheduleTimeTracer;
        private bool? _userGstQueueLevelTracer;
        private bool? _userGstBufferTracer;
        /// <summary>
        /// Read first by every GetSetting overload, and its result becomes the default passed to
        /// the user reader. Being readonly, it keeps the machine path computed at construction.
        /// </summary>
        public readonly ConfigSettings SystemWideSettingsIni;
        /// <summary>
        /// Reader for the per-user INI, built from the static UserSettingsPath at construction. Set
        /// is the only writer in this class.
        /// </summary>
        public readonly ConfigSettings UserSettingsIni;
        /// <summary>
        /// This starts as false rather than null, so a value counts as user-set even before any
        /// file is read, and a save writes it.
        /// </summary>
        private bool? _userKeyboardShortcus = false;
        /// <summary>
        /// Starting at false means the getter returns false and never reaches the machine field.
        /// That changes only when GetStartupSettings copies a user startup section that leaves this
        /// value out, which sets it to null. Without a user startup section the machine value is
        /// never consulted.
        /// </summary>
        private bool? _userForceCrestronAudioDriverEnabled = false;
        /// <summary>
        /// Mode and its user and machine fields are static, so every instance shares them. Loading
        /// through any instance changes Mode for all of them.
        /// </summary>
        private static ModeType? _userMode;
        /// <summary>
        /// Static like _userMode, and filled in Reload from the machine file's Mode, including null
        /// when the file omits it.
        /// </summary>
        private static ModeType? _systemWideMode;
        /// <summary>
        /// Logging level pair, copied directly in Reload rather than by a section loader. Logging
        /// resolves them with Info as the fallback.
        /// </summary>
        private Log.MessageType? _userLogging;
        private Log.MessageType? _systemWideLogging;
        private bool? _userEnableCrashMonitor;
        private bool? _systemWideEnableCrashMonitor;
        /// <summary>
        /// Blank strings in either args field count as not set in CrashMonitorArgs. SaveSettings
        /// likewise treats the user args as present only when they are not blank.
        /// </summary>
        private string _userCrashMonitorArgs;
        private string _systemWideCrashMonitorArgs;
        private bool? _systemWideGstTracing;
        /// <summary>
        /// Both input path fields are loaded from the startup section's Input member.
        /// Whitespace-only values are skipped by the InputPath getter.
        /// </summary>
        private string _userInputPath;
        private string _systemWideInputPath;
        private string _userLocalCulture;
        private string _systemWideLocalCulture;
        private string _systemWideInitialInstallSetupVal;
        private string _userInitialInstallSetupVal;
        /// <summary>
        /// Session delegation pair. The getter falls back to Defaults.SessionDelegationOption, and
        /// SaveSettings writes the resolved getter value rather than the user field.
        /// </summary>
        private int? _systemWidesessionDelegationOption;
        private int? _userSessionDelegationOption;
        private bool? _userAutoDiscovery;
        private bool? _systemWideAutoDiscovery;
        private bool? _userShowConnectDialog;
        private bool? _systemWideShowConnectDialog;
        private bool? _userAgreementOnStartupEnabled;
        private bool? _systemWideAgreementOnStartupEnabled;
        /// <summary>
        /// The startup loader copies the machine value into both of these, so the user field holds
        /// the machine display name whenever the user file has no startup section.
        /// </summary>
        private string _userDefaultDisplay;
        private string _systemWideDefaultDisplay;
        /// <summary>
        /// Machine counterparts for the audio driver and keyboard shortcut options, both read from
        /// the machine startup section.
        /// </summary>
        private bool? _systemForceCrestronAudioDriverEnabled;
        private bool? _systemKeyboardShortcus;
        /// <summary>
        /// Update options. The machine fields come from the machine update section and the user
        /// fields from the user update section. The user fields are assigned even when null, so a
        /// missing element lets the machine value through.
        /// </summary>
        private bool? _userEnableUpdate;
        private bool? _systemWideEnableUpdate;
        private bool? _userAutoUpdate;
        private bool? _userFullUpdate;
        private bool? _systemWideAutoUpdate;
        private bool? _systermWideFullUpdate;
        /// <summary>
        /// Has no machine counterpart. Only the user update section sets it, and SaveSettings
        /// writes it back only when it holds a value.
        /// </summary>
        private bool? _enableVirtualSpeaker;
        /// <summary>
        /// One field shared by the machine and user sides. Reload assigns it from either file's
        /// UpdateSettings.VirtualDisplay or StartupSettings.VirtualDisplayEnabled, then
        /// GetUpdateSettings may assign it again from VirtualDisplayEnabled, and the last non-null
        /// assignment stands. Being non-null from the start also makes SaveSettings enter its
        /// update block.
        /// </summary>
        private bool? _enableVirtualDisplay = true;
        /// <summary>
        /// This is static so that static GetUpdatePath can read it. It starts empty, which the
        /// getter treats as not set.
        /// </summary>
        private static string _userUpdatePath = string.Empty;
        /// <summary>
        /// Static so GetUpdatePath can see it. GetUpdateSettings sets it from the machine update
        /// section, and it is null when that section has no path.
        /// </summary>
        private static string _systemWideUpdatePath = string.Empty;
        /// <summary>
        /// Stream option pairs, filled by GetStreamSettings. Unlike the video options, none of them
        /// is folded into the user field, so each is saved only when the user file or a setter
        /// supplied it.
        /// </summary>
        private bool? _userRealtime;
        private bool? _userShowResponseTime;
        private UserLockedOptions? _userLockedOption;
        private bool? _userShowOutlineBorder;
        private bool? _systemWideRealtime;
        private UserLockedOptions? _systemWideLockedOption;
        private bool? _systemWideShowResponseTime;
        private bool? _systemWideShowOutlineBorder;
        /// <summary>
        /// Codec pair. PreferredCodec falls back to H264, and in SaveSettings the user codec is the
        /// first value that can start a video section.
        /// </summary>
        private VideoCodec? _userCodec;
        private VideoCodec? _systemWideCodec;
        /// <summary>
        /// GetVideoSettings does not resolve the Fps pair itself, but it folds the max, min and
        /// step pairs below into their user fields.
        /// </summary>
        private double? _userFps;
        private double? _systemWideFps;
        private double? _userMaxFps;
        private double? _systemWideMaxFps;
        private double? _userMinFps;
        private double? _systemWideMinFps;
        private double? _userFpsStep;
        private double? _systemWideFpsStep;
        /// <summary>
        /// Quality pairs. The getters and the loader share the same fallbacks: 85 for the value,
        /// 100 max, 0 min and 1 step.
        /// </summary>
        private double? _userQuality;
        private double? _systemWideQuality;
        private double? _userMaxQuality;
        private double? _systemWideMaxQuality;
        private double? _userMinQuality;
        private double? _systemWideMinQuality;
        private double? _userQualityStep;
        private double? _systemWideQualityStep;
        /// <summary>
        /// Bitrate bound pairs. Unlike fps and quality they are not folded into the user fields, so
        /// a saved bitrate entry can carry one bound and a null for the other.
        /// </summary>
        private double? _userMaxBitrate;
        private double? _systemWideMaxBitrate;
        private double? _userMinBitrate;
        private double? _systemWideMinBitrate;
        /// <summary>
        /// Monitor count and extended display position pairs. After GetVideoSettings both user
        /// fields always hold a value.
        /// </summary>
        private int? _userMaxMonitorsSupported;
        private int? _systemWideMaxMonitorsSupported;
        private ExtendedDisplayPosition? _userExtendedDisplayPos;
        private ExtendedDisplayPosition? _systemWideExtendedDisplayPos;
        /// <summary>
        /// Restore-speaker pair, read only when the file's audio section has a local speaker entry.
        /// </summary>
        private bool? _userRestoreLocalSpeaker;
        private bool? _systemWiderRestoreLocalSpeaker;
        /// <summary>
        /// Discovery pairs. The loader replaces them only when the file has a value, so an element
        /// removed from a file between reloads keeps its old value in memory.
        /// </summary>
        private TimeSpan? _userDiscoverScanTime;
        private TimeSpan? _systemWideDiscoverScanTime;
        private int? _userDiscoverRetry;
        private int? _systemWideDiscoverRetry;
        /// <summary>
        /// Security pairs, filled by GetSecuritySettings. SaveSettings writes each user value only
        /// when it differs from the getter's fallback.
        /// </summary>
        private SecurityProtocolType? _userSecurityProtocols;
        private SecurityProtocolType? _systemWideSecurityProtocols;
        private bool? _userEnableSecurityPolicies;
        private bool? _systemWideEnableSecurityPolicies;
        private bool? _userEncryptProbeRequest;
        private bool? _systemWideEncryptProbeRequest;
        private bool? _userEncryptMessageChannel;
        private bool? _systemWideEncryptMessageChannel;
        private bool? _userValidateTrustedCertificate;
        private bool? _systemWideValidateTrustedCertificate;
        /// <summary>
        /// Machine tracer fields. They feed both the tracer getters and the fallbacks that
        /// GetGstTracerSettings applies to the user fields.
        /// </summary>
        private bool? _systemWideGstTraceLogging;
        private bool? _systemWideGstPipelineDiagram;
        private bool? _systemWideGstFramerateTracer;
        private double? _systemWideGstFramerateTracerRate;
        private bool? _systemWideGstBitrateTracer;
        private double? _systemWideGstBitRateTracerRate;
        private bool? _systemWideGstInterlatencyTracer;
        private bool? _systemWideGstProcTimeTracer;
        private bool? _systemWideGstScheduleTimeTracer;
        private bool? _systemWideGstQueueLevelTracer;
        private bool? _systemWideGstBufferTracer;
        /// <summary>
        /// Machine range fields for the two rate tracers. Each pairs with the user field of the
        /// same role, both in the getters and in the loader's fallbacks.
        /// </summary>
        private double? _systemWideGstFramerateTracerRateMaxlevel;
        private double? _systemWideGstFramerateTracerRateMinLevel;
        private double? _systemWideGstFramerateTracerRateStep;
        private double? _systemWideGstBitRateTracerRateMaxlevel;
        private double? _systemWideGstBitRateTracerRateMinLevel;
        private double? _systemWideGstBitRateTracerRateStep;

        /// <summary>
        /// The XML file is the active config name. The INI name is used only by the ConfigSettings
        /// readers.
        /// </summary>
        internal static string ZalberaConfigName => ZalberaConfigNameXml;

        /// <summary>
        /// The machine directory is created up front, so the INI reader gets an existing folder
        /// even on first run.
        /// </summary>
        public SettingsHelper()
        {
            // The path has to be set before SystemWideConfigPath is read in the check below,
            // because that property combines it. With the path still null, Path.Combine would
            // throw.
            SystemWideSettingsPath = GetSystemSettingsPath();
            // The INI reader is built before the XML check, so the machine INI is available
            // whether or not a machine XML file exists.
            SystemWideSettingsIni = new ConfigSettings(Path.Combine(SystemWideSettingsPath, ZalberaConfigNameIni));
            // Machine XML settings exist only when the machine file is present. Loaders check for
            // null before using them. The user XML settings always exist, so SaveSettings has a
            // target before any file is loaded.
            if (IsXmlFile(SystemWideConfigPath) &&
                File.Exists(SystemWideConfigPath))
            {
                // Only an empty object is created here, and Reload replaces it with the
                // deserialized machine file. If the file appears only after construction, Reload
                // creates the object then.
                SystemWideXmlSettings = new XmlSettings();
            }
            // Always created, so SaveSettings passes its null check even when Reload is never
            // called. Reload replaces it when the user file exists.
            UserXmlSettings = new XmlSettings();
            // Uses the static UserSettingsPath as it stands now. Redirecting that path later
            // changes UserConfigPath but not this reader.
            UserSettingsIni = new ConfigSettings(Path.Combine(UserSettingsPath, ZalberaConfigNameIni));
        }

        /// <summary>
        /// Asks DirectoryHelper for the machine folder and makes sure it exists. There is no
        /// exception handling here, so a failure to create the folder propagates out of the
        /// constructor.
        /// </summary>
        private static string GetSystemSettingsPath()
        {
            var machineWideAppDataDir = DirectoryHelper.GetSystemZalbeRaDirectory();
            // CreateDirectory does nothing if the folder already exists, so calling this on every
            // start is harmless.
            Directory.CreateDirectory(machineWideAppDataDir);
            return machineWideAppDataDir;
        }

        /// <summary>
        /// Null until a machine XML file is seen, either in the constructor or in Reload. Every
        /// loader checks it before reading.
        /// </summary>
        private XmlSettings SystemWideXmlSettings { get; set; }

        /// <summary>
        /// Starts as an empty object, and Reload replaces it with the deserialized user file.
        /// SaveSettings writes into whichever object is current, so parts of the file this class
        /// does not touch are saved back unchanged.
        /// </summary>
        private XmlSettings UserXmlSettings { get; set; }

        /// <summary>
        /// Looks only at the extension. A path with no extension returns false, as does null,
        /// because an empty or null extension never equals ".xml".
        /// </summary>
        private static bool IsXmlFile(string path)
        {
            // The comparison ignores case, so ".XML" and ".xml" both count.
            return string.Compare(Path.GetExtension(path), ".xml", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// If the user value is three spaces and the machine value is not blank, the getter returns
        /// the machine value. If both are blank, it returns an empty string.
        /// </summary>
        public string InputPath
        {
            get
            {
                // Whitespace-only user paths count as not set and fall through to the machine
                // value. The result is never null.
                if (!String.IsNullOrWhiteSpace(_userInputPath))
                {
                    return _userInputPath;
                }
                if (string.IsNullOrWhiteSpace(_systemWideInputPath))
                {
                    return string.Empty;
                }
                return _systemWideInputPath;
            }

            set
            {
                // The setter stores the value untouched, even when blank. The startup block in
                // SaveSettings writes any non-null value, including an empty string, while the
                // getter still shows the machine value.
                _userInputPath = value;
            }
        }

        /// <summary>
        /// Static, so reading or setting it needs no instance, and it reflects the last file loaded
        /// through any instance.
        /// </summary>
        public static ModeType Mode
        {
            get
            {
                // Released is used when neither file sets a mode. That makes GetUpdatePath ignore
                // any configured update path.
                return _userMode ?? _systemWideMode ?? ModeType.Released;
            }

            set
            {
                // The value goes into the static user field, so it also changes what GetUpdatePath
                // returns for every caller. A later Reload overwrites it with the user file's
                // Mode, or with null if the file omits it.
                _userMode = value;
            }
        }

        /// <summary>
        /// Static counterpart of InputPath with the same blank handling. GetUpdatePath reads it
        /// only outside Released mode.
        /// </summary>
        public static string UpdatePath
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_userUpdatePath))
                {
                    return _userUpdatePath;
                }
                if (string.IsNullOrWhiteSpace(_systemWideUpdatePath))
                {
                    return string.Empty;
                }
                return _systemWideUpdatePath;
            }

            set
            {
                // Stores into the static user field. SaveSettings writes any non-null value,
                // including an empty string, to the user update section.
                _userUpdatePath = value;
            }
        }

        public bool EnableUpdate
        {
            get
            {
                // Updates stay enabled unless a file says otherwise.
                return _userEnableUpdate ?? _systemWideEnableUpdate ?? true;
            }

            set
            {
                _userEnableUpdate = value;
            }
        }

        /// <summary>
        /// The install type is read from UpdaterViewModel on every get, so the fallback follows
        /// that flag if it changes at run time. For example, with no update values in either file,
        /// a machine-wide install reads false and a per-user install reads true.
        /// </summary>
        public bool AutoUpdate
        {
            get
            {
                // A machine-wide install defaults to no automatic update, while a per-user install
                // defaults to automatic update. Values from either file override both defaults.
                return UpdaterViewModel.IsMachineWideInstall ? _userAutoUpdate ?? _systemWideAutoUpdate ?? false : _userAutoUpdate ?? _systemWideAutoUpdate ?? true;
            }

            set
            {
                _userAutoUpdate = value;
            }
        }

        /// <summary>
        /// Falls back to true when neither update section sets it.
        /// </summary>
        public bool ForceFullUpdate
        {
            get
            {
                return _userFullUpdate ?? _systermWideFullUpdate ?? true;
            }

            set
            {
                _userFullUpdate = value;
            }
        }

        public bool EnableVirtualSpeaker
        {
            get
            {
                // This has no machine-wide fallback. Only the user file or the true default
                // applies.
                return _enableVirtualSpeaker ?? true;
            }

            set
            {
                // A value set here is written to the user update section on the next save, because
                // SaveSettings copies this field whenever it is non-null.
                _enableVirtualSpeaker = value;
            }
        }

        public bool? EnableVirtualDisplay
        {
            get
            {
                // Null is never returned, even though the type allows it. A null that was set
                // reads back as true.
                return _enableVirtualDisplay ?? true;
            }

            set
            {
                // Values set here share the field that the loaders fill from both files. The next
                // Reload overwrites them when either file carries a virtual display value.
                _enableVirtualDisplay = value;
            }
        }

        /// <summary>
        /// Declared nullable, but the getter always returns a bool. The user field's false start
        /// value blocks the machine value until a loader clears it.
        /// </summary>
        public bool? ForceCrestronAudioDriverEnabled
        {
            get
            {
                return _userForceCrestronAudioDriverEnabled ?? _systemForceCrestronAudioDriverEnabled ?? false;
            }

            set
            {
                _userForceCrestronAudioDriverEnabled = value;
            }
        }

        /// <summary>
        /// Reading this property stores the resolved value back into the user field. After the
        /// first read the machine value can no longer reach it, and the next save writes it into
        /// the user startup section as though the user had chosen it.
        /// </summary>
        public bool? IsKeyboardShortcusEnabled
        {
            get
            {
                return _userKeyboardShortcus = _userKeyboardShortcus ?? _systemKeyboardShortcus ?? false;
            }

            set
            {
                _userKeyboardShortcus = value;
            }
        }

        /// <summary>
        /// Falls back to true. Only the user field decides whether SaveSettings writes an audio
        /// entry.
        /// </summary>
        public bool RestoreLocalSpeaker
        {
            get
            {
                return _userRestoreLocalSpeaker ?? _systemWiderRestoreLocalSpeaker ?? true;
            }

            set
            {
                _userRestoreLocalSpeaker = value;
            }
        }

        /// <summary>
        /// Real time defaults to on. The stream loader fills both fields directly from the two
        /// files.
        /// </summary>
        public bool IsRealtime
        {
            get
            {
                return _userRealtime ?? _systemWideRealtime ?? true;
            }

            set
            {
                _userRealtime = value;
            }
        }

        /// <summary>
        /// Off unless either stream section turns it on.
        /// </summary>
        public bool ShowResponseTime
        {
            get
            {
                return _userShowResponseTime ?? _systemWideShowResponseTime ?? false;
            }

            set
            {
                _userShowResponseTime = value;
            }
        }

        /// <summary>
        /// Falls back to Stop when neither stream section names an option.
        /// </summary>
        public UserLockedOptions UserLockedOption
        {
            get
            {
                return _userLockedOption ?? _systemWideLockedOption ?? UserLockedOptions.Stop;
            }

            set
            {
                _userLockedOption = value;
            }
        }

        /// <summary>
        /// After GetVideoSettings the user field already holds the resolved value, so the machine
        /// and 100 fallbacks here matter only before the first Reload.
        /// </summary>
        public double QualityMaxLevel
        {
            get
            {
                return _userMaxQuality ?? _systemWideMaxQuality ?? 100;
            }
            set
            {
                _userMaxQuality = value;
            }
        }

        public double QualityMinLevel
        {
            get
            {
                return _userMinQuality ?? _systemWideMinQuality ?? 0;
            }
            set
            {
                _userMinQuality = value;
            }
        }

        public double QualityStep
        {
            get
            {
                return _userQualityStep ?? _systemWideQualityStep ?? 1;
            }
            set
            {
                _userQualityStep = value;
            }
        }

        /// <summary>
        /// Not folded into the user field by the loader, so the machine value and 85 still apply
        /// after a Reload when the user file has no quality entry.
        /// </summary>
        public double Quality
        {
            get
            {
                return _userQuality ?? _systemWideQuality ?? 85;
            }
            set
            {
                _userQuality = value;
            }
        }

        /// <summary>
        /// Each bitrate bound resolves on its own. A user file that sets only Max still takes Min
        /// from the machine file or from 0.
        /// </summary>
        public double BitrateMaxLevel
        {
            get
            {
                return _userMaxBitrate ?? _systemWideMaxBitrate ?? 100;
            }
            set
            {
                _userMaxBitrate = value;
            }
        }

        public double BitrateMinLevel
        {
            get
            {
                return _userMinBitrate ?? _systemWideMinBitrate ?? 0;
            }
            set
            {
                _userMinBitrate = value;
            }
        }

        /// <summary>
        /// A codec in the user file or set here is the first value SaveSettings checks when it
        /// builds the video section.
        /// </summary>
        public VideoCodec PreferredCodec
        {
            get
            {
                return _userCodec ?? _systemWideCodec ?? VideoCodec.H264;
            }
            set
            {
                _userCodec = value;
            }
        }

        /// <summary>
        /// GetVideoSettings folds the same Defaults.FpsMax into the user field, so this getter and
        /// the loader agree.
        /// </summary>
        public double FpsMaxLevel
        {
            get
            {
                return _userMaxFps ?? _systemWideMaxFps ?? Defaults.FpsMax;
            }
            set
            {
                _userMaxFps = value;
            }
        }

        /// <summary>
        /// The loader folds the same fallback of 1 into the user field.
        /// </summary>
        public double FpsMinLevel
        {
            get
            {
                return _userMinFps ?? _systemWideMinFps ?? 1;
            }
            set
            {
                _userMinFps = value;
            }
        }

        public double FpsStep
        {
            get
            {
                return _userFpsStep ?? _systemWideFpsStep ?? 1;
            }
            set
            {
                _userFpsStep = value;
            }
        }

        /// <summary>
        /// Not resolved into the user field, so a user Fps that is set is what makes SaveSettings
        /// write the frame rate entry.
        /// </summary>
        public double Fps
        {
            get
            {
                return _userFps ?? _systemWideFps ?? Defaults.Fps;
            }
            set
            {
                _userFps = value;
            }
        }

        /// <summary>
        /// On by default. The startup loader assigns the user field even when the element is
        /// missing, which lets the machine value through.
        /// </summary>
        public bool IsAutoDiscoveryEnabled
        {
            get
            {
                return _userAutoDiscovery ?? _systemWideAutoDiscovery ?? true;
            }

            set
            {
                _userAutoDiscovery = value;
            }
        }

        /// <summary>
        /// Has no machine counterpart or fallback. The startup loader sets it only from the user
        /// file, and SaveSettings writes any non-null value.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Declared nullable. SaveSettings tests HasValue on this resolved result, not on the user
        /// field.
        /// </summary>
        public int? SessionDelegationOption
        {
            get
            {
                return _userSessionDelegationOption ?? _systemWidesessionDelegationOption ?? Defaults.SessionDelegationOption;
            }
            set
            {
                _userSessionDelegationOption = value;
            }
        }

        public string InitialInstallSetupVal
        {
            get
            {
                // This has no built-in default, so the result is null when neither file sets it.
                // SaveSettings then skips it.
                return _userInitialInstallSetupVal ?? _systemWideInitialInstallSetupVal;
            }
            set
            {
                // SaveSettings writes a set value to the user startup section whenever it is
                // non-null.
                _userInitialInstallSetupVal = value;
            }
        }

        /// <summary>
        /// Defaults to showing the dialog.
        /// </summary>
        public bool IsShowConnectDialogOnStartupEnabled
        {
            get
            {
                return _userShowConnectDialog ?? _systemWideShowConnectDialog ?? true;
            }
            set
            {
                _userShowConnectDialog = value;
            }
        }

        /// <summary>
        /// Defaults to showing the agreement. PopulateSettings passes it on as
        /// IsShowAgreementDialog.
        /// </summary>
        public bool IsShowAgreementOnStartupEnabled
        {
            get
            {
                return _userAgreementOnStartupEnabled ?? _systemWideAgreementOnStartupEnabled ?? true;
            }
            set
            {
                _userAgreementOnStartupEnabled = value;
            }
        }

        public string LocalCulture
        {
            get
            {
                // The current UI culture is the last fallback, so the result is never blank.
                return !string.IsNullOrWhiteSpace(_userLocalCulture) ? _userLocalCulture : (string.IsNullOrWhiteSpace(_systemWideLocalCulture) ? System.Globalization.CultureInfo.CurrentUICulture.Name : _systemWideLocalCulture);
            }
            set
            {
                // Blank values set here are stored but ignored by the getter. SaveSettings still
                // writes any non-null value into the startup section.
                _userLocalCulture = value;
            }
        }

        /// <summary>
        /// Info when neither file sets a level. Reload assigns both fields directly, null included.
        /// </summary>
        public Log.MessageType Logging
        {
            get
            {
                return _userLogging ?? _systemWideLogging ?? Log.MessageType.Info;
            }
            set
            {
                _userLogging = value;
            }
        }

        /// <summary>
        /// Off by default. Both fields change only when the matching file has a crash monitor
        /// section.
        /// </summary>
        public bool EnableCrashMonitor
        {
            get
            {
                return _userEnableCrashMonitor ?? _systemWideEnableCrashMonitor ?? false;
            }
            set
            {
                _userEnableCrashMonitor = value;
            }
        }

        public string CrashMonitorArgs
        {
            get
            {
                // Blank args from either file resolve to an empty string, never null.
                return !string.IsNullOrWhiteSpace(_userCrashMonitorArgs) ? _userCrashMonitorArgs : (string.IsNullOrWhiteSpace(_systemWideCrashMonitorArgs) ? "" : _systemWideCrashMonitorArgs);
            }
            set
            {
                _userCrashMonitorArgs = value;
            }
        }

        /// <summary>
        /// True by default. SaveSettings writes the user value only when it is false.
        /// </summary>
        public bool EnableSecurityPolicies
        {
            get
            {
                return _userEnableSecurityPolicies ?? _systemWideEnableSecurityPolicies ?? true;
            }

            set
            {
                _userEnableSecurityPolicies = value;
            }
        }

        /// <summary>
        /// SystemDefault is the fallback, and it is also the value SaveSettings leaves out of the
        /// user file.
        /// </summary>
        public SecurityProtocolType SecurityProtocols
        {
            get
            {
                return _userSecurityProtocols ?? _systemWideSecurityProtocols ?? SecurityProtocolType.SystemDefault;
            }

            set
            {
                _userSecurityProtocols = value;
            }
        }

        /// <summary>
        /// Off by default, so only a user value of true is saved.
        /// </summary>
        public bool EncryptProbeRequest
        {
            get
            {
                return _userEncryptProbeRequest ?? _systemWideEncryptProbeRequest ?? false;
            }

            set
            {
                _userEncryptProbeRequest = value;
            }
        }

        /// <summary>
        /// On by default, so only a user value of false is saved.
        /// </summary>
        public bool EncryptMessageChannel
        {
            get
            {
                return _userEncryptMessageChannel ?? _systemWideEncryptMessageChannel ?? true;
            }

            set
            {
                _userEncryptMessageChannel = value;
            }
        }

        /// <summary>
        /// Off by default, so only a user value of true is saved.
        /// </summary>
        public bool ValidateTrustedCertificate
        {
            get
            {
                return _userValidateTrustedCertificate ?? _systemWideValidateTrustedCertificate ?? false;
            }

            set
            {
                _userValidateTrustedCertificate = value;
            }
        }

        /// <summary>
        /// On by default. It is saved whenever the user field has a value.
        /// </summary>
        public bool ShowOutlineBorder
        {
            get
            {
                return _userShowOutlineBorder ?? _systemWideShowOutlineBorder ?? true;
            }

            set
            {
                _userShowOutlineBorder = value;
            }
        }

        /// <summary>
        /// After a Reload the user field is already resolved, so the machine field and Defaults
        /// here matter only before the first load.
        /// </summary>
        public int MaxMonitorsSupported
        {
            get
            {
                return _userMaxMonitorsSupported ?? _systemWideMaxMonitorsSupported ?? Defaults.MaxMonitorsSupported;
            }

            set
            {
                _userMaxMonitorsSupported = value;
            }
        }

        /// <summary>
        /// Right is the fallback both here and in GetVideoSettings.
        /// </summary>
        public ExtendedDisplayPosition ExtendedDisplayPos
        {
            get
            {
                return _userExtendedDisplayPos ?? _systemWideExtendedDisplayPos ?? ExtendedDisplayPosition.Right;
            }
            set
            {
                _userExtendedDisplayPos = value;
            }
        }

        public TimeSpan DiscoverScanTime
        {
            get
            {
                // The built-in default comes from Defaults.DiscoverScanTime. SaveSettings compares
                // against the same value to decide whether to store it.
                return _userDiscoverScanTime ?? _systemWideDiscoverScanTime ?? Defaults.DiscoverScanTime;
            }
            set
            {
                // Setting the default value here leaves nothing to save, because SaveSettings
                // skips a scan time equal to Defaults.DiscoverScanTime.
                _userDiscoverScanTime = value;
            }
        }

        public int DiscoverRetry
        {
            get
            {
                // The default of 2 must stay in step with the check in SaveSettings that skips
                // storing 2.
                return _userDiscoverRetry ?? _systemWideDiscoverRetry ?? Defaults.DiscoverRetry;
            }
            set
            {
                _userDiscoverRetry = value;
            }
        }

        /// <summary>
        /// The loader never resolves the user field, so it stays null unless the user file or this
        /// setter sets it. While it is null, SaveSettings writes no tracer section.
        /// </summary>
        public bool GstTracing
        {
            get
            {
                return _userGstTracing ?? _systemWideGstTracing ?? false;
            }
            set
            {
                // Setting this, even to false, makes the next save write the complete tracer block
                // from the user fields.
                _userGstTracing = value;
            }
        }

        public bool GstTraceLogging
        {
            get
            {
                return _userGstTraceLogging ?? _systemWideGstTraceLogging ?? false;
            }
            set
            {
                _userGstTraceLogging = value;
            }
        }

        public bool GstPipelineDiagram
        {
            get
            {
                return _userGstPipelineDiagram ?? _systemWideGstPipelineDiagram ?? false;
            }
            set
            {
                _userGstPipelineDiagram = value;
            }
        }

        /// <summary>
        /// After a Reload the user field is resolved from the machine GstTracing flag, so the
        /// machine frame rate tracer field here is reached only before the first load.
        /// </summary>
        public bool GstFramerateTracer
        {
            get
            {
                return _userGstFramerateTracer ?? _systemWideGstFramerateTracer ?? true;
            }
            set
            {
                _userGstFramerateTracer = value;
            }
        }

        /// <summary>
        /// The rate falls back to Defaults.GstFramerateTracerRate. The loader leaves the user rate
        /// unresolved, so this chain still applies after a Reload.
        /// </summary>
        public double GstFramerateTracerRate
        {
            get
            {
                return _userGstFramerateTracerRate ?? _systemWideGstFramerateTracerRate ?? Defaults.GstFramerateTracerRate;
            }
            set
            {
                _userGstFramerateTracerRate = value;
            }
        }

        public double GstFramerateTracerRateMaxLevel
        {
            get
            {
                return _userGstFramerateTracerRateMaxLevel ?? _systemWideGstFramerateTracerRateMaxlevel ?? Defaults.GstFramerateTracerRateMaxLevel;
            }
            set
            {
                _userGstFramerateTracerRateMaxLevel = value;
            }
        }

        public double GstFramerateTracerRateMinLevel
        {
            get
            {
                return _userGstFramerateTracerRateMinLevel ?? _systemWideGstFramerateTracerRateMinLevel ?? 1;
            }
            set
            {
                _userGstFramerateTracerRateMinLevel = value;
            }
        }

        public double GstFramerateTracerRateStep
        {
            get
            {
                return _userGstFramerateTracerRateStep ?? _systemWideGstFramerateTracerRateStep ?? 1;
            }
            set
            {
                _userGstFramerateTracerRateStep = value;
            }
        }

        /// <summary>
        /// Off by default. The loader resolves the user field through the same chain.
        /// </summary>
        public bool GstBitrateTracer
        {
            get
            {
                return _userGstBitrateTracer ?? _systemWideGstBitrateTracer ?? false;
            }
            set
            {
                _userGstBitrateTracer = value;
            }
        }

        public double GstBitrateTracerRate
        {
            get
            {
                return _userGstBitrateTracerRate ?? _systemWideGstBitRateTracerRate ?? Defaults.GstBitrateTracerRate;
            }
            set
            {
                _userGstBitrateTracerRate = value;
            }
        }

        public double GstBitrateTracerRateMaxLevel
        {
            get
            {
                return _userGstBitrateTracerRateMaxLevel ?? _systemWideGstBitRateTracerRateMaxlevel ?? Defaults.GstBitrateTracerRateMaxLevel;
            }
            set
            {
                _userGstBitrateTracerRateMaxLevel = value;
            }
        }

        public double GstBitrateTracerRateMinLevel
        {
            get
            {
                return _userGstBitrateTracerRateMinLevel ?? _systemWideGstBitRateTracerRateMinLevel ?? 1;
            }
            set
            {
                _userGstBitrateTracerRateMinLevel = value;
            }
        }

        public double GstBitrateTracerRateStep
        {
            get
            {
                return _userGstBitrateTracerRateStep ?? _systemWideGstBitRateTracerRateStep ?? 1;
            }
            set
            {
                _userGstBitrateTracerRateStep = value;
            }
        }

        /// <summary>
        /// The remaining tracer switches all default to off, and the loader has already folded
        /// machine values into their user fields.
        /// </summary>
        public bool GstInterlatencyTracer
        {
            get
            {
                return _userGstInterlatencyTracer ?? _systemWideGstInterlatencyTracer ?? false;
            }
            set
            {
                _userGstInterlatencyTracer = value;
            }
        }

        public bool GstProcTimeTracer
        {
            get
            {
                return _userGstProcTimeTracer ?? _systemWideGstProcTimeTracer ?? false;
            }
            set
            {
                _userGstProcTimeTracer = value;
            }
        }

        public bool GstScheduleTimeTracer
        {
            get
            {
                return _userGstScheduleTimeTracer ?? _systemWideGstScheduleTimeTracer ?? false;
            }
            set
            {
                _userGstScheduleTimeTracer = value;
            }
        }

        public bool GstQueueLevelTracer
        {
            get
            {
                return _userGstQueueLevelTracer ?? _systemWideGstQueueLevelTracer ?? false;
            }
            set
            {
                _userGstQueueLevelTracer = value;
            }
        }

        public bool GstBufferTracer
        {
            get
            {
                return _userGstBufferTracer ?? _systemWideGstBufferTracer ?? false;
            }
            set
            {
                _userGstBufferTracer = value;
            }
        }

        public string DefaultDisplay
        {
            get
            {
                // An empty string from a file is kept as is. Only null falls through to the
                // machine value and then to "Primary".
                return _userDefaultDisplay ?? _systemWideDefaultDisplay ?? "Primary";
            }
            set
            {
                // A value set here is written only when it is non-empty. Setting an empty string
                // leaves the display in a reused startup section unchanged.
                _userDefaultDisplay = value;
            }
        }

        /// <summary>
        /// Startup, update, stream and audio reuse the loaded section objects and are left
        /// untouched when no user value applies. Tracing, video, discover and security are assigned
        /// on every save, and null when no user value qualifies, so those sections are dropped. The
        /// sections are handled in a fixed order, ending with the write to disk.
        /// </summary>
        public void SaveSettings()
        {
            // Nothing is saved when there is no user XML object to write into.
            if (UserXmlSettings == null) return;
            try
            {
                // save sections user did changed. Make sure that user does not override machine-side configuration
                UserXmlSettings.Mode = _userMode;
                // As with Mode just above, the user value is copied even when null. A user who
                // never chose a level therefore passes null into the saved object.
                UserXmlSettings.Logging = _userLogging;
                // Crash monitor settings are written only when enabled or when args are present. A
                // disabled monitor with no args removes the section from the user file.
                if (_userEnableCrashMonitor.HasValue)
                {
                    // With Enable false and args of "-v", the section is written with Enable
                    // false. With Enable false and blank args, it is removed. When Enable has no
                    // value at all, the loaded section is left as it was.
                    if (_userEnableCrashMonitor.Value || !string.IsNullOrWhiteSpace(_userCrashMonitorArgs))
                    {
                        UserXmlSettings.CrashMonitorSettings = new CrashMonitorSettings { Enable = _userEnableCrashMonitor, Args = _userCrashMonitorArgs };
                    }
                    else
                    {
                        UserXmlSettings.CrashMonitorSettings = null;
                    }
                }
                // SessionDelegationOption falls back to 2 and is therefore never null. Because of
                // that, this condition always holds and the startup section is always written.
                if (!string.IsNullOrEmpty(_userInputPath) ||
                     _userAutoDiscovery.HasValue ||
                     _userShowConnectDialog.HasValue ||
                    !string.IsNullOrWhiteSpace(_userLocalCulture) ||
                    !string.IsNullOrEmpty(UserName) ||
                    SessionDelegationOption.HasValue ||
                    !string.IsNullOrEmpty(InitialInstallSetupVal) ||
                    _userAgreementOnStartupEnabled.HasValue ||
                    !string.IsNullOrEmpty(_userDefaultDisplay) ||
                     _userForceCrestronAudioDriverEnabled.HasValue)
                {
                    // The startup section loaded from the user file is reused when there is one,
                    // so startup fields not touched below keep their loaded values instead of
                    // being dropped.
                    var startup = UserStartupSettings ?? new StartupSettings();
                    // A non-null value is written even when empty, replacing the path in the
                    // reused section.
                    if (_userInputPath != null)
                    {
                        startup.InputPath = _userInputPath;
                    }
                    if (_userAutoDiscovery.HasValue)
                    {
                        startup.IsAutoDiscoveryEnabled = _userAutoDiscovery;
                    }
                    // This checks _isVirtualDisplayEnabled but writes _enableVirtualDisplay. The
                    // two fields are set by different loaders and can disagree.
                    if(_isVirtualDisplayEnabled.HasValue)
                    {
                        startup.IsVirtualDisplayEnabled = _enableVirtualDisplay;
                    }
                    // The field starts false, and each read of IsKeyboardShortcusEnabled fills it
                    // with a resolved value. This branch therefore runs unless the loader has just
                    // set the field to null.
                    if(_userKeyboardShortcus.HasValue)
                    {
                        startup.KeyboardShortcuts = _userKeyboardShortcus;
                    }
                    // This field also starts false, so the audio driver choice is written on every
                    // save unless a user startup section without it was just loaded.
                    if(_userForceCrestronAudioDriverEnabled.HasValue)
                    {
                        startup.ForceCrestronAudioDriver = _userForceCrestronAudioDriverEnabled;
                    }
                    if (_userShowConnectDialog.HasValue)
                    {
                        startup.IsShowConnectDialogOnStartupEnabled = _userShowConnectDialog;
                    }
                    if (_userLocalCulture != null)
                    {
                        startup.LocalCulture = _userLocalCulture;
                    }
                    // UserName has no blank check, so an empty name is written too.
                    if (UserName != null)
                    {
                        startup.UserName = UserName;
                    }
                    // The resolved getter is used here, so a value that came from the machine file
                    // or Defaults is copied into the user file. From then on it takes the user's
                    // precedence.
                    if (SessionDelegationOption.HasValue)
                    {
                        startup.PersistentSessionDelegation = SessionDelegationOption;
                    }
                    // This also uses the resolved getter, so a machine InitialInstallSetupVal is
                    // copied into the user startup section.
                    if (InitialInstallSetupVal != null)
                    {
                        startup.InitialInstallSetupVal = InitialInstallSetupVal;
                    }
                    if (_userAgreementOnStartupEnabled.HasValue)
                    {
                        startup.IsShowAgreementDialogOnStartup = _userAgreementOnStartupEnabled;
                    }
                    // Only a non-empty name is written. An empty user value leaves whatever
                    // display the reused section already holds.
                    if (!string.IsNullOrEmpty(_userDefaultDisplay))
                    {
                        startup.DefaultDisplay = _userDefaultDisplay;
                    }

                    // The section is assigned back even when it is the loaded object, which covers
                    // the case where a new StartupSettings was created above.
                    UserXmlSettings.StartupSettings = startup;
                }
                // UPDATE
                if (_userEnableUpdate.HasValue || _userAutoUpdate.HasValue ||  _userFullUpdate.HasValue || !string.IsNullOrWhiteSpace(_userUpdatePath) || _enableVirtualDisplay.HasValue)
                {
                    // _enableVirtualDisplay starts true and the loaders assign it only non-null
                    // values, so this block runs on every save unless the EnableVirtualDisplay
                    // setter stored null.
                    var update = UserUpdateSettings ?? new UpdateSettings();
                    if (_userEnableUpdate.HasValue)
                    {
                        update.EnableUpdate = _userEnableUpdate;
                    }
                    if (_userAutoUpdate.HasValue)
                    {
                        update.AutoUpdate = _userAutoUpdate;
                    }
                    if (_userFullUpdate.HasValue)
                    {
                        update.ForceFullUpdate = _userFullUpdate;
                    }
                    // Written only when the user update section or the setter supplied a value.
                    // The getter's true fallback is never saved.
                    if(_enableVirtualSpeaker.HasValue)
                    {
                        update.EnableVirtualSpeaker = _enableVirtualSpeaker;
                    }
                    if(_enableVirtualDisplay.HasValue)
                    {
                        // The shared field is written to the VirtualDisplay member, which Reload
                        // reads back ahead of the startup section's value.
                        update.VirtualDisplay = _enableVirtualDisplay;
                    }
                    // The static field starts as an empty string, not null, so an empty path is
                    // written here. The exception is when the last loaded user update section had
                    // no path, which set the field to null.
                    if (_userUpdatePath != null)
                    {
                        update.UpdatePath = _userUpdatePath;
                    }
                    UserXmlSettings.UpdateSettings = update;
                }
                // STREAM
                if (_userRealtime.HasValue ||
                   _userLockedOption.HasValue ||
                   _userShowResponseTime.HasValue ||
                       _userShowOutlineBorder.HasValue
                   )
                {
                    // Reusing the loaded section keeps any stream values this class does not
                    // manage. Each of the four fields below overwrites only when it has a value.
                    var stream = UserStreamSettings ?? new StreamSettings();
                    if (_userRealtime.HasValue)
                    {
                        stream.IsRealTime = _userRealtime;
                    }
                    if (_userLockedOption.HasValue)
                    {
                        stream.UserLockedOption = _userLockedOption;
                    }
                    if (_userShowResponseTime.HasValue)
                    {
                        stream.ShowResponseTime = _userShowResponseTime;
                    }
                    if (_userShowOutlineBorder.HasValue)
                    {
                        stream.ShowOutlineBorder = _userShowOutlineBorder;
                    }
                    UserXmlSettings.StreamSettings = stream;
                }

                if (_userRestoreLocalSpeaker.HasValue)
                {
                    // Only the user field triggers this, so a restore value that came from the
                    // machine file is never copied into the user file.
                    var audio = UserAudioSettings ?? new AudioSettings();
                    // The local speaker entry is replaced as a whole, and the rest of the loaded
                    // audio section is kept.
                    audio.AudioLocalSpeakerSettings = new AudioLocalSpeakerSettings { RestoreLocalSpeaker = _userRestoreLocalSpeaker };
                    UserXmlSettings.AudioSettings = audio;
                }

                // GST TRACER
                GstTracingSettings tracing = null;
                // The whole tracer block is written only when the user set GstTracing. The loader
                // has already filled most of the other user tracer fields with resolved values, so
                // this writes a complete block rather than only the user's own changes.
                if (_userGstTracing.HasValue)
                {
                    // Reuses the loaded tracer section, so anything in it that this class does not
                    // set survives. The fields below are all replaced.
                    tracing = UserGstTracingSettings ?? new GstTracingSettings();
                    tracing.GstTracing = _userGstTracing;
                    tracing.GstTraceLogging = _userGstTraceLogging;
                    tracing.GstPipelineDiagram = _userGstPipelineDiagram;
                    // Both rate tracer entries are rebuilt. Their Rate comes from the user rate
                    // fields, which the loader never resolves, so a rate missing from the user
                    // file is saved as null.
                    tracing.GstFramerateTracerSettings = new GstRateTracerSettings
                    {
                        On = _userGstFramerateTracer,
                        Rate = _userGstFramerateTracerRate,
                        Max = _userGstFramerateTracerRateMaxLevel,
                        Min = _userGstFramerateTracerRateMinLevel,
                        Step = _userGstFramerateTracerRateStep
                    };
                    tracing.GstBitrateTracerSettings = new GstRateTracerSettings
                    {
                        On = _userGstBitrateTracer,
                        Rate = _userGstBitrateTracerRate,
                        Max = _userGstBitrateTracerRateMaxLevel,
                        Min = _userGstBitrateTracerRateMinLevel,
                        Step = _userGstBitrateTracerRateStep
                    };
                    tracing.GstInterlatencyTracer = _userGstInterlatencyTracer;
                    tracing.GstProctimeTracer = _userGstProcTimeTracer;
                    tracing.GstScheduletimeTracer = _userGstScheduleTimeTracer;
                    tracing.GstQueuelevelTracer = _userGstQueueLevelTracer;
                    tracing.GstBufferTracer = _userGstBufferTracer;
                }
                // Assigning null here removes any tracer section from the user file whenever the
                // user did not set GstTracing. Each save rebuilds this section from scratch.
                UserXmlSettings.GstTracingSettings = tracing;

                // VIDEO
                VideoSettings video = null;

                // Each video subsection is written only when its lead value is set by the user.
                // Max, min and step travel with it. The loader already filled those from the
                // machine file or the defaults, so a save with only Fps set still writes all four
                // values, for example 25/30/1/1.
                if (_userCodec.HasValue)
                {
                    // The codec branch runs first, so it picks either the loaded user video
                    // section or a new object that the later branches then share.
                    video = UserVideoSettings ?? new VideoSettings();
                    video.Codec = _userCodec;
                }
                if (_userFps.HasValue)
                {
                    // The loaded user video section takes priority and every change lands on it.
                    // Otherwise all the changes share the one object created by whichever branch
                    // ran first.
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    // A user file with only Fps 25 and a machine range of 60, 5 and 5 saves Fps 25
                    // with Max 60, Min 5 and Step 5. That happens because the loader folded those
                    // machine values into the user fields.
                    video.FrameRateSettings = new FrameRateSettings { Fps = _userFps, Max = _userMaxFps, Min = _userMinFps, Step = _userFpsStep };
                }
                if (_userQuality.HasValue)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    video.QualitySettings = new QualitySettings { Quality = _userQuality, Max = _userMaxQuality, Min = _userMinQuality, Step = _userQualityStep };
                }
                if (_userMaxBitrate.HasValue || _userMinBitrate.HasValue)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    // The loader resolves neither bound, so if only one is set the other is saved
                    // as null.
                    video.BitrateSettings = new BitrateSettings { Max = _userMaxBitrate, Min = _userMinBitrate };
                }
                if (_userExtendedDisplayPos.HasValue)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    // Once GetVideoSettings has run this field always holds a value. This branch
                    // therefore runs on every save, and a video section is written even when the
                    // user changed nothing in it.
                    video.ExtendedDisplayPosition = _userExtendedDisplayPos;
                }
                if (_userMaxMonitorsSupported.HasValue)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    video.MaxMonitors = _userMaxMonitorsSupported;
                }
                // When no user video value is set, this stores null and the video section is
                // dropped from the user file.
                UserXmlSettings.VideoSettings = video;

                // DISCOVER
                UserXmlSettings.DiscoverSettings = null;
                // Clearing first means the loaded discover section is never reused. The section
                // exists afterwards only if at least one user value differs from its default.
                if (_userDiscoverScanTime.HasValue && _userDiscoverScanTime.Value != Defaults.DiscoverScanTime)
                {
                    UserXmlSettings.DiscoverSettings = new DiscoverSettings { ScanTime = _userDiscoverScanTime };
                }
                // Retry is stored only when it is not 2, the same fallback the DiscoverRetry
                // getter uses. It joins the scan time entry if one was created above.
                if (_userDiscoverRetry.HasValue && _userDiscoverRetry.Value != Defaults.DiscoverRetry)
                {
                    if (UserXmlSettings.DiscoverSettings == null)
                    {
                        UserXmlSettings.DiscoverSettings = new DiscoverSettings();
                    }
                    UserXmlSettings.DiscoverSettings.Retry = _userDiscoverRetry;
                }

                // SECURITY
                SecurityPolicesSettings securitySettings = null;
                // Each security value is written only when it differs from the getter fallback:
                // Enable false, protocols other than SystemDefault, probe encryption true, channel
                // encryption false, certificate validation true. A user file that matches every
                // fallback gets no security section at all.
                if (_userEnableSecurityPolicies.HasValue && !_userEnableSecurityPolicies.Value)
                {
                    // A user Enable of false creates the section with only Enable set. A user
                    // Enable of true leaves it out, and the next value that differs from its
                    // fallback creates the section instead.
                    securitySettings = new SecurityPolicesSettings
                    {
                        Enable = _userEnableSecurityPolicies
                    };
                }
                // The protocol flags are stored as one value, so any combination other than
                // SystemDefault is kept exactly as chosen.
                if (_userSecurityProtocols.HasValue && _userSecurityProtocols.Value != SecurityProtocolType.SystemDefault)
                {
                    if (securitySettings == null)
                    {
                        securitySettings = new SecurityPolicesSettings();
                    }
                    securitySettings.SecurityProtocols = _userSecurityProtocols;
                }
                if (_userEncryptProbeRequest.HasValue && _userEncryptProbeRequest.Value)
                {
                    if (securitySettings == null)
                    {
                        securitySettings = new SecurityPolicesSettings();
                    }
                    securitySettings.IsEncryptProbeRequest = _userEncryptProbeRequest;
                }
                if (_userEncryptMessageChannel.HasValue && !_userEncryptMessageChannel.Value)
                {
                    if (securitySettings == null)
                    {
                        securitySettings = new SecurityPolicesSettings();
                    }
                    securitySettings.IsEncryptMessageChannel = _userEncryptMessageChannel;
                }
                if (_userValidateTrustedCertificate.HasValue && _userValidateTrustedCertificate.Value)
                {
                    if (securitySettings == null)
                    {
                        securitySettings = new SecurityPolicesSettings();
                    }
                    securitySettings.IsValidateTrustedCertificate = _userValidateTrustedCertificate;
                }
                // A null here removes the security section from the user file. Nothing from the
                // loaded user security section is merged back in.
                UserXmlSettings.SecurityPoliciesSettings = securitySettings;

                // The save goes only to the per-user path. The machine-wide file is never written
                // from here.
                UserXmlSettings.Save(UserConfigPath);
            }
            catch (Exception e)
            {
                // Every failure during the save is logged and swallowed, so callers cannot tell
                // whether the file was written.
                Log.Error(Tag, "SettingsHelper.SaveSettings, EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Builds a fully populated XmlSettings object and saves it as config.default.xml in the
        /// user settings folder. Failures are logged and swallowed as in SaveSettings, so a missing
        /// folder or a write error shows up only in the log.
        /// </summary>
        private void SaveDefaults()
        {
            try
            {
                // This writes a reference file of built-in defaults next to the user config. Note
                // that some values differ from the getter fallbacks: bitrate 8500/250 here against
                // 100/0 in the getters, and virtual display false here against true.
                var settings = new XmlSettings
                {
                    Mode = ModeType.Released,
                    Logging = Log.MessageType.Info,
                    CrashMonitorSettings = new CrashMonitorSettings { Enable = false },
                    SecurityPoliciesSettings = new SecurityPolicesSettings
                    {
                        Enable = true,
                        SecurityProtocols = SecurityProtocolType.SystemDefault,
                        IsEncryptProbeRequest = false,
                        IsEncryptMessageChannel = true,
                        IsValidateTrustedCertificate = false
                    },
                    StartupSettings = new StartupSettings
                    {
                        InputPath = "c:\\\\crestron.roomlist",
                        IsAutoDiscoveryEnabled = true,
                        IsShowConnectDialogOnStartupEnabled = true,
                        IsVirtualDisplayEnabled = false
                    },
                    UpdateSettings = new UpdateSettings
                    {
                        EnableUpdate = true,
                        AutoUpdate = false,
                        ForceFullUpdate = true,
                        UpdatePath = "https://packages.example/blob/packages/win"
                    },
                    StreamSettings = new StreamSettings
                    {
                        IsRealTime = true,
                        UserLockedOption = UserLockedOptions.Stop,
                        ShowResponseTime = false
                    },
                    AudioSettings = new AudioSettings
                    {
                        AudioLocalSpeakerSettings = new AudioLocalSpeakerSettings
                        {
                            RestoreLocalSpeaker = true
                        }
                    },
                    VideoSettings = new VideoSettings
                    {
                        Codec = VideoCodec.H264,
                        FrameRateSettings = new FrameRateSettings { Fps = Defaults.Fps, Max = Defaults.FpsMax, Min = 1, Step = 1 },
                        QualitySettings = new QualitySettings { Quality = 85, Max = 100, Min = 0, Step = 1 },
                        BitrateSettings = new BitrateSettings { Max = 8500, Min = 250 },
                        MaxMonitors = Defaults.MaxMonitorsSupported,
                        ExtendedDisplayPosition = ExtendedDisplayPosition.Right
                    },
                    DiscoverSettings = new DiscoverSettings
                    {
                        ScanTime = Defaults.DiscoverScanTime,
                        Retry = Defaults.DiscoverRetry
                    },
                    GstTracingSettings = new GstTracingSettings
                    {
                        GstTracing = false,
                        GstTraceLogging = false,
                        GstPipelineDiagram = false,
                        GstFramerateTracerSettings = new GstRateTracerSettings
                        {
                            On = true,
                            Max = Defaults.GstFramerateTracerRateMaxLevel,
                            Min = 1,
                            Step = 1,
                        },
                        GstBitrateTracerSettings = new GstRateTracerSettings
                        {
                            On = false,
                            Max = Defaults.GstBitrateTracerRateMaxLevel,
                            Min = 1,
                            Step = 5,
                        },
                        GstInterlatencyTracer = false,
                        GstProctimeTracer = false,
                        GstScheduletimeTracer = false,
                        GstQueuelevelTracer = false,
                        GstBufferTracer = false
                    }
                };
                // The folder comes from the static UserSettingsPath, so redirecting the user path
                // also moves this file.
                var defaultsPath = Path.Combine(UserSettingsPath, "config.default.xml");
                // This file is never read by the loaders in this class, so it does not change the
                // resolved values.
                settings.Save(defaultsPath);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "SettingsHelper.SaveSettings, EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Reads both XML files from disk on each call without touching any fields. It can
        /// therefore run before Reload and does not disturb the loaded state.
        /// </summary>
        public string GetConfigLocalCulture()
        {
            try
            {
                // These two stay null when the matching file is missing or is not XML. That path
                // ends in the current UI culture.
                XmlSettings serializedSystemWideSettings = null;
                XmlSettings serializedUserSettings = null;
                // Uses the same existence checks as Reload. A relative path would make the Uri
                // constructor throw, which ends in the catch below.
                if (SystemWideConfigPath != null && IsXmlFile(SystemWideConfigPath) && File.Exists(SystemWideConfigPath))
                {
                    var uri = new Uri(SystemWideConfigPath, UriKind.Absolute);
                    serializedSystemWideSettings = uri.Deserialize<XmlSettings>();
                }

                if (UserConfigPath != null && IsXmlFile(UserConfigPath) && File.Exists(UserConfigPath))
                {
                    var uri = new Uri(UserConfigPath, UriKind.Absolute);
                    serializedUserSettings = uri.Deserialize<XmlSettings>();
                }

                StartupSettings distributed = null;
                StartupSettings serializedStartupUserSettings = null;
                if (serializedUserSettings != null)
                {
                    // Despite its name, distributed holds the user file's startup section, and the
                    // next variable holds the machine file's.
                    distributed = serializedUserSettings.StartupSettings;
                }
                if (serializedSystemWideSettings != null)
                {
                    serializedStartupUserSettings = serializedSystemWideSettings.StartupSettings;
                }

                // Likewise, systemWidelocalCulture is filled from the user section and
                // perUserLocalCulture from the machine section.
                var systemWidelocalCulture = string.Empty;
                var perUserLocalCulture = string.Empty;
                if (distributed != null)
                {
                    systemWidelocalCulture = distributed.LocalCulture;
                }
                if (serializedStartupUserSettings != null)
                {
                    perUserLocalCulture = serializedStartupUserSettings.LocalCulture;
                }

                // The user file's culture wins, then the machine file's culture, then the current
                // UI culture. Only these two files are read directly, so this works before Reload
                // has run.
                return string.IsNullOrWhiteSpace(systemWidelocalCulture) ? (!string.IsNullOrWhiteSpace(perUserLocalCulture) ? perUserLocalCulture : System.Globalization.CultureInfo.CurrentUICulture.Name) : systemWidelocalCulture;
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged and swallowed here, and control then falls
                // through to the return below.
                Log.Error(Tag, "SettingsHelper.GetConfigLocalCulture, EXCEPTION  {0}", e);
            }
            // This is reached only after an exception, so a broken config file still yields a
            // usable culture name.
            return System.Globalization.CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// Public entry point. A null settings argument throws in PopulateSettings after the fields
        /// have already been refreshed, and that exception is not caught.
        /// </summary>
        public void Reload(Settings settings)
        {
            // The files have to be loaded before PopulateSettings reads the resolved getters.
            // Otherwise the live settings would get stale or default values.
            Reload();
            PopulateSettings(settings);
        }

        /// <summary>
        /// Deserializes whatever XML files exist, copies the few top-level values directly, then
        /// runs the section loaders. Everything runs inside one try, so an error anywhere stops the
        /// rest and is only logged.
        /// </summary>
        private void Reload()
        {
            try
            {
                // Files are reloaded only when they exist. A missing file leaves the previous
                // XmlSettings in place, including the empty one created in the constructor.
                if (UserConfigPath != null && IsXmlFile(UserConfigPath) && File.Exists(UserConfigPath))
                {
                    var uri = new Uri(UserConfigPath, UriKind.Absolute);
                    // The deserialized object replaces the user object as a whole, and
                    // SaveSettings later writes into this object.
                    UserXmlSettings = uri.Deserialize<XmlSettings>();
                }
                if (SystemWideConfigPath != null && IsXmlFile(SystemWideConfigPath) && File.Exists(SystemWideConfigPath))
                {
                    var uri = new Uri(SystemWideConfigPath, UriKind.Absolute);
                    // If no machine file existed at construction but one exists now, this is where
                    // SystemWideXmlSettings is first set.
                    SystemWideXmlSettings = uri.Deserialize<XmlSettings>();
                }
                if (SystemWideXmlSettings != null)
                {
                    // Assigned even when null, so a machine file without a Mode clears the static
                    // machine mode for every instance.
                    _systemWideMode = SystemWideXmlSettings.Mode;
                    _systemWideLogging = SystemWideXmlSettings.Logging;
                    // Crash monitor values change only when the section is present. Removing the
                    // section from a file keeps the previous values in memory.
                    if (SystemWideXmlSettings.CrashMonitorSettings != null)
                    {
                        _systemWideEnableCrashMonitor = SystemWideXmlSettings.CrashMonitorSettings.Enable;
                        _systemWideCrashMonitorArgs = SystemWideXmlSettings.CrashMonitorSettings.Args;
                    }
                    // The update section's VirtualDisplay member is preferred over the startup
                    // section's VirtualDisplayEnabled. When both are null, the field keeps its
                    // earlier value.
                    if (SystemWideXmlSettings.UpdateSettings?.VirtualDisplay != null)
                    {
                        _enableVirtualDisplay = SystemWideXmlSettings.UpdateSettings.VirtualDisplay;
                    }
                    else if (SystemWideXmlSettings.StartupSettings?.VirtualDisplayEnabled != null)
                    {
                        _enableVirtualDisplay = SystemWideXmlSettings.StartupSettings.VirtualDisplayEnabled;
                    }
                }
                // The user branch runs after the machine branch, so for _enableVirtualDisplay the
                // user file's value wins. GetUpdateSettings later assigns the same field again,
                // and the last assignment stands.
                if (UserXmlSettings != null)
                {
                    // This branch runs whenever a user object exists, as it does from construction
                    // on. The user file's Mode, or null if it has none, therefore replaces any
                    // Mode set through the setter.
                    _userMode = UserXmlSettings.Mode;
                    _userLogging = UserXmlSettings.Logging;
                    if (UserXmlSettings.CrashMonitorSettings != null)
                    {
                        _userEnableCrashMonitor = UserXmlSettings.CrashMonitorSettings.Enable;
                        _userCrashMonitorArgs = UserXmlSettings.CrashMonitorSettings.Args;
                    }
                    if (UserXmlSettings.UpdateSettings?.VirtualDisplay != null)
                    {
                        _enableVirtualDisplay = UserXmlSettings.UpdateSettings.VirtualDisplay;
                    }

                    else if (UserXmlSettings.StartupSettings?.VirtualDisplayEnabled != null)
                    {
                        _enableVirtualDisplay = UserXmlSettings.StartupSettings.VirtualDisplayEnabled;
                    }
                    
                }

                // Every loader reads both UserXmlSettings and SystemWideXmlSettings, so both must
                // be deserialized before these calls.
                GetStartupSettings();
                GetUpdateSettings();
                GetStreamSettings();
                // GetVideoSettings and GetGstTracerSettings fold machine values into the user
                // fields, so they must run after both files are loaded in this same pass. Run any
                // earlier, they would bake stale machine values into the user side.
                GetVideoSettings();
                GetAudioSettings();
                GetDiscoverSettings();
                GetSecuritySettings();
                GetGstTracerSettings();
            }
            catch (Exception e)
            {
                // A failure in any loader stops the remaining loaders. The fields they would have
                // filled keep their earlier values.
                Log.Error(Tag, "SettingsHelper.ReloadXmlSettings, EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Copies each merged getter into the given Settings. It reads in-memory fields and the INI
        /// files rather than the XML files, so calling it without a prior Reload pushes start-up or
        /// stale values.
        /// </summary>
        private void PopulateSettings(Settings settings)
        {
            try
            {
                // The flag stays raised for the whole batch of assignments and is cleared in
                // finally, even if one of them throws.
                settings.IsReloading = true;
                // The room list path comes from the INI files, not the XML. The user INI overrides
                // the machine INI, which overrides the empty default.
                settings.RoomListPath = GetSetting(CrestronSection, "XMLPath", string.Empty);
                // Each line reads a resolving getter, so these are merged values rather than raw
                // user fields.
                settings.MaxMonitorsSupported = MaxMonitorsSupported;
                settings.Mode = Mode;
                settings.InputPath = InputPath;
                settings.EnableUpdate = EnableUpdate;
                settings.UpdatePath = UpdatePath;
                settings.AutoUpdate = AutoUpdate;
                settings.ForceFullUpdate = ForceFullUpdate;
                settings.EnableVirtualSpeaker = EnableVirtualSpeaker;
                settings.EnableVirtualDisplay = EnableVirtualDisplay;
                // This read also writes the resolved shortcut value back into the user field, so
                // every populate turns it into a user value for the next save.
                settings.IsKeyboardShortcutsEnabled = IsKeyboardShortcusEnabled;
                settings.IsForceCrestronAudioDriverEnabled = ForceCrestronAudioDriverEnabled;
                settings.RestoreLocalSpeaker = RestoreLocalSpeaker;
                settings.IsRealtime = IsRealtime;
                settings.UserLockedOption = UserLockedOption;
                settings.QualityMaxLevel = QualityMaxLevel;
                settings.QualityMinLevel = QualityMinLevel;
                settings.QualityStep = QualityStep;
                settings.Quality = Quality;
                settings.PreferredCodec = PreferredCodec;
                settings.BitrateMaxLevel = BitrateMaxLevel;
                settings.BitrateMinLevel = BitrateMinLevel;
                settings.FpsMaxLevel = FpsMaxLevel;
                settings.FpsMinLevel = FpsMinLevel;
                settings.FpsStep = FpsStep;
                settings.Fps = Fps;
                settings.IsAutoDiscoveryEnabled = IsAutoDiscoveryEnabled;
                settings.IsShowConnectDialogOnStartupEnabled = IsShowConnectDialogOnStartupEnabled;
                settings.IsShowAgreementDialog = IsShowAgreementOnStartupEnabled;
                settings.ShowResponseTime = ShowResponseTime;
                
                // Set to true on every populate, not taken from either file.
                settings.IsGlobalizationSupported = true;
                settings.ExtendedDisplayPos = ExtendedDisplayPos;

                settings.Logging = Logging;
                settings.EnableCrashMonitor = EnableCrashMonitor;
                settings.CrashMonitorArgs = CrashMonitorArgs;

                settings.SecurityProtocols = SecurityProtocols;
                settings.EnableSecurityPolicies = EnableSecurityPolicies;
                settings.DiscoverScanTime = DiscoverScanTime;
                settings.DiscoverRetry = DiscoverRetry;
                settings.EncryptProbeRequest = EncryptProbeRequest;
                settings.EncryptMessageChannel = EncryptMessageChannel;
                settings.ValidateTrustedCertificate = ValidateTrustedCertificate;
                settings.ShowOutlineBorder = ShowOutlineBorder;

                settings.IsShowAgreementDialog = IsShowAgreementOnStartupEnabled;

                // Comes straight from the auto-property, so it is null when the user file has no
                // name.
                settings.UserName = UserName;
                settings.SessionDelegationOption = SessionDelegationOption;
                settings.InitialInstallSetupVal = InitialInstallSetupVal;

                // The result is never blank, because the getter ends at the current UI culture.
                settings.LocalCulture = LocalCulture;
                settings.GstTracing = GstTracing;
                settings.GstTraceLogging = GstTraceLogging;
                settings.GstPipelineDiagram = GstPipelineDiagram;
                settings.GstFramerateTracer = GstFramerateTracer;
                settings.GstFramerateTracerRate = GstFramerateTracerRate;
                settings.GstFramerateTracerRateMaxLevel = GstFramerateTracerRateMaxLevel;
                settings.GstFramerateTracerRateMaxLevel = GstFramerateTracerRateMaxLevel;
                settings.GstFramerateTracerRateMinLevel = GstFramerateTracerRateMinLevel;
                settings.GstFramerateTracerRateStep = GstFramerateTracerRateStep;
                settings.GstBitrateTracer = GstBitrateTracer;
                settings.GstBitrateTracerRate = GstBitrateTracerRate;
                settings.GstBitrateTracerRateMaxLevel = GstBitrateTracerRateMaxLevel;
                settings.GstBitrateTracerRateMinLevel = GstBitrateTracerRateMinLevel;
                settings.GstBitrateTracerRateStep = GstBitrateTracerRateStep;
                settings.GstInterlatencyTracer = GstInterlatencyTracer;
                settings.GstProctimeTracer = GstProcTimeTracer;
                settings.GstScheduleTimeTracer = GstScheduleTimeTracer;
                settings.GstQueueLevelTracer = GstQueueLevelTracer;
                settings.GstBufferTracer = GstBufferTracer;
                settings.DefaultDisplay = DefaultDisplay;
            }
            finally
            {
                settings.IsReloading = false;
            }

        }

        /// <summary>
        /// Uses only static state, so it works without an instance and reflects the last Reload
        /// made through any instance. In a mode other than Released, a machine path with no user
        /// path returns the machine path.
        /// </summary>
        internal static string GetUpdatePath(string defaultUpdatePath)
        {
            // In Released mode any configured update path is ignored and the caller's default is
            // used. Only other modes honor the user or machine path.
            if (Mode == ModeType.Released) return defaultUpdatePath;
            // UpdatePath already prefers the user value over the machine value, and it returns an
            // empty string when both are blank.
            var updatePath = UpdatePath;
            // A blank configured path also falls back to the caller's default.
            return string.IsNullOrWhiteSpace(updatePath) ? defaultUpdatePath : updatePath;
        }

        /// <summary>
        /// Public and static, unlike the other loaded sections, so all instances share it. A Reload
        /// through any instance replaces the section that SaveSettings reuses in every instance.
        /// </summary>
        public static StartupSettings UserStartupSettings { get; set; }
        /// <summary>
        /// Loaded user sections, held so SaveSettings can update them in place. Each is null when
        /// the user file lacks that section.
        /// </summary>
        private UpdateSettings UserUpdateSettings { get; set; }
        private StreamSettings UserStreamSettings { get; set; }
        private VideoSettings UserVideoSettings { get; set; }
        private AudioSettings UserAudioSettings { get; set; }
        private GstTracingSettings UserGstTracingSettings { get; set; }
        private SecurityPolicesSettings UserSecurityPolicesSettings { get; set; }

        /// <summary>
        /// This is static and settable, so the user config location can be redirected before an
        /// instance is built. UserConfigPath follows it automatically.
        /// </summary>
        public static string UserSettingsPath { get; set; } = DirectoryHelper.GetUserSettingsPath();

        /// <summary>
        /// Set once in the constructor from GetSystemSettingsPath and not changed afterwards.
        /// </summary>
        public string SystemWideSettingsPath { get; private set; }

        /// <summary>
        /// Recomputed on every read, so it follows any change to UserSettingsPath, unlike the INI
        /// reader built in the constructor.
        /// </summary>
        public static string UserConfigPath => Path.Combine(UserSettingsPath, ZalberaConfigName);

        /// <summary>
        /// This is derived each time it is read, so it is null-free once the constructor has set
        /// SystemWideSettingsPath.
        /// </summary>
        public string SystemWideConfigPath => Path.Combine(SystemWideSettingsPath, ZalberaConfigName);

        /// <summary>
        /// Copies the startup sections of both files into their fields, with the machine block
        /// first and the user block second. Each block assigns its fields even when an element is
        /// missing, which sets that field to null.
        /// </summary>
        private void GetStartupSettings()
        {
            StartupSettings userStartupSettings = null;
            StartupSettings systemStartupSettings = null;
            if (UserXmlSettings != null)
            {
                userStartupSettings = UserXmlSettings.StartupSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemStartupSettings = SystemWideXmlSettings.StartupSettings;
            }

            // When the machine file has no startup section, the machine fields keep the values
            // from the previous Reload.
            if (systemStartupSettings != null)
            {
                _systemWideAutoDiscovery = systemStartupSettings.IsAutoDiscoveryEnabled;
                _systemWideShowConnectDialog = systemStartupSettings.IsShowConnectDialogOnStartupEnabled;
                _systemWideAgreementOnStartupEnabled = systemStartupSettings.IsShowAgreementDialogOnStartup;
                _systemWideInputPath = systemStartupSettings.Input;
                _systemWideLocalCulture = systemStartupSettings.LocalCulture;
                _systemWidesessionDelegationOption = systemStartupSettings.PersistentSessionDelegation;
                _systemWideInitialInstallSetupVal = systemStartupSettings.InitialInstallSetupVal;
                _systemForceCrestronAudioDriverEnabled = systemStartupSettings.ForceCrestronAudioDriver;
                _systemKeyboardShortcus = systemStartupSettings.KeyboardShortcuts;
                // Only a non-null value replaces the flag, so it keeps its true start value when
                // neither file sets it.
                if(systemStartupSettings.IsVirtualDisplayEnabled != null)
                {
                    _isVirtualDisplayEnabled = systemStartupSettings.IsVirtualDisplayEnabled;
                }
                _systemWideDefaultDisplay = systemStartupSettings.DefaultDisplay;
                // The user field is seeded from the machine file here. If the user file has a
                // startup section, the next block overwrites it with the user value, even when
                // that value is null.
                _userDefaultDisplay = systemStartupSettings.DefaultDisplay;
            }
            // The user block runs after the machine block, so for _isVirtualDisplayEnabled a
            // non-null user value replaces the machine value.
            if (userStartupSettings != null)
            {
                _userAutoDiscovery = userStartupSettings.IsAutoDiscoveryEnabled;
                _userShowConnectDialog = userStartupSettings.IsShowConnectDialogOnStartupEnabled;
                _userAgreementOnStartupEnabled = userStartupSettings.IsShowAgreementDialogOnStartup;
                _userInputPath = userStartupSettings.Input;
                _userLocalCulture = userStartupSettings.LocalCulture;
                // UserName is replaced even with null, which clears a name set through the
                // property.
                UserName = userStartupSettings.UserName;
                _userSessionDelegationOption = userStartupSettings.PersistentSessionDelegation;
                _userInitialInstallSetupVal = userStartupSettings.InitialInstallSetupVal;
                _userForceCrestronAudioDriverEnabled = userStartupSettings.ForceCrestronAudioDriver;
                // When the user section leaves the shortcut out, this sets the field to null,
                // which lets the machine value through on the next read.
                _userKeyboardShortcus = userStartupSettings.KeyboardShortcuts;
                if (userStartupSettings.IsVirtualDisplayEnabled != null)
                {
                    _isVirtualDisplayEnabled = userStartupSettings.IsVirtualDisplayEnabled;
                }
                // Replaces the machine seed above. A user startup section without a display name
                // therefore makes the getter fall through to the machine field.
                _userDefaultDisplay = userStartupSettings.DefaultDisplay;
            }

            // The loaded user section is kept so that SaveSettings can update it in place instead
            // of replacing it. A missing section stores null here.
            UserStartupSettings = userStartupSettings; // store for later use
        }

        /// <summary>
        /// Copies the update sections of both files. The machine block runs before the user block,
        /// so a user VirtualDisplayEnabled wins for the shared virtual display field. The other
        /// fields are separate pairs, and order does not matter for them.
        /// </summary>
        private void GetUpdateSettings()
        {
            UpdateSettings userUpdateSettings = null;
            UpdateSettings systemUpdateSettings = null;
            if (UserXmlSettings != null)
            {
                userUpdateSettings = UserXmlSettings.UpdateSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemUpdateSettings = SystemWideXmlSettings.UpdateSettings;
            }
            if (systemUpdateSettings != null)
            {
                _systemWideEnableUpdate = systemUpdateSettings.EnableUpdate;
                _systemWideAutoUpdate = systemUpdateSettings.AutoUpdate;
                _systermWideFullUpdate = systemUpdateSettings.ForceFullUpdate;
                // The static machine path is replaced even with null, which the UpdatePath getter
                // treats as blank.
                _systemWideUpdatePath = systemUpdateSettings.UpdatePath;
                if (systemUpdateSettings.VirtualDisplayEnabled != null)
                {
                    _enableVirtualDisplay = systemUpdateSettings.VirtualDisplayEnabled;
                }
            }
            // The user block comes after the machine block, so a non-null user
            // VirtualDisplayEnabled overrides the machine value for _enableVirtualDisplay.
            if (userUpdateSettings != null)
            {
                _userEnableUpdate = userUpdateSettings.EnableUpdate;
                _userAutoUpdate = userUpdateSettings.AutoUpdate;
                _userFullUpdate = userUpdateSettings.ForceFullUpdate;
                // Virtual speaker is read only from the user file. The machine file has no effect
                // on it.
                _enableVirtualSpeaker = userUpdateSettings.EnableVirtualSpeaker;
                if (userUpdateSettings.VirtualDisplayEnabled != null)
                {
                    _enableVirtualDisplay = userUpdateSettings.VirtualDisplayEnabled;
                }
                // Replaces the static user path, possibly with null, so a value set through the
                // setter before the Reload is lost.
                _userUpdatePath = userUpdateSettings.UpdatePath;
            }
            // The loaded user section is kept so that SaveSettings can update it in place.
            UserUpdateSettings = userUpdateSettings;
        }

        /// <summary>
        /// Copies the stream sections of both files into their pairs without folding in any
        /// fallbacks, so the user fields hold only what the user file stated.
        /// </summary>
        private void GetStreamSettings()
        {
            StreamSettings userStreamSettings = null;
            StreamSettings systemStreamSettings = null;
            if (UserXmlSettings != null)
            {
                userStreamSettings = UserXmlSettings.StreamSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemStreamSettings = SystemWideXmlSettings.StreamSettings;
            }
            if (userStreamSettings != null)
            {
                _userRealtime = userStreamSettings.IsRealTime;
                _userLockedOption = userStreamSettings.UserLockedOption;
                _userShowResponseTime = userStreamSettings.ShowResponseTime;
                _userShowOutlineBorder = userStreamSettings.ShowOutlineBorder;
            }
            if (systemStreamSettings != null)
            {
                _systemWideRealtime = systemStreamSettings.IsRealTime;
                _systemWideLockedOption = systemStreamSettings.UserLockedOption;
                _systemWideShowResponseTime = systemStreamSettings.ShowResponseTime;
                _systemWideShowOutlineBorder = systemStreamSettings.ShowOutlineBorder;
            }

            UserStreamSettings = userStreamSettings; // store for later use
        }

        /// <summary>
        /// Copies the video sections of both files, then folds fallbacks into the frame rate range,
        /// quality range and display user fields.
        /// </summary>
        private void GetVideoSettings()
        {
            VideoSettings userVideoSettings = null;
            VideoSettings systemVideoSettings = null;

            if (UserXmlSettings != null)
            {
                userVideoSettings = UserXmlSettings.VideoSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemVideoSettings = SystemWideXmlSettings.VideoSettings;
            }
            if (userVideoSettings != null)
            {
                // Assigned even when null, so a user video section without a codec clears the user
                // codec and the getter falls through.
                _userCodec = userVideoSettings.Codec;
                var frameRate = userVideoSettings.FrameRateSettings;
                var quality = userVideoSettings.QualitySettings;
                // The frame rate and quality fields change only when their entries exist, so
                // removing an entry keeps the values from the previous load.
                if (frameRate != null)
                {
                    _userFps = frameRate.Fps;
                    _userMaxFps = frameRate.Max;
                    _userMinFps = frameRate.Min;
                    _userFpsStep = frameRate.Step;
                }
                if (quality != null)
                {
                    _userQuality = quality.Quality;
                    _userMaxQuality = quality.Max;
                    _userMinQuality = quality.Min;
                    _userQualityStep = quality.Step;
                }
                var bitRate = userVideoSettings.BitrateSettings;
                if (bitRate != null)
                {
                    _userMaxBitrate = bitRate.Max;
                    _userMinBitrate = bitRate.Min;
                }
                _userMaxMonitorsSupported = userVideoSettings.MaxMonitors;
                _userExtendedDisplayPos = userVideoSettings.ExtendedDisplayPosition;
            }
            if (systemVideoSettings != null)
            {
                _systemWideCodec = systemVideoSettings.Codec;
                var frameRate = systemVideoSettings.FrameRateSettings;
                var quality = systemVideoSettings.QualitySettings;
                if (frameRate != null)
                {
                    _systemWideFps = frameRate.Fps;
                    _systemWideMaxFps = frameRate.Max;
                    _systemWideMinFps = frameRate.Min;
                    _systemWideFpsStep = frameRate.Step;
                }
                if (quality != null)
                {
                    _systemWideQuality = quality.Quality;
                    _systemWideMaxQuality = quality.Max;
                    _systemWideMinQuality = quality.Min;
                    _systemWideQualityStep = quality.Step;
                }
                var bitRate = systemVideoSettings.BitrateSettings;
                if (bitRate != null)
                {
                    _systemWideMaxBitrate = bitRate.Max;
                    _systemWideMinBitrate = bitRate.Min;
                }
                _systemWideMaxMonitorsSupported = systemVideoSettings.MaxMonitors;
                _systemWideExtendedDisplayPos = systemVideoSettings.ExtendedDisplayPosition;
            }
            // After loading, these user fields always hold resolved values (user, then machine,
            // then default). A later save therefore writes them even when the user never changed
            // them, for example 30/1/1 for the frame rate range.
            _userMaxFps = _userMaxFps ?? _systemWideMaxFps ?? Defaults.FpsMax;
            _userMinFps = _userMinFps ?? _systemWideMinFps ?? 1;
            _userFpsStep = _userFpsStep ?? _systemWideFpsStep ?? 1;
            _userMaxQuality = _userMaxQuality ?? _systemWideMaxQuality ?? 100;
            _userMinQuality = _userMinQuality ?? _systemWideMinQuality ?? 0;
            _userQualityStep = _userQualityStep ?? _systemWideQualityStep ?? 1;
            // MaxMonitorsSupported and ExtendedDisplayPos are resolved into the user fields in the
            // same way. A later save writes the display position because it is now set.
            _userMaxMonitorsSupported = _userMaxMonitorsSupported ?? _systemWideMaxMonitorsSupported ?? Defaults.MaxMonitorsSupported;
            _userExtendedDisplayPos = _userExtendedDisplayPos ?? _systemWideExtendedDisplayPos ?? ExtendedDisplayPosition.Right;

            // Codec, Fps, Quality and the bitrate bounds are not folded in, so their user fields
            // stay null unless the user file sets them.
            UserVideoSettings = userVideoSettings; // store for later use
        }

        /// <summary>
        /// Reads the restore-speaker flag from both files, which needs both the audio section and
        /// its local speaker entry.
        /// </summary>
        private void GetAudioSettings()
        {
            AudioSettings userAudioSettings = null;
            AudioSettings systemAudioSettings = null;
            if (UserXmlSettings != null)
            {
                userAudioSettings = UserXmlSettings.AudioSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemAudioSettings = SystemWideXmlSettings.AudioSettings;
            }
            if (userAudioSettings != null &&
               userAudioSettings.AudioLocalSpeakerSettings != null)
            {
                _userRestoreLocalSpeaker = userAudioSettings.AudioLocalSpeakerSettings.RestoreLocalSpeaker;
            }
            if (systemAudioSettings != null &&
               systemAudioSettings.AudioLocalSpeakerSettings != null)
            {
                _systemWiderRestoreLocalSpeaker = systemAudioSettings.AudioLocalSpeakerSettings.RestoreLocalSpeaker;
            }

            // Stored even when null, in which case SaveSettings builds a new audio section.
            UserAudioSettings = userAudioSettings; // store for later use
        }

        /// <summary>
        /// Copies the tracer sections from both files, then folds machine values and fallbacks into
        /// most user tracer fields so that a save can write a full block.
        /// </summary>
        private void GetGstTracerSettings()
        {
            GstTracingSettings userGstTracingSettings = null;
            GstTracingSettings systemGstTracingSettings = null;
            if (UserXmlSettings != null)
            {
                userGstTracingSettings = UserXmlSettings.GstTracingSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemGstTracingSettings = SystemWideXmlSettings.GstTracingSettings;
            }
            if (userGstTracingSettings != null)
            {
                _userGstTracing = userGstTracingSettings.GstTracing;
                _userGstTraceLogging = userGstTracingSettings.GstTraceLogging;
                _userGstPipelineDiagram = userGstTracingSettings.GstPipelineDiagram;
                var gstFramerateTracerSettings = userGstTracingSettings.GstFramerateTracerSettings;
                if (gstFramerateTracerSettings != null)
                {
                    // The rate tracer values change only when the entry exists. A missing entry
                    // keeps the values from the previous load until the fallbacks below are
                    // applied.
                    _userGstFramerateTracer = gstFramerateTracerSettings.On;
                    _userGstFramerateTracerRate = gstFramerateTracerSettings.Rate;
                    _userGstFramerateTracerRateMaxLevel = gstFramerateTracerSettings.Max;
                    _userGstFramerateTracerRateMinLevel = gstFramerateTracerSettings.Min;
                    _userGstFramerateTracerRateStep = gstFramerateTracerSettings.Step;
                }
                var gstBitrateTracerSettings = userGstTracingSettings.GstBitrateTracerSettings;
                if (gstBitrateTracerSettings != null)
                {
                    _userGstBitrateTracer = gstBitrateTracerSettings.On;
                    _userGstBitrateTracerRate = gstBitrateTracerSettings.Rate;
                    _userGstBitrateTracerRateMaxLevel = gstBitrateTracerSettings.Max;
                    _userGstBitrateTracerRateMinLevel = gstBitrateTracerSettings.Min;
                    _userGstBitrateTracerRateStep = gstBitrateTracerSettings.Step;
                }
                _userGstInterlatencyTracer = userGstTracingSettings.GstInterlatencyTracer;
                _userGstProcTimeTracer = userGstTracingSettings.GstProctimeTracer;
                _userGstScheduleTimeTracer = userGstTracingSettings.GstScheduletimeTracer;
                _userGstQueueLevelTracer = userGstTracingSettings.GstQueuelevelTracer;
                _userGstBufferTracer = userGstTracingSettings.GstBufferTracer;
            }
            if (systemGstTracingSettings != null)
            {
                _systemWideGstTracing = systemGstTracingSettings.GstTracing;
                _systemWideGstTraceLogging = systemGstTracingSettings.GstTraceLogging;
                _systemWideGstPipelineDiagram = systemGstTracingSettings.GstPipelineDiagram;
                var gstFramerateTracerSettings = systemGstTracingSettings.GstFramerateTracerSettings;
                if (gstFramerateTracerSettings != null)
                {
                    // The machine file's On flag for the frame rate tracer is not read into a
                    // machine field. The machine side takes part only through rate, max, min and
                    // step.
                    _systemWideGstFramerateTracerRate = gstFramerateTracerSettings.Rate;
                    _systemWideGstFramerateTracerRateMaxlevel = gstFramerateTracerSettings.Max;
                    _systemWideGstFramerateTracerRateMinLevel = gstFramerateTracerSettings.Min;
                    _systemWideGstFramerateTracerRateStep = gstFramerateTracerSettings.Step;
                }
                var gstBitrateTracerSettings = systemGstTracingSettings.GstBitrateTracerSettings;
                if (gstBitrateTracerSettings != null)
                {
                    _systemWideGstBitRateTracerRate = gstBitrateTracerSettings.Rate;
                    _systemWideGstBitRateTracerRateMaxlevel = gstBitrateTracerSettings.Max;
                    _systemWideGstBitRateTracerRateMinLevel = gstBitrateTracerSettings.Min;
                    _systemWideGstBitRateTracerRateStep = gstBitrateTracerSettings.Step;
                }
                // These switches are assigned even when null, so removing one from the machine
                // file clears it.
                _systemWideGstInterlatencyTracer = systemGstTracingSettings.GstInterlatencyTracer;
                _systemWideGstProcTimeTracer = systemGstTracingSettings.GstProctimeTracer;
                _systemWideGstScheduleTimeTracer = systemGstTracingSettings.GstScheduletimeTracer;
                _systemWideGstQueueLevelTracer = systemGstTracingSettings.GstQueuelevelTracer;
                _systemWideGstBufferTracer = systemGstTracingSettings.GstBufferTracer;
            }

            // These fallbacks fill the user tracer fields with resolved values. SaveSettings
            // writes them as a block once the user sets GstTracing. GstTracing and the two rates
            // are not filled here.
            _userGstTraceLogging = _userGstTraceLogging ?? _systemWideGstTraceLogging ?? false;
            _userGstPipelineDiagram = _userGstPipelineDiagram ?? _systemWideGstPipelineDiagram ?? false;
            // The frame rate tracer falls back to the machine GstTracing flag and then to true.
            // The machine frame rate tracer field is never used for this.
            _userGstFramerateTracer = _userGstFramerateTracer ?? _systemWideGstTracing ?? true;
            _userGstFramerateTracerRateMaxLevel = _userGstFramerateTracerRateMaxLevel ?? _systemWideGstFramerateTracerRateMaxlevel ?? Defaults.GstFramerateTracerRateMaxLevel;
            _userGstFramerateTracerRateMinLevel = _userGstFramerateTracerRateMinLevel ?? _systemWideGstFramerateTracerRateMinLevel ?? 1;
            _userGstFramerateTracerRateStep = _userGstFramerateTracerRateStep ?? _systemWideGstFramerateTracerRateStep ?? 1;
            _userGstBitrateTracer = _userGstBitrateTracer ?? _systemWideGstBitrateTracer ?? false;
            _userGstBitrateTracerRateMaxLevel = _userGstBitrateTracerRateMaxLevel ?? _systemWideGstBitRateTracerRateMaxlevel ?? Defaults.GstBitrateTracerRateMaxLevel;
            _userGstBitrateTracerRateMinLevel = _userGstBitrateTracerRateMinLevel ?? _systemWideGstBitRateTracerRateMinLevel ?? 1;
            _userGstBitrateTracerRateStep = _userGstBitrateTracerRateStep ?? _systemWideGstBitRateTracerRateStep ?? 1;
            _userGstInterlatencyTracer = _userGstInterlatencyTracer ?? _systemWideGstInterlatencyTracer ?? false;
            _userGstProcTimeTracer = _userGstProcTimeTracer ?? _systemWideGstProcTimeTracer ?? false;
            _userGstScheduleTimeTracer = _userGstScheduleTimeTracer ?? _systemWideGstScheduleTimeTracer ?? false;
            _userGstQueueLevelTracer = _userGstQueueLevelTracer ?? _systemWideGstQueueLevelTracer ?? false;
            _userGstBufferTracer = _userGstBufferTracer ?? _systemWideGstBufferTracer ?? false;

            UserGstTracingSettings = userGstTracingSettings; // store for later use
        }

        /// <summary>
        /// Unlike the other loaders, this one keeps no reference to the loaded section, because
        /// SaveSettings rebuilds the discover section from the fields.
        /// </summary>
        private void GetDiscoverSettings()
        {
            DiscoverSettings userDiscoverSettings = null;
            DiscoverSettings systemDiscoverSettings = null;
            if (UserXmlSettings != null)
            {
                userDiscoverSettings = UserXmlSettings.DiscoverSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemDiscoverSettings = SystemWideXmlSettings.DiscoverSettings;
            }
            if (userDiscoverSettings != null)
            {
                // A missing value in the user file leaves the earlier in-memory value in place
                // rather than clearing it.
                if (userDiscoverSettings.ScanTime.HasValue)
                {
                    _userDiscoverScanTime = userDiscoverSettings.ScanTime;
                }
                if (userDiscoverSettings.Retry.HasValue)
                {
                    _userDiscoverRetry = userDiscoverSettings.Retry;
                }
            }
            // Machine values follow the same keep-if-missing rule as the user values above.
            if (systemDiscoverSettings != null)
            {
                if (systemDiscoverSettings.ScanTime.HasValue)
                {
                    _systemWideDiscoverScanTime = systemDiscoverSettings.ScanTime;
                }
                if (systemDiscoverSettings.Retry.HasValue)
                {
                    _systemWideDiscoverRetry = systemDiscoverSettings.Retry;
                }
            }
        }

        /// <summary>
        /// Copies both security sections into their pairs, user first. Each block assigns even null
        /// values, so a missing element lets the fallback through.
        /// </summary>
        private void GetSecuritySettings()
        {
            SecurityPolicesSettings userSecuritySettings = null;
            SecurityPolicesSettings systemSecuritySettings = null;
            if (UserXmlSettings != null)
            {
                userSecuritySettings = UserXmlSettings.SecurityPoliciesSettings;
            }
            if (SystemWideXmlSettings != null)
            {
                systemSecuritySettings = SystemWideXmlSettings.SecurityPoliciesSettings;
            }
            if (userSecuritySettings != null)
            {
                _userEnableSecurityPolicies = userSecuritySettings.Enable;
                _userSecurityProtocols = userSecuritySettings.SecurityProtocols;
                _userEncryptProbeRequest = userSecuritySettings.IsEncryptProbeRequest;
                _userEncryptMessageChannel = userSecuritySettings.IsEncryptMessageChannel;
                _userValidateTrustedCertificate = userSecuritySettings.IsValidateTrustedCertificate;
            }
            if (systemSecuritySettings != null)
            {
                _systemWideEnableSecurityPolicies = systemSecuritySettings.Enable;
                _systemWideSecurityProtocols = systemSecuritySettings.SecurityProtocols;
                _systemWideEncryptProbeRequest = systemSecuritySettings.IsEncryptProbeRequest;
                _systemWideEncryptMessageChannel = systemSecuritySettings.IsEncryptMessageChannel;
                _systemWideValidateTrustedCertificate = systemSecuritySettings.IsValidateTrustedCertificate;
            }

            // The user security section is stored but never read back when saving, because
            // SaveSettings rebuilds that section from the individual fields.
            UserSecurityPolicesSettings = userSecuritySettings;
        }

        internal bool GetSetting(string section, string key, bool Default)
        {
            // The machine INI value becomes the default for the user INI read, so the precedence
            // is user, then machine, then the caller's default. For example, with machine "5", no
            // user key and a default of 3, the result is 5.
            var systemValue = SystemWideSettingsIni.Read(section, key, Default);
            return UserSettingsIni.Read(section, key, systemValue);
        }

        /// <summary>
        /// String variant, used by PopulateSettings for the room list path. It makes the same
        /// two-step read, passing the machine result as the default for the user read.
        /// </summary>
        internal string GetSetting(string section, string key, string defaultValue)
        {
            var systemValue = SystemWideSettingsIni.Read(section, key, defaultValue);
            return UserSettingsIni.Read(section, key, systemValue);
        }

        /// <summary>
        /// Integer variant with the same two-step read.
        /// </summary>
        internal int GetSetting(string section, string key, int defaultValue)
        {
            var systemValue = SystemWideSettingsIni.Read(section, key, defaultValue);
            return UserSettingsIni.Read(section, key, systemValue);
        }

        internal double GetSetting(string section, string key, double defaultValue)
        {
            var systemValue = SystemWideSettingsIni.Read(section, key, defaultValue);
            return UserSettingsIni.Read(section, key, systemValue);
        }

        internal T GetEnumSetting<T>(string section, string key, T Default)
        {
            // This uses the same precedence as GetSetting: user INI, then machine INI, then
            // Default.
            var systemValue = SystemWideSettingsIni.ReadEnum(section, key, Default);
            return UserSettingsIni.ReadEnum(section, key, systemValue);
        }

        /// <summary>
        /// Only a string overload exists, so callers convert typed values to text before writing.
        /// The typed GetSetting overloads read them back.
        /// </summary>
        public void Set(string section, string key, string value)
        {
            // Writes go only to the per-user INI, so the machine-wide INI is never changed and its
            // values stay underneath as the fallback.
            UserSettingsIni.Write(section, key, value);
        }
    }
}
