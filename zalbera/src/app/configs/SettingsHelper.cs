/*
 * Merges two XML configuration layers, a per-user file and a system-wide file, into one set of
 * settings read through typed properties. Each setting is a nullable user value paired with a
 * nullable system-wide value. Most getters return the user value, else the system-wide one, else a
 * built-in default, and setters never touch the system-wide side. Reload deserializes both files
 * and copies each section into the fields through the Get*Settings helpers. SaveSettings copies
 * the user fields back into the loaded user document and saves it. Until Reload runs, getters see
 * only built-in defaults and values set in code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using zalbera.services.definitions;
using zalbera.ViewModels;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;

namespace zalbera.app.configs
{
	/// <summary>
	/// Instances keep their own copies of the loaded values. UserStartupSettings, however, is
	/// static, so the startup section last loaded by any instance is the one every instance's
	/// SaveSettings reuses.
	/// </summary>
	public class SettingsHelper
	{
		#region Constants and Fields

		/// <summary>
		/// Category passed to each Log.Error call in this class.
		/// </summary>
		private const string Tag = "settings";

		/// <summary>
		/// Path and argument strings have no separate "unset" flag. Their getters treat null, empty
		/// or whitespace as unset and fall through to the system-wide value.
		/// </summary>
		private string _userUpdatePath = string.Empty;
		private string _systemWideUpdatePath = string.Empty;

        /// <summary>
        /// Each user/system-wide pair holds one setting per layer, and null means that layer did
        /// not specify it. Reload fills both sides, while setters and SaveSettings work only on the
        /// user side.
        /// </summary>
        private Settings.ModeType? _userMode;
        private Settings.ModeType? _systemWideMode;

        private Log.MessageType? _userLogging;
        private Log.MessageType? _systemWideLogging;

	    /// <summary>
	    /// Enable flag and arguments travel together as one crash-monitor section. While the user
	    /// enable flag is null, SaveSettings leaves the loaded section of the user file as it is.
	    /// </summary>
	    private bool? _userEnableCrashMonitor;
	    private bool? _systemWideEnableCrashMonitor;
        private string _userCrashMonitorArgs;
        private string _systemWideCrashMonitorArgs;

        private string _userInputPath;
        private string _systemWideInputPath;
	    private string _userLocalCulture;
	    private string _systemWideLocalCulture;

	    /// <summary>
	    /// These three have no system-wide counterpart. They are read from and saved to the user
	    /// startup section only, and their getters return the raw value, which may be null.
	    /// </summary>
	    private string _initialInstallSetupVal;
	    private string _userName;

	    private int? _persistentSessionDelegation;

	    private bool? _userAutoDiscovery;
	    private bool? _systemWideAutoDiscovery;
	    private bool? _userShowConnectDialog;
	    private bool? _systemWideShowConnectDialog;
        private bool? _userAgreementOnStartupEnabled;
        private bool? _systemWideAgreementOnStartupEnabled;

	    /// <summary>
	    /// Update switches. AutoUpdate's fallback depends on the install kind, and the system-wide
	    /// half of ForceFullUpdate is _systermWideFullUpdate.
	    /// </summary>
	    private bool? _userEnableUpdate;
	    private bool? _systemWideEnableUpdate;
	    private bool? _userAutoUpdate;
	    private bool? _userFullUpdate;
	    private bool? _systemWideAutoUpdate;
	    private bool? _systermWideFullUpdate;

	    /// <summary>
	    /// Stream options. Any non-null user value among realtime, locked option, response time and
	    /// outline border makes SaveSettings write the whole stream section.
	    /// </summary>
	    private bool? _userRealtime;
        private bool? _userShowResponseTime;
	    private Settings.UserLockedOptions? _userLockedOption;
        private bool? _userShowOutlineBorder;
	    private bool? _systemWideRealtime;
	    private Settings.UserLockedOptions? _systemWideLockedOption;
        private bool? _systemWideShowResponseTime;
        private bool? _systemWideShowOutlineBorder;

	    /// <summary>
	    /// Once GetVideoSettings has run, the user Max/Min/Step fields for fps and quality, the
	    /// monitor count and the display position are never null, because they are filled from the
	    /// system-wide value or the default. User codec, Fps, Quality and both bitrates stay null
	    /// when the user file lacks them.
	    /// </summary>
	    private VideoCodec? _userCodec;
	    private VideoCodec? _systemWideCodec;
	    private double? _userFps;
	    private double? _systemWideFps;
	    private double? _userMaxFps;
	    private double? _systemWideMaxFps;
	    private double? _userMinFps;
	    private double? _systemWideMinFps;
	    private double? _userFpsStep;
        private double? _systemWideFpsStep;
	    private double? _userQuality;
	    private double? _systemWideQuality;
	    private double? _userMaxQuality;
	    private double? _systemWideMaxQuality;
        private double? _userMinQuality;
        private double? _systemWideMinQuality;
        private double? _userQualityStep;
	    private double? _systemWideQualityStep;
	    private double? _userMaxBitrate;
	    private double? _systemWideMaxBitrate;
	    private double? _userMinBitrate;
        private double? _systemWideMinBitrate;
        private int? _userMaxMonitorsSupported;
        private int? _systemWideMaxMonitorsSupported;
        private Settings.ExtendedDisplayPosition? _userExtendedDisplayPos;
	    private Settings.ExtendedDisplayPosition? _systemWideExtendedDisplayPos;

	    /// <summary>
	    /// _systemWiderRestoreLocalSpeaker is the system-wide half of this pair. It is filled by
	    /// GetAudioSettings and read only by the RestoreLocalSpeaker getter.
	    /// </summary>
	    private bool? _userRestoreLocalSpeaker;
	    private bool? _systemWiderRestoreLocalSpeaker;

	    /// <summary>
	    /// Scan time and retry are copied from a file only when that element is present. They are
	    /// saved only when they differ from the getter defaults.
	    /// </summary>
	    private TimeSpan? _userDiscoverScanTime;
	    private TimeSpan? _systemWideDiscoverScanTime;
        private int? _userDiscoverRetry;
        private int? _systemWideDiscoverRetry;

        /// <summary>
        /// SaveSettings writes a user security value only when it differs from the matching getter
        /// default. A section with nothing but default values is therefore set to null in the user
        /// document.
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
		#endregion

		#region Constructors

		/// <summary>
		/// Only prepares empty documents, and no file is read here. The system-wide document is
		/// created only when its file exists. The user document is created whenever the path ends
		/// in .xml, even if the file is missing, so SaveSettings can create that file later.
		/// </summary>
		public SettingsHelper()
		{
		    // Both start null, so a layer whose path is null or not .xml stays absent. With no
		    // user document, SaveSettings returns at once.
		    SystemWideXmlSettings = UserXmlSettings = null;

            if (SettingsViewModel.SystemWideConfigPath != null && IsXmlFile(SettingsViewModel.SystemWideConfigPath) && File.Exists(SettingsViewModel.SystemWideConfigPath))
            {
                SystemWideXmlSettings = new XmlSettings();
            }

            if (SettingsViewModel.UserConfigPath != null && IsXmlFile(SettingsViewModel.UserConfigPath))
            {
                UserXmlSettings = new XmlSettings();
            }
		}

		#endregion

        #region XML Settings

        /// <summary>
        /// One document per layer. Reload replaces each one wholesale when its file exists.
        /// SaveSettings edits the user document in place and saves it.
        /// </summary>
        private XmlSettings SystemWideXmlSettings { get; set; }
        private XmlSettings UserXmlSettings { get; set; }

		/// <summary>
		/// Case-insensitive extension test, so "a.XML" passes. A path with no extension yields an
		/// empty extension and fails.
		/// </summary>
		private static bool IsXmlFile(string path)
		{
			return string.Compare(Path.GetExtension(path), ".xml", StringComparison.InvariantCultureIgnoreCase) == 0;
		}
		#endregion

        #region Properties

	    /// <summary>
	    /// Whitespace-only user values count as unset. Example: user "  " with system-wide
	    /// "x.roomlist" gives "x.roomlist". With both blank the result is string.Empty, never null.
	    /// </summary>
	    public string InputPath
	    {
			get {
				if(!string.IsNullOrWhiteSpace(_userInputPath))
				{
					return _userInputPath;
				}

				if(string.IsNullOrWhiteSpace(_systemWideInputPath))
				{
					return string.Empty;
				}

				return _systemWideInputPath;
			}
            set { _userInputPath = value; }
	    }

        public Settings.ModeType Mode
        {
            // Example: neither file sets a mode, so both fields stay null and the result is
            // Released.
            get { return _userMode ?? _systemWideMode ?? Settings.ModeType.Released; }
            set { _userMode = value; }
        }

        /// <summary>
        /// Resolves like InputPath: a non-blank user path wins, then a non-blank system-wide path,
        /// otherwise an empty string.
        /// </summary>
        public string UpdatePath
        {
			get {
				if(!string.IsNullOrWhiteSpace(_userUpdatePath))
				{
					return _userUpdatePath;
				}

				if(string.IsNullOrWhiteSpace(_systemWideUpdatePath))
				{
					return string.Empty;
				}

				return _systemWideUpdatePath;
			}
            set { _userUpdatePath = value; }
        }

        public bool EnableUpdate
        {
            // Updates stay enabled unless one of the files, or a setter, says otherwise.
            get { return _userEnableUpdate ?? _systemWideEnableUpdate ?? true; }
            set { _userEnableUpdate = value; }
        }

        /// <summary>
        /// Only the final fallback depends on the install kind. With no value in either file,
        /// machine-wide installs get false and per-user installs get true.
        /// </summary>
        public bool AutoUpdate
        {
			get {
				if(UpdaterViewModel.IsMachineWideInstall)
				{
					return _userAutoUpdate ?? _systemWideAutoUpdate ?? false;
				}

				return _userAutoUpdate ?? _systemWideAutoUpdate ?? true;
			}
            set { _userAutoUpdate = value; }
        }

	    public bool ForceFullUpdate
	    {
	        // The system-wide layer here comes from _systermWideFullUpdate, which
	        // GetUpdateSettings fills.
	        get { return _userFullUpdate ?? _systermWideFullUpdate ?? true; }
	        set { _userFullUpdate = value; }
	    }

        public bool RestoreLocalSpeaker
	    {
			// The system-wide value comes from the audio local-speaker subsection. Without that
			// subsection, the default true applies.
			get { return _userRestoreLocalSpeaker ?? _systemWiderRestoreLocalSpeaker ?? true; }
			set { _userRestoreLocalSpeaker = value; }
	    }

        public bool IsRealtime
	    {
	        get { return _userRealtime ?? _systemWideRealtime ?? true; }
            set { _userRealtime = value; }
	    }

        public bool ShowResponseTime
        {
            get { return _userShowResponseTime ?? _systemWideShowResponseTime ?? false; }
            set { _userShowResponseTime = value; }
        }

        public Settings.UserLockedOptions UserLockedOption
        {
            // Stop is used when neither file sets a locked option.
            get { return _userLockedOption ?? _systemWideLockedOption ?? Settings.UserLockedOptions.Stop; }
            set { _userLockedOption = value; }
        }

        /// <summary>
        /// After Reload the user field already holds the resolved value, so the system-wide and 100
        /// fallbacks matter only before the first Reload.
        /// </summary>
        public double QualityMaxLevel
        {
            get { return _userMaxQuality ?? _systemWideMaxQuality ?? 100; }
            set { _userMaxQuality = value; }
		}

		public double QualityMinLevel
		{
			get { return _userMinQuality ?? _systemWideMinQuality ?? 0; }
			set { _userMinQuality = value; }
	    }

        public double QualityStep
        {
			// Like the other Max/Min/Step getters, this already holds the resolved value once
			// Reload has run.
			get { return _userQualityStep ?? _systemWideQualityStep ?? 1; }
			set { _userQualityStep = value; }
        }

	    /// <summary>
	    /// The user side stays null after Reload unless the user file has a quality, so the
	    /// system-wide value and then 85 apply here. Setting it makes SaveSettings write the whole
	    /// quality block.
	    /// </summary>
	    public double Quality
	    {
			get { return _userQuality ?? _systemWideQuality ?? 85; }
			set { _userQuality = value; }
	    }

        /// <summary>
        /// Reload never fills either bitrate bound from the other layer. SaveSettings writes the
        /// pair as one block when either user value is set, and the other bound is written as null.
        /// </summary>
        public double BitrateMaxLevel
        {
            get { return _userMaxBitrate ?? _systemWideMaxBitrate ?? 8500; }
            set { _userMaxBitrate = value; }
        }

        public double BitrateMinLevel
        {
            get { return _userMinBitrate ?? _systemWideMinBitrate ?? 250; }
            set { _userMinBitrate = value; }
        }

        /// <summary>
        /// Auto is the fallback. A non-null user codec makes SaveSettings write the video section.
        /// </summary>
        public VideoCodec PreferredCodec
	    {
	        get { return _userCodec ?? _systemWideCodec ?? VideoCodec.Auto; }
	        set { _userCodec = value; }
	    }

		public double FpsMaxLevel
		{
			// Resolved into the user field during Reload. Example: no user Max and system-wide 25
			// give 25; neither gives 30.
			get { return _userMaxFps ?? _systemWideMaxFps ?? 30; }
			set { _userMaxFps = value; }
		}

		public double FpsMinLevel
		{
			get { return _userMinFps ?? _systemWideMinFps ?? 1; }
			set { _userMinFps = value; }
		}

		public double FpsStep
		{
			get { return _userFpsStep ?? _systemWideFpsStep ?? 1; }
			set { _userFpsStep = value; }
		}

		/// <summary>
		/// Setting Fps makes SaveSettings write the frame-rate block together with the current user
		/// Max, Min and Step. After Reload those already hold the resolved values. Example:
		/// system-wide Max 25 with no user Max saves Max 25 into the user file.
		/// </summary>
		public double Fps
		{
			get { return _userFps ?? _systemWideFps ?? 30; }
			set { _userFps = value; }
		}

		public bool IsAutoDiscoveryEnabled
		{
			// Discovery defaults to on when neither startup section sets it.
			get { return _userAutoDiscovery ?? _systemWideAutoDiscovery ?? true; }
			set { _userAutoDiscovery = value; }
		}

        /// <summary>
        /// User-only value. It can be null, and any non-empty name makes SaveSettings write the
        /// startup section.
        /// </summary>
        public string UserName
	    {
	        get { return _userName; }
	        set { _userName = value; }
	    }

	    /// <summary>
	    /// Null means not set. Any non-null value, including 0, makes SaveSettings write the
	    /// startup section.
	    /// </summary>
	    public int? PersistentSessionDelegation
	    {
	        get { return _persistentSessionDelegation; }
	        set { _persistentSessionDelegation = value; }
	    }

        /// <summary>
        /// User-only value, returned as stored. A non-empty value is one of the triggers for saving
        /// the startup section.
        /// </summary>
        public string InitialInstallSetupVal
	    {
	        get { return _initialInstallSetupVal; }
	        set { _initialInstallSetupVal = value; }
	    }

        public bool IsShowConnectDialogOnStartupEnabled
        {
            // Both dialog flags default to true when neither file sets them.
            get { return _userShowConnectDialog ?? _systemWideShowConnectDialog ?? true; }
            set { _userShowConnectDialog = value; }
		}

		public bool IsShowAgreementOnStartupEnabled
		{
			get { return _userAgreementOnStartupEnabled ?? _systemWideAgreementOnStartupEnabled ?? true; }
			set { _userAgreementOnStartupEnabled = value; }
        }

        /// <summary>
        /// Falls back to CurrentUICulture.Name when both layers are blank, so the result is never
        /// empty because of configuration alone. GetConfigLocalCulture applies the same order
        /// without an instance.
        /// </summary>
        public string LocalCulture
	    {
	        get
	        {
	            if (!string.IsNullOrWhiteSpace(_userLocalCulture))
	            {
	                return _userLocalCulture;
	            }
					
	            if (string.IsNullOrWhiteSpace(_systemWideLocalCulture))
	            {
	                return System.Globalization.CultureInfo.CurrentUICulture.Name;
	            }

	            return _systemWideLocalCulture;
	        }
	        set { _userLocalCulture = value; }
	    }

		public Log.MessageType Logging
		{
			// NoLog is the fallback, so logging stays off unless a file or setter sets a level.
			get { return _userLogging ?? _systemWideLogging ?? Log.MessageType.NoLog; }
			set { _userLogging = value; }
		}

		public bool EnableCrashMonitor
		{
			// Off unless a file or setter enables it.
			get { return _userEnableCrashMonitor ?? _systemWideEnableCrashMonitor ?? false; }
			set { _userEnableCrashMonitor = value; }
		}

        /// <summary>
        /// Same blank rules as InputPath, returning "" instead of null when neither layer has
        /// arguments.
        /// </summary>
        public string CrashMonitorArgs
        {
			get {
				if(!string.IsNullOrWhiteSpace(_userCrashMonitorArgs))
				{
					return _userCrashMonitorArgs;
				}

				if(string.IsNullOrWhiteSpace(_systemWideCrashMonitorArgs))
				{
					return "";
				}

				return _systemWideCrashMonitorArgs;
            }
            set { _userCrashMonitorArgs = value; }
        }

	    /// <summary>
	    /// These defaults are the values SaveSettings treats as unchanged: Enable true,
	    /// SystemDefault protocols, probe encryption false, message-channel encryption true,
	    /// certificate validation false.
	    /// </summary>
	    public bool EnableSecurityPolicies
	    {
			get { return _userEnableSecurityPolicies ?? _systemWideEnableSecurityPolicies ?? true; }
			set { _userEnableSecurityPolicies = value; }
	    }

	    public SecurityProtocolType SecurityProtocols
	    {
			// SystemDefault is the fallback and the one protocol value SaveSettings does not
			// store.
			get { return _userSecurityProtocols ?? _systemWideSecurityProtocols ?? SecurityProtocolType.SystemDefault; }
			set { _userSecurityProtocols = value; }
	    }

	    public bool EncryptProbeRequest
	    {
			get { return _userEncryptProbeRequest ?? _systemWideEncryptProbeRequest ?? false; }
			set { _userEncryptProbeRequest = value; }
	    }

	    public bool EncryptMessageChannel
	    {
			get { return _userEncryptMessageChannel ?? _systemWideEncryptMessageChannel ?? true; }
			set { _userEncryptMessageChannel = value; }
	    }

	    public bool ValidateTrustedCertificate
	    {
			get { return _userValidateTrustedCertificate ?? _systemWideValidateTrustedCertificate ?? false; }
			set { _userValidateTrustedCertificate = value; }
	    }

		public bool OutlineBorderSetting
		{
		    get { return _userShowOutlineBorder ?? _systemWideShowOutlineBorder ?? true; }
		    set { _userShowOutlineBorder = value; }
		}

        #region MultiMonitor Support

		/// <summary>
		/// Resolved into the user field during Reload, with 3 as the last fallback. Because it is
		/// then never null, the video section is always saved after a Reload.
		/// </summary>
		public int MaxMonitorsSupported
		{
			get { return _userMaxMonitorsSupported ?? _systemWideMaxMonitorsSupported ?? 3; }
			set { _userMaxMonitorsSupported = value; }
		}

		public Settings.ExtendedDisplayPosition ExtendedDisplayPos
		{
		    // Also resolved during Reload. RightMost applies when neither file sets a position.
		    get { return _userExtendedDisplayPos ?? _systemWideExtendedDisplayPos ?? Settings.ExtendedDisplayPosition.RightMost; }
            set { _userExtendedDisplayPos = value; }
		}

		#endregion

        #region Device Discovery Settings

	    public TimeSpan DiscoverScanTime
	    {
			// The default comes from Settings.Defaults and is the same value SaveSettings compares
			// against before writing a scan time.
			get { return _userDiscoverScanTime ?? _systemWideDiscoverScanTime ?? Settings.Defaults.DiscoverScanTime; }
			set { _userDiscoverScanTime = value; }
	    }

	    public int DiscoverRetry
	    {
			// The fallback is 2, matching the value SaveSettings skips.
			get { return _userDiscoverRetry ?? _systemWideDiscoverRetry ?? 2; }
			set { _userDiscoverRetry = value; }
	    }

	    #endregion

		#endregion

		#region Save Settings

		/// <summary>
		/// Copies user-layer fields into the loaded user document and saves it to UserConfigPath.
		/// Each section is either replaced, rebuilt from a reused loaded object, or left as loaded,
		/// following the rules below. Any exception is logged and swallowed, and the document may
		/// be left partly updated.
		/// </summary>
		public void SaveSettings()
	    {
            if (UserXmlSettings == null)
            {
                return;
            }

            try
            {
                // Mode and logging are copied even when null, unlike the sections below that are
                // skipped when unset. A null user crash-monitor flag leaves that section as
                // loaded.
                UserXmlSettings.Mode = _userMode;
                UserXmlSettings.Logging = _userLogging;

                //CrashMonitorSettings
                if (_userEnableCrashMonitor != null)
                {
                    //only specified if true, or args specified
                    if (_userEnableCrashMonitor.Value || !string.IsNullOrWhiteSpace(_userCrashMonitorArgs))
                    {
                        // The section is replaced only when monitoring is on or arguments are
                        // given. Enable false with no arguments removes the section from the
                        // user file.
                        UserXmlSettings.CrashMonitorSettings = new CrashMonitorSettings
                        {
                            Enable = _userEnableCrashMonitor,
                            Args = _userCrashMonitorArgs
                        };
                    }
                    else
                    {
                        UserXmlSettings.CrashMonitorSettings = null;
                    }
                }

                //StartupSettings
                if (!string.IsNullOrEmpty(_userInputPath) || _userAutoDiscovery != null ||
                    _userShowConnectDialog != null || !string.IsNullOrWhiteSpace(_userLocalCulture) || !string.IsNullOrEmpty(_userName) || _persistentSessionDelegation != null || !string.IsNullOrEmpty(_initialInstallSetupVal)
                    || _userAgreementOnStartupEnabled != null)
                {
                    // This block runs only when at least one user startup value is set; otherwise
                    // the loaded section stays untouched. It writes into the startup object
                    // captured by the last Reload, or a new one when none was loaded. The input
                    // path and name are tested with IsNullOrEmpty, the culture with
                    // IsNullOrWhiteSpace.
                    StartupSettings startup = UserStartupSettings ?? new StartupSettings();

                    startup.InputPath = _userInputPath;
                    startup.IsAutoDiscoveryEnabled = _userAutoDiscovery;
                    startup.IsShowConnectDialogOnStartupEnabled = _userShowConnectDialog;
                    startup.LocalCulture = _userLocalCulture;
                    startup.UserName = _userName;
                    startup.PersistentSessionDelegation = _persistentSessionDelegation;
                    startup.InitialInstallSetupVal = _initialInstallSetupVal;
                    startup.IsShowAgreementDialogOnStartup = _userAgreementOnStartupEnabled;
                    UserXmlSettings.StartupSettings = startup;
                }

                //UpdateSettings
                if (_userEnableUpdate != null || _userAutoUpdate != null || _userFullUpdate != null || !string.IsNullOrWhiteSpace(_userUpdatePath))
                {
                    // Runs when any user update value is set. It reuses the loaded update object
                    // and writes all four values, including any that are null.
                    UpdateSettings update = UserUpdateSettings ?? new UpdateSettings();
                    update.EnableUpdate = _userEnableUpdate;
                    update.AutoUpdate = _userAutoUpdate;
                    update.ForceFullUpdate = _userFullUpdate;
                    update.UpdatePath = _userUpdatePath;

                    UserXmlSettings.UpdateSettings = update;
                }

                //StreamSettings
                if (_userRealtime != null || _userLockedOption != null || _userShowResponseTime != null || _userShowOutlineBorder != null)
                {
                    // Reuses the loaded stream object, and all four user values are written
                    // together.
                    StreamSettings stream = UserStreamSettings ?? new StreamSettings();
					stream.IsRealTime = _userRealtime;
					stream.UserLockedOption = _userLockedOption;
					stream.ShowResponseTime = _userShowResponseTime;
                    stream.ShowOutlineBorder = _userShowOutlineBorder;

                    UserXmlSettings.StreamSettings = stream;
                }

				// AudioSettings
                if (_userRestoreLocalSpeaker != null)
                {
                    // Only the local-speaker subsection is replaced. The loaded audio object is
                    // reused when there is one.
                    AudioSettings audio = UserAudioSettings ?? new AudioSettings();
                    audio.AudioLocalSpeakerSettings = new AudioLocalSpeakerSettings {RestoreLocalSpeaker = _userRestoreLocalSpeaker};
                    UserXmlSettings.AudioSettings = audio;

                }

                //VideoSettings
                VideoSettings video = null;	

                // The video object starts null. Each block below picks the loaded user video
                // object first, then one created by an earlier block, then a new one, so all
                // blocks edit the same object.
                if(_userCodec != null)
                {
                    video = UserVideoSettings ?? new VideoSettings();
                    video.Codec = _userCodec;	
                }

                // The frame-rate block is built only when the current user Fps is set. Max, Min
                // and Step come from user fields that Reload has already resolved.
                if(_userFps != null)
				{
				    video = UserVideoSettings ?? video ?? new VideoSettings();

                    video.FrameRateSettings = new FrameRateSettings { Fps = _userFps, Max = _userMaxFps, Min = _userMinFps, Step = _userFpsStep};
				}

                // Same pattern as frame rate. Quality triggers the block, and its bounds and step
                // go with it.
                if (_userQuality != null)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    video.QualitySettings = new QualitySettings { Quality = _userQuality, Max = _userMaxQuality, Min = _userMinQuality, Step = _userQualityStep};
                }

				// Either bitrate bound on its own is enough to write the bitrate block.
				if(_userMaxBitrate != null || _userMinBitrate != null)
				{
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    video.BitrateSettings = new BitrateSettings { Max = _userMaxBitrate, Min = _userMinBitrate };
				}
	
                if (_userExtendedDisplayPos != null)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    // Codec, frame rate, quality, bitrate, display position and the maximum
                    // monitor count are the triggers that decide to write this section.
                    video.ExtendedDisplayPosition = _userExtendedDisplayPos;
                }

                // After GetVideoSettings this field and the display position are never null, so
                // once Reload has run the video section is always written.
                if (_userMaxMonitorsSupported != null)
                {
                    video = UserVideoSettings ?? video ?? new VideoSettings();
                    video.MaxMonitors = _userMaxMonitorsSupported;
                }

				// When no block ran, video is still null and the user document's video section is
				// cleared.
				UserXmlSettings.VideoSettings = video;

                //DiscoverSettings
			    UserXmlSettings.DiscoverSettings = null;
			    // The discover section is rebuilt from scratch on each save, not reused from the
			    // load. A scan time equal to Settings.Defaults.DiscoverScanTime is not written.
			    if (_userDiscoverScanTime != null && _userDiscoverScanTime.Value != Settings.Defaults.DiscoverScanTime)
			    {
			        var currentSettings = new DiscoverSettings { ScanTime = _userDiscoverScanTime };
			        UserXmlSettings.DiscoverSettings = currentSettings;
			    }

                // A retry count of 2 matches the getter's default and is not written. Otherwise it
                // joins the section created above, or a new one.
                if (_userDiscoverRetry != null && _userDiscoverRetry.Value != 2)
                {
                    if (UserXmlSettings.DiscoverSettings == null)
                    {
                        UserXmlSettings.DiscoverSettings = new DiscoverSettings();
                    }
                    UserXmlSettings.DiscoverSettings.Retry = _userDiscoverRetry;
                }

                //SecurityPolicySettings
			    SecurityPolicesSettings polices = null;

                // The security object is created by the first value that differs from its getter
                // default. When Enable is true, nothing is stored for it.
                if (_userEnableSecurityPolicies != null && _userEnableSecurityPolicies == false)
			    {
			        polices = new SecurityPolicesSettings { Enable = _userEnableSecurityPolicies };
			    }

                // Any protocol other than SystemDefault is stored, whether or not an earlier check
                // created the object.
                if (_userSecurityProtocols != null && _userSecurityProtocols.Value != SecurityProtocolType.SystemDefault)
			    {
                    if (polices == null)
                    {
                        polices = new SecurityPolicesSettings();
                    }
			        polices.SecurityProtocols = _userSecurityProtocols;
			    }

                // Probe encryption is stored only when true, since false is its default.
                if (_userEncryptProbeRequest != null && _userEncryptProbeRequest == true)
                {
                    if (polices == null)
                    {
                        polices = new SecurityPolicesSettings();
                    }
                    polices.IsEncryptProbeRequest = _userEncryptProbeRequest;
                }

                // Message-channel encryption is stored only when false, since true is its default.
                if (_userEncryptMessageChannel != null && _userEncryptMessageChannel == false)
                {
                    if (polices == null)
                    {
                        polices = new SecurityPolicesSettings();
                    }
                    polices.IsEncryptMessageChannel = _userEncryptMessageChannel;
                }

                // Certificate validation is stored only when true.
                if (_userValidateTrustedCertificate != null && _userValidateTrustedCertificate == true)
                {
                    if (polices == null)
                    {
                        polices = new SecurityPolicesSettings();
                    }
                    polices.IsValidateTrustedCertificate = _userValidateTrustedCertificate;
                }

                // When every user value is at its default, polices is null and the user document's
                // security section is cleared. A newly loaded instance then takes these settings
                // from the system-wide file or the getter defaults.
                UserXmlSettings.SecurityPoliciesSettings = polices;

                //Save
                UserXmlSettings.Save(SettingsViewModel.UserConfigPath);
            }
            catch (Exception e)
            {
                // Errors, including ones raised by Save, are only logged, and the caller is not
                // told the save failed.
                Log.Error(Tag, "SettingsHelper.SaveSettings, EXCEPTION  {0}", e);
            }
		}

		/// <summary>
		///     Restore factory defaults to User Settings, NOT SYSTEM WIDE !.
		/// </summary>
        private void SaveDefaults()
		{
			// Builds a complete document holding the getters' built-in defaults for most settings.
			// LocalCulture carries the current user culture field, which may be null. The document
			// is written beside the user settings as config.default.xml rather than over the user
			// file.
			try
			{
                var defaultConfig = new XmlSettings
                    {
                        Mode = Settings.ModeType.Released,
                        Logging = Log.MessageType.NoLog,
                        CrashMonitorSettings = new CrashMonitorSettings {Enable = false},
                        SecurityPoliciesSettings = new SecurityPolicesSettings
                        {
                            Enable = true,
                            IsEncryptMessageChannel = true, 
                            IsEncryptProbeRequest = false, 
                            IsValidateTrustedCertificate = false, 
                            SecurityProtocols = SecurityProtocolType.SystemDefault
                        },
                        StartupSettings = new StartupSettings
                        {
                            InputPath = "c:\\\\sample.roomlist",
                            IsAutoDiscoveryEnabled = true,
                            IsShowConnectDialogOnStartupEnabled = true,
                            LocalCulture = _userLocalCulture
                        },
                        UpdateSettings = new UpdateSettings
                        {
                            AutoUpdate = false, 
                            EnableUpdate = true, 
                            ForceFullUpdate = true, 
                            UpdatePath = "https://updates.example/blob/packages/win"
                        },
                        StreamSettings = new StreamSettings
                        {
                            IsRealTime = true, 
                            UserLockedOption = Settings.UserLockedOptions.Stop, 
                            ShowResponseTime = false
                        },
                        AudioSettings = new AudioSettings { AudioLocalSpeakerSettings = new AudioLocalSpeakerSettings { RestoreLocalSpeaker = true }},
                        VideoSettings = new VideoSettings
                            {
                                Codec = VideoCodec.Auto,
                                FrameRateSettings = new FrameRateSettings
                                {
                                    Fps = 30d,
                                    Max = 30d,
                                    Min = 1d,
                                    Step = 1d
                                },
                                QualitySettings = new QualitySettings
                                {
                                    Quality = 85,
                                    Max = 100d,
                                    Min = 0d,
                                    Step = 1d
                                },
                                BitrateSettings = new BitrateSettings
                                {
                                    Max = 8500d,
                                    Min = 250d
                                },
                                MaxMonitors = 3,
                                ExtendedDisplayPosition = Settings.ExtendedDisplayPosition.RightMost
                            },
                        DiscoverSettings = new DiscoverSettings
                        {
                            ScanTime = Settings.Defaults.DiscoverScanTime,
                            Retry = 2
                        }
                    };
				// Path.Combine joins the user settings folder and the file name. Any failure while
				// building or saving is logged and swallowed.
				defaultConfig.Save(Path.Combine(SettingsViewModel.UserSettingsPath, "config.default.xml"));
			}
			catch (Exception e)
			{
				Log.Error(Tag, "SettingsHelper.SaveSettings, EXCEPTION  {0}", e);
			}
		}

	    /// <summary>
	    /// Static, so it needs no instance or Reload. It reads both files fresh and applies the
	    /// same order as LocalCulture. Example: user culture blank and system-wide "fr-FR" gives
	    /// "fr-FR"; both blank gives CurrentUICulture.Name.
	    /// </summary>
	    public static string GetConfigLocalCulture()
		{
			try
			{
                XmlSettings SystemWideXmlSettings = null;
                XmlSettings UserXmlSettings = null;

                if (SettingsViewModel.SystemWideConfigPath != null && IsXmlFile(SettingsViewModel.SystemWideConfigPath) && File.Exists(SettingsViewModel.SystemWideConfigPath))
                {
                    SystemWideXmlSettings = new Uri(SettingsViewModel.SystemWideConfigPath, UriKind.Absolute).Deserialize<XmlSettings>();
                }

                // Unlike the constructor, this requires the user file to exist; a missing file is
                // simply skipped.
                if (SettingsViewModel.UserConfigPath != null && IsXmlFile(SettingsViewModel.UserConfigPath) && File.Exists(SettingsViewModel.UserConfigPath))
                {
                    UserXmlSettings = new Uri(SettingsViewModel.UserConfigPath, UriKind.Absolute).Deserialize<XmlSettings>();
                }

                StartupSettings userStartupSettings = null;
                StartupSettings systemWideStartupSettings = null;

                if (UserXmlSettings != null) { userStartupSettings = UserXmlSettings.StartupSettings; }
                if (SystemWideXmlSettings != null) { systemWideStartupSettings = SystemWideXmlSettings.StartupSettings; }

                // These locals start empty. A missing document or startup section then behaves
                // like a blank culture and falls through.
                string _userLocalCulture = string.Empty;
                string _systemWideLocalCulture = string.Empty;

                if (userStartupSettings != null)
                {
                    _userLocalCulture = userStartupSettings.LocalCulture;
                }


                if (systemWideStartupSettings != null)
                {
                    _systemWideLocalCulture = systemWideStartupSettings.LocalCulture;
                }

                // The user culture wins when non-blank, then the system-wide culture when
                // non-blank, otherwise the current UI culture name.
                return string.IsNullOrWhiteSpace(_userLocalCulture) ? !string.IsNullOrWhiteSpace(_systemWideLocalCulture) ? _systemWideLocalCulture : System.Globalization.CultureInfo.CurrentUICulture.Name : _userLocalCulture;
			}
			catch (Exception e)
			{
				Log.Error(Tag, "SettingsHelper.GetConfigLocalCulture, EXCEPTION  {0}", e);
			}

		    // Reached only when reading or deserializing threw, so an unreadable file yields the
		    // UI culture instead of an exception.
		    return System.Globalization.CultureInfo.CurrentUICulture.Name;
		}

		#endregion

		#region Restore Settings

		/// <summary>
		/// Public entry point that fills the fields from both files.
		/// </summary>
		public void Reload()
		{
            ReloadXmlSettings();
		}

	    /// <summary>
	    /// A layer whose file is missing keeps its current document, either the empty one from the
	    /// constructor or the previous load. Mode and logging are overwritten on every load, but
	    /// other fields change only when their section is present, so earlier values survive a
	    /// missing section.
	    /// </summary>
	    private void ReloadXmlSettings()
	    {
            try
            {
				if (SettingsViewModel.UserConfigPath != null && IsXmlFile(SettingsViewModel.UserConfigPath) && File.Exists(SettingsViewModel.UserConfigPath))
				{
					var uri = new Uri(SettingsViewModel.UserConfigPath, UriKind.Absolute);
					UserXmlSettings = uri.Deserialize<XmlSettings>();
				}

				if (SettingsViewModel.SystemWideConfigPath != null && IsXmlFile(SettingsViewModel.SystemWideConfigPath) && File.Exists(SettingsViewModel.SystemWideConfigPath))
				{
					var uri = new Uri(SettingsViewModel.SystemWideConfigPath, UriKind.Absolute);
					SystemWideXmlSettings = uri.Deserialize<XmlSettings>();
                }
				
                //ModeType, Logging, CrashMonitor
                if (UserXmlSettings != null)
                {
                    // Copied even when null, which returns these two settings to the system-wide
                    // value or default.
                    _userMode = UserXmlSettings.Mode;
                    _userLogging = UserXmlSettings.Logging;
					
					if (UserXmlSettings.CrashMonitorSettings != null)
					{
						_userEnableCrashMonitor = UserXmlSettings.CrashMonitorSettings.Enable;
						_userCrashMonitorArgs = UserXmlSettings.CrashMonitorSettings.Args;
					}
				}

                if (SystemWideXmlSettings != null)
                {
                    _systemWideMode = SystemWideXmlSettings.Mode;
                    _systemWideLogging = SystemWideXmlSettings.Logging;

					// Crash-monitor fields change only when that section exists, so an absent
					// section keeps the earlier values.
					if (SystemWideXmlSettings.CrashMonitorSettings != null)
                    {
                        _systemWideEnableCrashMonitor = SystemWideXmlSettings.CrashMonitorSettings.Enable;
                        _systemWideCrashMonitorArgs = SystemWideXmlSettings.CrashMonitorSettings.Args;
                    }
  				}

                // These run after both documents are in place. Each reads only its own section
                // from both layers.
                GetStartupSettings();
                GetUpdateSettings();
                GetStreamSettings();
                GetVideoSettings();
                GetAudioSettings();
                GetDiscoverSettings();
                GetSecuritySettings();

            }
            catch (Exception e)
            {
                Log.Error(Tag, "SettingsHelper.ReloadXmlSettings, EXCEPTION  {0}", e);
            }
	    }
	    
        /// <summary>
        /// Snapshots of the user file's sections from the last load. SaveSettings reuses the
        /// startup, update, stream, video and audio snapshots so its edits go into the loaded
        /// objects. UserStartupSettings is public and static, so all instances share it.
        /// </summary>
        public static StartupSettings UserStartupSettings { get; set; }
        private UpdateSettings UserUpdateSettings { get; set; }
        private StreamSettings UserStreamSettings { get; set; }
        private VideoSettings UserVideoSettings { get; set; }
        private AudioSettings UserAudioSettings { get; set; }
        private SecurityPolicesSettings UserSecurityPolicesSettings { get; set; }

        /// <summary>
        /// The system-wide layer supplies only discovery, connect dialog, agreement, input path and
        /// culture. User name, delegation and install value come from the user file alone.
        /// </summary>
        private void GetStartupSettings()
        {
            StartupSettings userStartupSettings = null;
            StartupSettings systemWideStartupSettings = null;

            if (UserXmlSettings != null) { userStartupSettings = UserXmlSettings.StartupSettings; }
            if (SystemWideXmlSettings != null) { systemWideStartupSettings = SystemWideXmlSettings.StartupSettings; }

            if (userStartupSettings != null)
            {
				_userAutoDiscovery = userStartupSettings.IsAutoDiscoveryEnabled;
				_userShowConnectDialog = userStartupSettings.IsShowConnectDialogOnStartupEnabled;
				_userAgreementOnStartupEnabled = userStartupSettings.IsShowAgreementDialogOnStartup;
                _userInputPath = userStartupSettings.Input;
                _userLocalCulture = userStartupSettings.LocalCulture;
                _userName = userStartupSettings.UserName;
                _persistentSessionDelegation = userStartupSettings.PersistentSessionDelegation;
                _initialInstallSetupVal = userStartupSettings.InitialInstallSetupVal;
            }


            if (systemWideStartupSettings != null)
            {
				_systemWideAutoDiscovery = systemWideStartupSettings.IsAutoDiscoveryEnabled;
				_systemWideShowConnectDialog = systemWideStartupSettings.IsShowConnectDialogOnStartupEnabled;
				_systemWideAgreementOnStartupEnabled = systemWideStartupSettings.IsShowAgreementDialogOnStartup;
				_systemWideInputPath = systemWideStartupSettings.Input;
                _systemWideLocalCulture = systemWideStartupSettings.LocalCulture;
            }

	        // Set even when null, so a user file without a startup section makes SaveSettings
	        // start a new one.
	        UserStartupSettings = userStartupSettings;
        }

        /// <summary>
        /// Copies the four update values from each layer's section when present, then keeps the
        /// user section for SaveSettings.
        /// </summary>
        private void GetUpdateSettings()
        {
            UpdateSettings userUpdateSettings = null;
            UpdateSettings systemWideUpdateSettings = null;

            if (UserXmlSettings != null) { userUpdateSettings = UserXmlSettings.UpdateSettings; }
            if (SystemWideXmlSettings != null) { systemWideUpdateSettings = SystemWideXmlSettings.UpdateSettings; }

            if (userUpdateSettings != null)
            {
                _userEnableUpdate = userUpdateSettings.EnableUpdate;
                _userAutoUpdate = userUpdateSettings.AutoUpdate;
                _userFullUpdate = userUpdateSettings.ForceFullUpdate;
                _userUpdatePath = userUpdateSettings.UpdatePath;
            }

            if (systemWideUpdateSettings != null)
            {
                _systemWideEnableUpdate = systemWideUpdateSettings.EnableUpdate;
                _systemWideAutoUpdate = systemWideUpdateSettings.AutoUpdate;
                _systermWideFullUpdate = systemWideUpdateSettings.ForceFullUpdate;
                _systemWideUpdatePath = systemWideUpdateSettings.UpdatePath;
            }

            // Null when the user file has no update section, which makes SaveSettings create a
            // fresh object.
            UserUpdateSettings = userUpdateSettings;
        }

        /// <summary>
        /// Copies the four stream values per layer, then stores the user section for reuse on save.
        /// </summary>
        private void GetStreamSettings()
        {
            StreamSettings userStreamSettings = null;
            StreamSettings systemWideStreamSettings = null;

            if (UserXmlSettings != null) { userStreamSettings = UserXmlSettings.StreamSettings; }
            if (SystemWideXmlSettings != null)  { systemWideStreamSettings = SystemWideXmlSettings.StreamSettings; }

			if (userStreamSettings != null)
            {
				_userRealtime = userStreamSettings.IsRealTime;
				_userLockedOption = userStreamSettings.UserLockedOption;
				_userShowResponseTime = userStreamSettings.ShowResponseTime;
                _userShowOutlineBorder = userStreamSettings.ShowOutlineBorder;
            }

            if (systemWideStreamSettings != null)
            {
				_systemWideRealtime = systemWideStreamSettings.IsRealTime;
				_systemWideLockedOption = systemWideStreamSettings.UserLockedOption;
				_systemWideShowResponseTime = systemWideStreamSettings.ShowResponseTime;
                _systemWideShowOutlineBorder = systemWideStreamSettings.ShowOutlineBorder;
            }

            UserStreamSettings = userStreamSettings;
        }

        /// <summary>
        /// Copies both layers, then fills the user Max/Min/Step, monitor count and display position
        /// with the resolved value. Later getters and SaveSettings therefore see concrete values
        /// there.
        /// </summary>
        private void GetVideoSettings()
        {
            VideoSettings userVideoSettings = null;
            VideoSettings systemWideVideoSettings = null;

            if (UserXmlSettings != null) { userVideoSettings = UserXmlSettings.VideoSettings; }
            if (SystemWideXmlSettings != null) { systemWideVideoSettings = SystemWideXmlSettings.VideoSettings; }

            if (userVideoSettings != null)
            {
                _userCodec = userVideoSettings.Codec;

                var frameRateSettings = userVideoSettings.FrameRateSettings;
                var qualitySettings = userVideoSettings.QualitySettings;
                

                if (frameRateSettings != null)
                {
                    _userFps = frameRateSettings.Fps;
                    _userMaxFps = frameRateSettings.Max;
                    _userMinFps = frameRateSettings.Min;
                    _userFpsStep = frameRateSettings.Step;
                }

                if (qualitySettings != null)
                {
                    _userQuality = qualitySettings.Quality;
                    _userMaxQuality = qualitySettings.Max;
                    _userMinQuality = qualitySettings.Min;
                    _userQualityStep = qualitySettings.Step;
                }

                var bitrateSettings = userVideoSettings.BitrateSettings;
                if (bitrateSettings != null)
                {
                    _userMaxBitrate = bitrateSettings.Max;
                    _userMinBitrate = bitrateSettings.Min;
                }

                // Copied even when null; the merge at the end of this method fills it.
                _userMaxMonitorsSupported = userVideoSettings.MaxMonitors;
                _userExtendedDisplayPos = userVideoSettings.ExtendedDisplayPosition;

            }

            if (systemWideVideoSettings != null)
            {
                _systemWideCodec = systemWideVideoSettings.Codec;

                var frameRateSettings = systemWideVideoSettings.FrameRateSettings;
                var qualitySettings = systemWideVideoSettings.QualitySettings;

                if (frameRateSettings != null)
                {
                    _systemWideFps = frameRateSettings.Fps;
                    _systemWideMaxFps = frameRateSettings.Max;
                    _systemWideMinFps = frameRateSettings.Min;
                    _systemWideFpsStep = frameRateSettings.Step;
                }

                if (qualitySettings != null)
                {
                    _systemWideQuality = qualitySettings.Quality;
                    _systemWideMaxQuality = qualitySettings.Max;
                    _systemWideMinQuality = qualitySettings.Min;
                    _systemWideQualityStep = qualitySettings.Step;
                }

                var bitrateSettings = systemWideVideoSettings.BitrateSettings;

                if(bitrateSettings != null)
                {
                    _systemWideMaxBitrate = bitrateSettings.Max;
                    _systemWideMinBitrate = bitrateSettings.Min;
                }

                _systemWideMaxMonitorsSupported = systemWideVideoSettings.MaxMonitors;
                _systemWideExtendedDisplayPos = systemWideVideoSettings.ExtendedDisplayPosition;

            }


			// Fallback order is user, then system-wide, then the same default the getter uses.
			// Example: user Min fps null and system-wide null give 1.
			_userMaxFps = _userMaxFps ?? _systemWideMaxFps ?? 30d;
			_userMinFps = _userMinFps ?? _systemWideMinFps ?? 1d;
			_userFpsStep = _userFpsStep ?? _systemWideFpsStep ?? 1d;

			_userMaxQuality = _userMaxQuality ?? _systemWideMaxQuality ?? 100d;
			_userMinQuality = _userMinQuality ?? _systemWideMinQuality ?? 0d;
            _userQualityStep = _userQualityStep ?? _systemWideQualityStep ?? 1d;

            // These two resolved values are what guarantee SaveSettings always writes a video
            // section after a load.
            _userMaxMonitorsSupported = _userMaxMonitorsSupported ?? _systemWideMaxMonitorsSupported ?? 3;
            _userExtendedDisplayPos = _userExtendedDisplayPos ?? _systemWideExtendedDisplayPos ?? Settings.ExtendedDisplayPosition.RightMost;

            UserVideoSettings = userVideoSettings;
        }

        /// <summary>
        /// The local-speaker subsection must be present in a layer before its flag is read.
        /// </summary>
        private void GetAudioSettings()
        {
            AudioSettings userAudioSettings = null;
            AudioSettings systemWideAudioSettings = null;

            if (UserXmlSettings != null) { userAudioSettings = UserXmlSettings.AudioSettings; }
            if (SystemWideXmlSettings != null)  { systemWideAudioSettings = SystemWideXmlSettings.AudioSettings; }

            if (userAudioSettings != null && userAudioSettings.AudioLocalSpeakerSettings != null)
            {
                _userRestoreLocalSpeaker = userAudioSettings.AudioLocalSpeakerSettings.RestoreLocalSpeaker;
            }

            if (systemWideAudioSettings != null && systemWideAudioSettings.AudioLocalSpeakerSettings != null)
            {
                _systemWiderRestoreLocalSpeaker = systemWideAudioSettings.AudioLocalSpeakerSettings.RestoreLocalSpeaker;
            }

            UserAudioSettings = userAudioSettings;
        }

        /// <summary>
        /// No snapshot is stored here, since SaveSettings builds the discover section from scratch.
        /// </summary>
        private void GetDiscoverSettings()
        {
            DiscoverSettings userDiscoverSettings = null;
            DiscoverSettings systemWideDiscoverSettings = null;

            if (UserXmlSettings != null) { userDiscoverSettings = UserXmlSettings.DiscoverSettings; }
            if (SystemWideXmlSettings != null) { systemWideDiscoverSettings = SystemWideXmlSettings.DiscoverSettings; }

            if (userDiscoverSettings != null)
            {
                // The null checks keep a missing element from clearing a value that is already
                // set.
                if (userDiscoverSettings.ScanTime != null) { _userDiscoverScanTime = userDiscoverSettings.ScanTime; }
                if (userDiscoverSettings.Retry != null) { _userDiscoverRetry = userDiscoverSettings.Retry; }
            }


            if (systemWideDiscoverSettings != null)
            {
                if (systemWideDiscoverSettings.ScanTime != null) { _systemWideDiscoverScanTime = systemWideDiscoverSettings.ScanTime; }
                if (systemWideDiscoverSettings.Retry != null) { _systemWideDiscoverRetry = systemWideDiscoverSettings.Retry; }
            }
        }

	    /// <summary>
	    /// Copies the five security values for each layer whose section is present. A null value in
	    /// the file is copied as null.
	    /// </summary>
	    private void GetSecuritySettings()
	    {
	        SecurityPolicesSettings userPolicySettings = null;
			SecurityPolicesSettings systemWidePolicySettings = null;

			if (UserXmlSettings != null) { userPolicySettings = UserXmlSettings.SecurityPoliciesSettings; }
			if (SystemWideXmlSettings != null) { systemWidePolicySettings = SystemWideXmlSettings.SecurityPoliciesSettings; }

	        if (userPolicySettings != null)
	        {
	            _userEnableSecurityPolicies = userPolicySettings.Enable;
                _userSecurityProtocols = userPolicySettings.SecurityProtocols;
	            _userEncryptProbeRequest = userPolicySettings.IsEncryptProbeRequest;
	            _userEncryptMessageChannel = userPolicySettings.IsEncryptMessageChannel;
	            _userValidateTrustedCertificate = userPolicySettings.IsValidateTrustedCertificate;
	        }

	        if (systemWidePolicySettings != null)
	        {
	            _systemWideEnableSecurityPolicies = systemWidePolicySettings.Enable;
	            _systemWideSecurityProtocols = systemWidePolicySettings.SecurityProtocols;
	            _systemWideEncryptProbeRequest = systemWidePolicySettings.IsEncryptProbeRequest;
	            _systemWideEncryptMessageChannel = systemWidePolicySettings.IsEncryptMessageChannel;
	            _systemWideValidateTrustedCertificate = systemWidePolicySettings.IsValidateTrustedCertificate;
	        }

	        UserSecurityPolicesSettings = userPolicySettings;
	    }

		#endregion
	}
}
