/*
 * Holds the application's settings as a change-notifying object. Most properties write through
 * UpdateProperty or UpdateReference from the base class, but Quality and Fps go through Constrain,
 * which clamps them first to their adjustable level range and then to fixed hard bounds. Set
 * copies another instance one property at a time through the same setters, and the copy
 * constructor relies on it. Each Is...Changed method compares a single property, and
 * Equals(Settings) chains a subset of them, returning false at the first difference. Defaults
 * gathers constant starting values, though most field initializers repeat them as literals.
 */
namespace zalbera.app
{
  using System;
  using zalbera.app.configs;
  using zalbera.services.definitions;
  using Caliburn.Micro.Toolkit.ComponentModel;
  using CSharp.Toolkit.Logging;
  using System.Net;
  using System.Timers;
  using System.Windows;
  using System.Windows.Data;
  using System.Xml.Serialization;
  using Caliburn.Micro;
  using Squirrel;


  /// <summary>
  /// Instances are compared with the typed Equals and the per-property change checks. They are
  /// filled either by their field initializers or by copying another instance through Set.
  /// </summary>
  public class Settings : PropertyChangedBaseEx, IEquatable<Settings>
	{
    #region Constants
    /// <summary>
    /// Tolerance for the double comparisons in the Is...Changed methods. For example, Quality
    /// values of 85.0 and 85.005 differ by 0.005, which is not above 0.01, so they count as
    /// unchanged.
    /// </summary>
    private const Double Epsilon = 0.01;
    #endregion

    #region Nested constants: Defaults
    /// <summary>
    /// Most field initializers below repeat these values as literals instead of reading them.
    /// DiscoverScanTime is the only one referenced, so editing a constant here leaves the start
    /// value of the matching field unchanged.
    /// </summary>
    public static class Defaults
    {
      public static readonly TimeSpan DiscoverScanTime = TimeSpan.FromSeconds(10.25);
      public const Double Quality = 85.0;
      public const Double QualityMax = 100.0;
      public const Double QualityMin = 0.0;
      public const Double QualityStep = 1;
      public const Double Fps = 30.0;
      public const Double FpsMax = 30.0;
      public const Double FpsMin = 1.0;
      public const Double FpsStep = 1;
      public const Double BitrateMax = 8500.0;
      public const Double BitrateMin = 250.0;
      public const ModeType Mode = ModeType.Released;
      public const Boolean EnableUpdate = true;
      public const Boolean AutoUpdate = false;

      /// <summary>
      /// Set Guest-Deployable AutoUpdate feature to ON state by default.
      /// </summary>
      public const Boolean GuestDeployableAutoUpdate = true;

      public const Boolean ForceFullUpdate = true;
      public const Boolean StreamRealtime = true;
      public const Boolean StreamShowResponseTime = false;
      public const UserLockedOptions StreamLockedOption = UserLockedOptions.Stop;
      public const Boolean AudioLocalSpeakerRestore = true;
      public const VideoCodec Codec = VideoCodec.Auto;
      public const Boolean DiscoveryAuto = true;
      public const Boolean ShowConnectDialog = true;
      public const Boolean ShowAgreementDialog = true;
      public const Boolean IsFlowDirectionRightToLeft = false;
      public const Int32 MaxMonitorsSupported = 3;
      public const ExtendedDisplayPosition ExtendedDisplayPosition = ExtendedDisplayPosition.RightMost;
      public const Log.MessageType Logging = Log.MessageType.Information;
      public const Boolean EnableCrashMonitor = false;
      public const String CrashMonitorArgs = "";
      public const Boolean EnableSecurityPolicies = true;
      public const SecurityProtocolType SecurityProtocols = SecurityProtocolType.SystemDefault;
      public const Int32 DiscoverRetry = 2;
      public const Boolean EncryptProbeRequest = false;
      public const Boolean EncryptMessageChannel = true;
      public const Boolean ValidateTrustedCertificate = false;

      public const Boolean EnableEncryptProbeSetting = false;
      public const Boolean EnableEncryptMessageSetting = false;
      public const Boolean EnableTrustedCertificateSetting = true;
      public const Boolean OutlineBorderSetting = true;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Each wrapped property passes its own name to UpdateProperty as a literal string, so renaming
    /// a property means updating that string to match.
    /// </summary>
    public String UserName
    {
      get
      {
        return _username;
      }
      set
      {
        UpdateProperty(ref _username, value, "UserName");
      }
    }
    private String _username;

    /// <summary>
    /// This is a plain auto-property, so assignments raise no change notification from this class.
    /// It starts as null, and IsPersistantSessionDelegation treats null and 0 as different values.
    /// </summary>
    public Int32? PersistentSessionDelegation { get; set; } = null;

    public String InitialInstallSetupVal
    {
      get
      {
        return _initialInstallSetup;
      }
      set
      {
        UpdateProperty(ref _initialInstallSetup, value, "InitialInstallSetupVal");
      }
    }
    private String _initialInstallSetup;
    #endregion

    #region InputMedia
    #region Nested constants: Mode
    /// <summary>
    /// Members take underlying values 0 to 5 in declaration order. Developer, as value 0, is what
    /// an uninitialised ModeType field holds, and inserting a member shifts the numbers of those
    /// after it.
    /// </summary>
    public enum ModeType
		{
			Developer,
			Alpha,
			Beta,
			QE,
			Released,
			Debug
		}
    #endregion

    #region Nested constants: UserLockedOptions
    public enum UserLockedOptions
    {
      Nothing,
      Pause,
      Stop
    }
    #endregion

    #region Properties
    public String RoomListPath
    {
      get
      {
        return _roomListPath;
      }
      set
      {
        UpdateProperty(ref _roomListPath, value, "RoomListPath");
      }
    }
    private String _roomListPath;

    public ModeType Mode
    {
      get
      {
        return _mode;
      }
      set
      {
        UpdateProperty(ref _mode, value, "Mode");
      }
    }
    /// <summary>
    /// There is no initializer, so a new instance starts in Developer (the zero member), not in
    /// Defaults.Mode.
    /// </summary>
    private ModeType _mode;

    public String InputPath
    {
      get
      {
        return _inputPath;
      }
      set
      {
        UpdateProperty(ref _inputPath, value, "InputPath");
      }
    }
    private String _inputPath;

    public String UpdatePath
    {
      get
      {
        return _updatePath;
      }
      set
      {
        UpdateProperty(ref _updatePath, value, "UpdatePath");
      }
    }
    private String _updatePath;

    public Boolean RestoreLocalSpeaker
    {
      get
      {
        return _restoreLocalSpeaker;
      }
      set
      {
        UpdateProperty(ref _restoreLocalSpeaker, value, "RestoreLocalSpeaker");
      }
    }
    private Boolean _restoreLocalSpeaker;

    public Boolean AutoUpdate
    {
      get
      {
        return _autoUpdate;
      }
      set
      {
        UpdateProperty(ref _autoUpdate, value, "AutoUpdate");
      }
    }
    private Boolean _autoUpdate;

    public Boolean ForceFullUpdate
    {
      get
      {
        return _forceFullUpdate;
      }
      set
      {
        UpdateProperty(ref _forceFullUpdate, value, "ForceFullUpdate");
      }
    }
    private Boolean _forceFullUpdate;

    public Boolean IsRealtime
    {
      get
      {
        return _isRealtime;
      }
      set
      {
        UpdateProperty(ref _isRealtime, value, "IsRealtime");
      }
    }
    private Boolean _isRealtime = true;

    public UserLockedOptions UserLockedOption
    {
      get
      {
        return _userLockedOption;
      }
      set
      {
        UpdateProperty(ref _userLockedOption, value, "UserLockedOption");
      }
    }
    private UserLockedOptions _userLockedOption = UserLockedOptions.Stop;

    /// <summary>
    /// Clamps first to the QualityMinLevel..QualityMaxLevel range and then to the hard range
    /// 0..100. For example, with the max level at 90, assigning 95 stores 90.
    /// </summary>
    public Double Quality
    {
      get
      {
        return _quality;
      }
      set
      {
        Constrain(ref _quality, value, this.QualityMinLevel, this.QualityMaxLevel, 0.0, 100.0, "Quality");
      }
    }
    private Double _quality = 85.0;

    /// <summary>
    /// Changing a level bound does not re-clamp the current Quality. A stored 85 stays 85 after the
    /// max level drops to 80, until Quality is next assigned.
    /// </summary>
    public Double QualityMaxLevel
    {
      get
      {
        return _qualityMaxLevel;
      }
      set
      {
        UpdateProperty(ref _qualityMaxLevel, value, "QualityMaxLevel");
      }
    }
    private Double _qualityMaxLevel = 100.0;

    public Double QualityMinLevel
    {
      get
      {
        return _qualityMinLevel;
      }
      set
      {
        UpdateProperty(ref _qualityMinLevel, value, "QualityMinLevel");
      }
    }
    private Double _qualityMinLevel = 0.0;

    public Double QualityStep
    {
      get
      {
        return _qualityStep;
      }
      set
      {
        UpdateProperty(ref _qualityStep, value, "QualityStep");
      }
    }
    private Double _qualityStep = 1;

    /// <summary>
    /// These bitrate bounds are only stored, copied and compared. Nothing in this class clamps a
    /// value against them.
    /// </summary>
    public Double BitrateMaxLevel
    {
      get
      {
        return _bitrateMaxLevel;
      }
      set
      {
        UpdateProperty(ref _bitrateMaxLevel, value, "BitrateMaxLevel");
      }
    }
    private Double _bitrateMaxLevel = 8500.0;

    public Double BitrateMinLevel
    {
      get
      {
        return _bitrateMinLevel;
      }
      set
      {
        UpdateProperty(ref _bitrateMinLevel, value, "BitrateMinLevel");
      }
    }
    private Double _bitrateMinLevel = 250.0;

    /// <summary>
    /// The hard range is 1..240, but FpsMaxLevel starts at 30. With default levels, assigning 60
    /// stores 30; FpsMaxLevel must be raised first to allow higher rates.
    /// </summary>
    public Double Fps
    {
      get
      {
        return _fps;
      }
      set
      {
        Constrain(ref _fps, value, this.FpsMinLevel, this.FpsMaxLevel, 1.0, 240.0, "Fps");
      }
    }
    private Double _fps = 30.0;

    /// <summary>
    /// Like the quality levels, this bound is not checked against FpsMinLevel, and changing it does
    /// not re-clamp the stored Fps.
    /// </summary>
    public Double FpsMaxLevel
    {
      get
      {
        return _fpsMaxLevel;
      }
      set
      {
        UpdateProperty(ref _fpsMaxLevel, value, "FpsMaxLevel");
      }
    }
    private Double _fpsMaxLevel = 30.0;

    public Double FpsMinLevel
    {
      get
      {
        return _fpsMinLevel;
      }
      set
      {
        UpdateProperty(ref _fpsMinLevel, value, "FpsMinLevel");
      }
    }
    private Double _fpsMinLevel = 1.0;

    public Double FpsStep
    {
      get
      {
        return _fpsStep;
      }
      set
      {
        UpdateProperty(ref _fpsStep, value, "FpsStep");
      }
    }
    private Double _fpsStep = 1.0;
    #endregion
    #endregion

    #region Codec
    public Boolean ShowPreferredCodec
    {
      get
      {
        return _showPreferredCodec;
      }
      set
      {
        UpdateProperty(ref _showPreferredCodec, value, "ShowPreferredCodec");
      }
    }
    private Boolean _showPreferredCodec;

    public VideoCodec PreferredCodec
    {
      get
      {
        return _preferredCodec;
      }
      set
      {
        UpdateProperty(ref _preferredCodec, value, "PreferredCodec");
      }
    }
    private VideoCodec _preferredCodec = VideoCodec.Auto;
    #endregion

    #region Discovery
    public Boolean IsAutoDiscoveryEnabled
    {
      get
      {
        return _isAutoDiscoveryEnabled;
      }
      set
      {
        UpdateProperty(ref _isAutoDiscoveryEnabled, value, "IsAutoDiscoveryEnabled");
      }
    }
    /// <summary>
    /// There is no initializer, so a new instance starts false even though Defaults.DiscoveryAuto
    /// is true.
    /// </summary>
    private Boolean _isAutoDiscoveryEnabled;
    #endregion

    #region ConnectDialog
    public Boolean IsShowConnectDialogOnStartupEnabled
    {
      get
      {
        return _isShowConnectDialogOnStartupEnabled;
      }
      set
      {
        UpdateProperty(ref _isShowConnectDialogOnStartupEnabled, value, "IsShowConnectDialogOnStartupEnabled");
      }
    }
    private Boolean _isShowConnectDialogOnStartupEnabled;
    #endregion

    #region Agreement
    /// <summary>
    /// This is an auto-property, so assigning it raises no change notification, unlike the wrapped
    /// properties around it.
    /// </summary>
    public Boolean IsShowAgreementDialog { get; set; }
    #endregion

    #region Response Time
    public Boolean ShowResponseTime
    {
      get
      {
        return _showResponseTime;
      }
      set
      {
        UpdateProperty(ref _showResponseTime, value, "ShowResponseTime");
      }
    }
    private Boolean _showResponseTime;
    #endregion

    #region Update
    public Boolean EnableUpdate
    {
      get
      {
        return _enableUpdate;
      }
      set
      {
        UpdateProperty(ref _enableUpdate, value, "EnableUpdate");
      }
    }
    private Boolean _enableUpdate;
    #endregion

    #region Localization
    public Boolean IsGlobalizationSupported
    {
      get
      {
        return _isGlobalizationSupported;
      }
      set
      {
        UpdateProperty(ref _isGlobalizationSupported, value, "IsGlobalizationSupported");
      }
    }
    private Boolean _isGlobalizationSupported;

    public BindableUiCollectionEx<CultureViewModel> SupportedCultures
    {
      get
      {
        return _supportedCultures;
      }
      set
      {
        UpdateReference(ref _supportedCultures, value, "SupportedCultures");
      }
    }
    private BindableUiCollectionEx<CultureViewModel> _supportedCultures;

    public ListCollectionView SupportedCulturesView
    {
      get
      {
        return _supportedCulturesView;
      }
      set
      {
        UpdateReference(ref _supportedCulturesView, value, "SupportedCulturesView");
      }
    }
    private ListCollectionView _supportedCulturesView;

    /// <summary>
    /// This uses the UpdateReference overload that takes a callback receiving the previous and new
    /// values, rather than a property name.
    /// </summary>
    public CultureViewModel SelectedCulture
    {
      get
      {
        return _selectedCulture;
      }
      set
      {
        UpdateReference(ref _selectedCulture, value, OnSelectedCultureChanged);
      }
    }
    private CultureViewModel _selectedCulture;

    /// <summary>
    /// Moves the IsSelected flag from the previous culture object to the new one. When the new
    /// value is null, the old entry is cleared and no extra notification is raised here.
    /// </summary>
    private void OnSelectedCultureChanged(CultureViewModel old, CultureViewModel @new)
    {
      if (old != null)
        old.IsSelected = false;
      if (@new != null)
      {
        @new.IsSelected = true;
        NotifyOfPropertyChange("SelectedCulture"); // required for updating culture view model
      }
    }
    #endregion

    #region Nested constants: ExtendedDisplayPosition
    /// <summary>
    /// LeftMost is the zero member, so it is the value of an uninitialised field of this type.
    /// </summary>
    public enum ExtendedDisplayPosition
    {
      LeftMost,
      RightMost,
    }
    #endregion

    #region Monitors
    public Int32 MaxMonitorsSupported
    {
      get
      {
        return _maxMonitorsSupported;
      }
      set
      {
        UpdateProperty(ref _maxMonitorsSupported, value, "MaxMonitorsSupported");
      }
    }
    private Int32 _maxMonitorsSupported = 3;

    public ExtendedDisplayPosition ExtendedDisplayPos
    {
      get
      {
        return _extendedDisplayPos;
      }
      set
      {
        UpdateProperty(ref _extendedDisplayPos, value, "ExtendedDisplayPosition");
      }
    }
    /// <summary>
    /// There is no initializer, so a new instance starts at LeftMost, while
    /// Defaults.ExtendedDisplayPosition is RightMost.
    /// </summary>
    private ExtendedDisplayPosition _extendedDisplayPos;
    #endregion

    #region Logging
    public Log.MessageType Logging
    {
      get
      {
        return _logging;
      }
      set
      {
        UpdateProperty(ref _logging, value, "Logging");
      }
    }
    private Log.MessageType _logging = Log.MessageType.Information;
    #endregion

    #region CrashMonitorService
    public Boolean EnableCrashMonitor
    {
      get
      {
        return _enableCrashMonitor;
      }
      set
      {
        UpdateProperty(ref _enableCrashMonitor, value, "EnableCrashMonitor");
      }
    }
    private Boolean _enableCrashMonitor;

    public String CrashMonitorArgs
    {
      get
      {
        return _crashMonitorArgs;
      }
      set
      {
        UpdateProperty(ref _crashMonitorArgs, value, "CrashMonitorArgs");
      }
    }
    private String _crashMonitorArgs;
    #endregion

    #region Security
    /// <summary>
    /// Determines whether to modify the <see cref="ServicePointManager.SecurityProtocol"/>.
    /// </summary>
    public Boolean EnableSecurityPolicies
    {
      get
      {
        return _enableSecurityPolicies;
      }
      set
      {
        UpdateProperty(ref _enableSecurityPolicies, value, "EnableSecurityPolicies");
      }
    }
    private Boolean _enableSecurityPolicies = true;

    /// <summary>
    /// The <see cref="SecurityProtocolType"/> flags to use when <see cref="EnableSecurityPolicies"/> is set.
    /// </summary>
    public SecurityProtocolType SecurityProtocols
    {
      get
      {
        return _securityProtocols;
      }
      set
      {
        UpdateProperty(ref _securityProtocols, value, "SecurityProtocols");
      }
    }
    /// <summary>
    /// There is no initializer, so this holds the zero value of SecurityProtocolType. That value is
    /// SystemDefault, the same as Defaults.SecurityProtocols.
    /// </summary>
    private SecurityProtocolType _securityProtocols;
    #endregion

    #region Guest Discovery
    /// <summary>
    /// Discovery scan time.
    /// </summary>
    public TimeSpan DiscoverScanTime
    {
      get
      {
        return _discoverScanTime;
      }
      set
      {
        UpdateProperty(ref _discoverScanTime, value, "DiscoverScanTime");
      }
    }
    /// <summary>
    /// This is the only field whose start value is read from Defaults rather than written as a
    /// literal.
    /// </summary>
    private TimeSpan _discoverScanTime = Defaults.DiscoverScanTime;

    /// <summary>
    /// The number of discovery retry attempts.
    /// </summary>
    public Int32 DiscoverRetry
    {
      get
      {
        return _discoverRetry;
      }
      set
      {
        UpdateProperty(ref _discoverRetry, value, "DiscoverRetry");
      }
    }
    private Int32 _discoverRetry = 2;

    /// <summary>
    /// Determines whether to use encrypted probe requests.
    /// </summary>
    public Boolean EncryptProbeRequest
    {
      get
      {
        return _encryptProbeRequest;
      }
      set
      {
        UpdateProperty(ref _encryptProbeRequest, value, "EncryptProbeRequest");
      }
    }
    private Boolean _encryptProbeRequest;

    /// <summary>
    /// Determines whether to use encrypted trust channel.
    /// </summary>
    public Boolean EncryptMessageChannel
    {
      get
      {
        return _encryptMessageChannel;
      }
      set
      {
        UpdateProperty(ref _encryptMessageChannel, value, "EncryptMessageChannel");
      }
    }
    private Boolean _encryptMessageChannel = true;

    /// <summary>
    /// Determines whether to validate crestron certificate.
    /// </summary>
    public Boolean ValidateTrustedCertificate
    {
      get
      {
        return _validateTrustedCertificate;
      }
      set
      {
        UpdateProperty(ref _validateTrustedCertificate, value, "ValidateTrustedCertificate");
      }
    }
    private Boolean _validateTrustedCertificate;

    public Boolean ShowOutlineBorder
    {
        get
        {
          return _showOutlineBorder;
        }
        set
        {
          UpdateProperty(ref _showOutlineBorder, value, "ShowOutlineBorder");
        }
    }
    private Boolean _showOutlineBorder = true;
    #endregion

    #region Helper methods
    private void Interlock(ref Boolean property, Boolean value, ref Boolean other, String name, String otherName)
    {
      if (value)
        UpdateProperty(ref other, false, otherName);
      UpdateProperty(ref property, value, name);
    }

    /// <summary>
    /// The level clamps run before the hard-bound clamps, so the hard bounds have the final say. If
    /// min exceeds max, the min check runs second and wins. For example, with min 40 and max 30, a
    /// value of 35 becomes 30 and then 40. NaN fails every comparison and passes through unclamped.
    /// </summary>
    private void Constrain(ref Double property, Double value, Double min, Double max, Double lowerBound, Double upperBound, String name)
    {
      if (value > max) value = max;
      if (value < min) value = min;
      if (value > upperBound) value = upperBound;
      if (value < lowerBound) value = lowerBound;
      UpdateProperty(ref property, value, name);
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Starts from the field initializers alone. Fields without an initializer hold their type's
    /// zero value.
    /// </summary>
    public Settings()
    {
    }

    /// <summary>
    /// A null other leaves the instance with its field initializer values, because Set returns at
    /// once on null.
    /// </summary>
    public Settings(Settings other)
    {
      Set(other);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Any object that is not a Settings, including null, becomes null through the as cast, and the
    /// typed Equals then returns false.
    /// </summary>
    public override Boolean Equals(Object obj)
    {
      return Equals(obj as Settings);
    }

    /// <summary>
    /// Assignments go through the public setters, so each change triggers whatever notification
    /// those setters raise. Quality and Fps are clamped again against the levels just copied.
    /// </summary>
    public void Set(Settings other)
    {
      if (other == null)
        return;

      #region Input Media
      Mode = other.Mode;
      InputPath = other.InputPath;
      RestoreLocalSpeaker = other.RestoreLocalSpeaker;
      AutoUpdate = other.AutoUpdate;
      ForceFullUpdate = other.ForceFullUpdate;
      IsRealtime = other.IsRealtime;
      UserLockedOption = other.UserLockedOption;
      // Quality is clamped against the min and max levels, so those levels are copied from other
      // first and Quality is then clamped against the copied range.
      QualityMaxLevel = other.QualityMaxLevel;
      QualityMinLevel = other.QualityMinLevel;
      Quality = other.Quality;
      QualityStep = other.QualityStep;
      BitrateMaxLevel = other.BitrateMaxLevel;
      BitrateMinLevel = other.BitrateMinLevel;
      // The same ordering applies as for Quality. Fps is clamped against FpsMinLevel and
      // FpsMaxLevel after other's levels have replaced them.
      FpsMaxLevel = other.FpsMaxLevel;
      FpsMinLevel = other.FpsMinLevel;
      Fps = other.Fps;
      FpsStep = other.FpsStep;
      RoomListPath = other.RoomListPath;
      UpdatePath = other.UpdatePath;
      #endregion

      #region Codec
      PreferredCodec = other.PreferredCodec;
      ShowPreferredCodec = other.ShowPreferredCodec;
      #endregion

      #region Discovery
      IsAutoDiscoveryEnabled = other.IsAutoDiscoveryEnabled;
      #endregion

      #region ConnectDialog
      IsShowConnectDialogOnStartupEnabled = other.IsShowConnectDialogOnStartupEnabled;
      #endregion

      #region Response Time
      ShowResponseTime = other.ShowResponseTime;
      #endregion

      #region Localization
      // The collection is assigned before the selection. Assigning SelectedCulture runs
      // OnSelectedCultureChanged, which clears IsSelected on this instance's previous culture
      // object and sets it on the object taken from other.
      SupportedCultures = other.SupportedCultures;
      SelectedCulture = other.SelectedCulture;
      #endregion

      #region Logging
      Logging = other.Logging;
      #endregion

      #region CrashMonitorService
      EnableCrashMonitor = other.EnableCrashMonitor;
      CrashMonitorArgs = other.CrashMonitorArgs;
      #endregion

      #region Security
      EnableSecurityPolicies = other.EnableSecurityPolicies;
      SecurityProtocols = other.SecurityProtocols;
      #endregion

      #region Monitors
      MaxMonitorsSupported = other.MaxMonitorsSupported;
      ExtendedDisplayPos = other.ExtendedDisplayPos;
      #endregion

      #region Guest Discover
      DiscoverScanTime = other.DiscoverScanTime;
      DiscoverRetry = other.DiscoverRetry;
      EncryptProbeRequest = other.EncryptProbeRequest;
      EncryptMessageChannel = other.EncryptMessageChannel;
      ValidateTrustedCertificate = other.ValidateTrustedCertificate;
      #endregion

      #region Guest Outline Border
      ShowOutlineBorder = other.ShowOutlineBorder;
      #endregion

      #region Agreement
      // This is an auto-property, so it is set directly and raises no notification.
      IsShowAgreementDialog = other.IsShowAgreementDialog;
      #endregion

      #region Last user name
      UserName = other.UserName;
      #endregion

      #region Last configured persistent session delegation
      PersistentSessionDelegation = other.PersistentSessionDelegation;
      #endregion

      #region Initial install setup
      InitialInstallSetupVal = other.InitialInstallSetupVal;
      #endregion
    }

    #region InputMedia
    /// <summary>
    /// All Is...Changed methods dereference other without a null check, so passing null throws
    /// NullReferenceException. Equals(Settings) guards against that before calling them.
    /// </summary>
    public Boolean IsModeChanged(Settings other)
    {
      return (this.Mode != other.Mode);
    }

    public Boolean IsInputPathChanged(Settings other)
    {
      return (this.InputPath != other.InputPath);
    }

    public Boolean IsRestoreLocalSpeakerChanged(Settings other)
    {
      return (this.RestoreLocalSpeaker != other.RestoreLocalSpeaker);
    }

    public Boolean IsAutoUpdateChanged(Settings other)
    {
      return (this.AutoUpdate != other.AutoUpdate);
    }

    public Boolean IsForceFullUpdateChanged(Settings other)
    {
      return (this.ForceFullUpdate != other.ForceFullUpdate);
    }

    public Boolean IsRealtimeChanged(Settings other)
    {
      return (this.IsRealtime != other.IsRealtime);
    }

    public Boolean IsOnUserLockedOptionChanged(Settings other)
    {
      return (this.UserLockedOption != other.UserLockedOption);
    }

    /// <summary>
    /// This uses the Epsilon tolerance rather than exact equality. A difference of exactly 0.01
    /// still counts as unchanged, because the test is strictly greater than.
    /// </summary>
    public Boolean IsQualityChanged(Settings other)
    {
      return Math.Abs(this.Quality - other.Quality) > Epsilon;
    }

    public Boolean IsQualityMaxLevelChanged(Settings other)
    {
      return Math.Abs(this.QualityMaxLevel - other.QualityMaxLevel) > Epsilon;
    }

    public Boolean IsQualityMinLevelChanged(Settings other)
    {
      return Math.Abs(this.QualityMinLevel - other.QualityMinLevel) > Epsilon;
    }

    public Boolean IsQualityStepChanged(Settings other)
    {
      return Math.Abs(this.QualityStep - other.QualityStep) > Epsilon;
    }

    public Boolean IsBitrateMaxLevelChanged(Settings other)
    {
      return Math.Abs(this.BitrateMaxLevel - other.BitrateMaxLevel) > Epsilon;
    }

    public Boolean IsBitrateMinLevelChanged(Settings other)
    {
      return Math.Abs(this.BitrateMinLevel - other.BitrateMinLevel) > Epsilon;
    }

    public Boolean IsFpsChanged(Settings other)
    {
      return Math.Abs(this.Fps - other.Fps) > Epsilon;
    }

    public Boolean IsFpsMaxLevelChanged(Settings other)
    {
      return Math.Abs(this.FpsMaxLevel - other.FpsMaxLevel) > Epsilon;
    }

    public Boolean IsFpsMinLevelChanged(Settings other)
    {
      return Math.Abs(this.FpsMinLevel - other.FpsMinLevel) > Epsilon;
    }

    public Boolean IsFpsStepChanged(Settings other)
    {
      return Math.Abs(this.FpsStep - other.FpsStep) > Epsilon;
    }

    /// <summary>
    /// The static String.Equals is an ordinal, null-safe comparison: two null paths are equal, and
    /// null against a non-null path counts as changed.
    /// </summary>
    public Boolean IsRoomListPathChanged(Settings other)
    {
      return (!String.Equals(this.RoomListPath, other.RoomListPath));
    }

    public Boolean IsUpdatePathChanged(Settings other)
    {
      return (!String.Equals(this.UpdatePath, other.UpdatePath));
    }
    #endregion

    #region Codec
    public Boolean IsShowPreferredCodecChanged(Settings other)
    {
      return (this.ShowPreferredCodec != other.ShowPreferredCodec);
    }

    public Boolean IsPreferredCodecChanged(Settings other)
    {
      return (this.PreferredCodec != other.PreferredCodec);
    }
    #endregion

    #region Discovery
    public Boolean IsAutoDiscoveryEnabledChanged(Settings other)
    {
      return (this.IsAutoDiscoveryEnabled != other.IsAutoDiscoveryEnabled);
    }
    #endregion

    #region ConnectDialog
    public Boolean IsShowConnectDialogOnStartupEnabledChanged(Settings other)
    {
      return (this.IsShowConnectDialogOnStartupEnabled != other.IsShowConnectDialogOnStartupEnabled);
    }
    #endregion

    #region Response Time
    public Boolean IsShowResponseTimeChanged(Settings other)
    {
      return (this.ShowResponseTime != other.ShowResponseTime);
    }
    #endregion

    #region Localization
    /// <summary>
    /// Compares the two SelectedCulture objects with the != operator. Without an operator overload
    /// on CultureViewModel this is reference identity, so two distinct objects for the same culture
    /// count as changed.
    /// </summary>
    public Boolean IsCultureChanged(Settings other)
    {
      return (this.SelectedCulture != other.SelectedCulture);
    }
    #endregion

    #region Logging
    public Boolean LoggingChanged(Settings other)
    {
      return (this.Logging != other.Logging);
    }
    #endregion

    #region CrashMonitorService

    public Boolean EnableCrashMonitorChanged(Settings other)
    {
      return (this.EnableCrashMonitor != other.EnableCrashMonitor);
    }

    public Boolean CrashMonitorArgsChanged(Settings other)
    {
      return (this.CrashMonitorArgs != other.CrashMonitorArgs);
    }
    #endregion

    #region Security
    public Boolean EnableSecurityPoliciesChanged(Settings other)
    {
      return (this.EnableSecurityPolicies != other.EnableSecurityPolicies);
    }

    public Boolean SecurityProtocolsChanged(Settings other)
    {
      return (this.SecurityProtocols != other.SecurityProtocols);
    }
    #endregion

    #region Monitors
    public Boolean IsExtendedDisplayPositionChanged(Settings other)
    {
      return (this.ExtendedDisplayPos != other.ExtendedDisplayPos);
    }
    #endregion

    #region Guest Discover
    /// <summary>
    /// TimeSpan values are compared tick for tick, with no tolerance like the one used for the
    /// double settings.
    /// </summary>
    public Boolean IsDiscoverScanTimeChanged(Settings other)
    {
      return (this.DiscoverScanTime != other.DiscoverScanTime);
    }

    public Boolean IsDiscoverRetryChanged(Settings other)
    {
      return (this.DiscoverRetry != other.DiscoverRetry);
    }

    public Boolean IsEncryptProbeRequestChanged(Settings other)
    {
      return (this.EncryptProbeRequest != other.EncryptProbeRequest);
    }

    public Boolean IsEncryptMessageChannelChanged(Settings other)
    {
      return (this.EncryptMessageChannel != other.EncryptMessageChannel);
    }

    public Boolean IsValidateTrustedCertificateChanged(Settings other)
    {
      return (this.ValidateTrustedCertificate != other.ValidateTrustedCertificate);
    }
    #endregion

    #region Agreement
    public Boolean IsShowAgreementDialogChanged(Settings other)
    {
      return (this.IsShowAgreementDialog != other.IsShowAgreementDialog);
    }
    #endregion

    #region Auto load last user
    public Boolean IsUsernameChanged(Settings other)
    {
      return (this.UserName != other.UserName);
    }
    #endregion

    #region Conditional persistent session delegation
    /// <summary>
    /// Nullable comparison: null equals null, and null against any number, 0 included, counts as
    /// changed.
    /// </summary>
    public Boolean IsPersistantSessionDelegation(Settings other)
    {
      return (this.PersistentSessionDelegation != other.PersistentSessionDelegation);
    }
    #endregion

    #region Initial install setup
    public Boolean IsInitialInstallSetupVal(Settings other)
    {
      return (this.InitialInstallSetupVal != other.InitialInstallSetupVal);
    }
    #endregion

    #region Guest Outline Border
    public Boolean IsShowOutlineBorderChanged(Settings other)
    {
        return (this.ShowOutlineBorder != other.ShowOutlineBorder);
    }
    #endregion

    /// <summary>
    /// The checks run in a fixed order and return false at the first difference. Only the
    /// properties tested here take part. UserName, PersistentSessionDelegation,
    /// InitialInstallSetupVal, IsShowAgreementDialog, MaxMonitorsSupported and SupportedCultures
    /// are not compared, so instances that differ only in those are equal.
    /// </summary>
    public Boolean Equals(Settings other)
    {
      if (other == null) return false;

      #region Codec
      if (this.IsPreferredCodecChanged(other))
        return false;
      if (this.IsShowPreferredCodecChanged(other))
        return false;
      #endregion

      #region InputMedia
      if (this.IsModeChanged(other))
        return false;
      if (this.IsInputPathChanged(other))
        return false;
      if (this.IsRestoreLocalSpeakerChanged(other))
        return false;
      if (this.IsAutoUpdateChanged(other))
        return false;
      if (this.IsForceFullUpdateChanged(other))
        return false;
      if (this.IsRealtimeChanged(other))
        return false;
      if (this.IsOnUserLockedOptionChanged(other))
        return false;
      if (this.IsQualityChanged(other))
        return false;
      if (this.IsQualityMaxLevelChanged(other))
        return false;
      if (this.IsQualityMinLevelChanged(other))
        return false;
      if (this.IsQualityStepChanged(other))
        return false;
      if (this.IsBitrateMaxLevelChanged(other))
        return false;
      if (this.IsBitrateMinLevelChanged(other))
        return false;
      if (this.IsFpsChanged(other))
        return false;
      if (this.IsFpsMaxLevelChanged(other))
        return false;
      if (this.IsFpsMinLevelChanged(other))
        return false;
      if (this.IsFpsStepChanged(other))
        return false;
      if (this.IsRoomListPathChanged(other))
        return false;
      if (this.IsUpdatePathChanged(other))
        return false;
      #endregion

      #region Discovery
      if (this.IsAutoDiscoveryEnabledChanged(other))
        return false;
      #endregion

      #region ConnectDialog
      if (this.IsShowConnectDialogOnStartupEnabledChanged(other))
        return false;
      #endregion

      #region Response Time
      if (this.IsShowResponseTimeChanged(other))
        return false;
      #endregion

      #region Localization
      if (this.IsCultureChanged(other))
        return false;
      #endregion

      #region Logging
      if (this.LoggingChanged(other))
        return false;
      #endregion

      #region CrashMonitorService
      if (this.EnableCrashMonitorChanged(other))
        return false;
      if (this.CrashMonitorArgsChanged(other))
        return false;
      #endregion

      #region Security
      if (this.EnableSecurityPoliciesChanged(other))
        return false;
      if (this.SecurityProtocolsChanged(other))
        return false;
      #endregion

      #region Monitors
      if (this.IsExtendedDisplayPositionChanged(other))
        return false;
      #endregion

      #region GuestDiscover
      if (this.IsDiscoverScanTimeChanged(other))
        return false;
      if (this.IsDiscoverRetryChanged(other))
        return false;
      if (this.IsEncryptProbeRequestChanged(other))
        return false;
      if (this.IsEncryptMessageChannelChanged(other))
        return false;
      if (this.IsValidateTrustedCertificateChanged(other))
        return false;
      #endregion

      #region GuestOutlineBorderChanged
      if (this.IsShowOutlineBorderChanged(other))
        return false;
      #endregion

      // Reached only when every tested property matched, with the double settings matched within
      // Epsilon.
      return true;
    }
    #endregion
  }
}
