/*
 * Maps the application's XML settings file onto objects for XmlSerializer: XmlSettings is the
 * settings root and each child class models one section. Most values live in typed nullable
 * properties marked XmlIgnore, and a string proxy property converts them to and from the XML text.
 * A null typed value gives a null string, which the serializer leaves out, so unset options are
 * absent from the file rather than written as defaults. Save checks the path and hands an absolute
 * Uri to the Serialize extension, and SettingsKey and SettingsSection repeat the element and
 * attribute names as constants.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using zalbera.common;
using zalbera.services.definitions;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;

// ReSharper disable once CheckNamespace

namespace zalbera.app.configs
{
	/// <summary>
	/// Every section property is a plain reference that the constructor does not create, so it
	/// stays null when its element is missing from the file; readers must null-check a section
	/// before reaching into it.
	/// </summary>
	[Serializable]
	[XmlRoot("settings")]
	public class XmlSettings
	{
		/// <summary>
		/// Each construction builds a new XmlSerializer for this type and calls the Register
		/// extension on the type with it. XmlSerializer also runs this parameterless constructor
		/// when it creates the root object during a load, so reading a file repeats the
		/// registration.
		/// </summary>
		public XmlSettings()
		{
			var xmlSerializerType = typeof(XmlSettings);

			xmlSerializerType.Register(new XmlSerializer(xmlSerializerType));
		}

		[XmlElement("setup")]
		public SetupSettings SetUpSettings
		{
			get;
			set;
		}

		/// <summary>
		/// Null means the mode element was absent or its text could not be converted by the
		/// ModeType proxy below.
		/// </summary>
		[XmlIgnore]
		public Settings.ModeType? Mode
		{
			get;
			set;
		}

		/// <summary>
		/// The getter writes the enum member name. The setter swallows any exception from the
		/// ToEnum extension and leaves Mode null, so an unrecognised mode loads as unset instead of
		/// failing the whole file.
		/// </summary>
		[XmlElement("mode")]
		public string ModeType
		{
			get { return Mode.HasValue ? Mode.ToString() : null; }
			set
			{
				try
				{
					Mode = value.ToEnum<Settings.ModeType>();
				}
				catch
				{
					Mode = null;
				}
			}
		}

		[XmlIgnore]
		public Log.MessageType? Logging
		{
			get;
			set;
		}

		/// <summary>
		/// Same convert-or-null pattern as ModeType: the XML carries a Log.MessageType name, and
		/// any conversion failure clears Logging.
		/// </summary>
		[XmlElement("logging")]
		public string PrivateLoggingElement
		{
			get { return Logging.HasValue ? Logging.ToString() : null; }
			set
			{
				try
				{
					Logging = value.ToEnum<Log.MessageType>();
				}
				catch
				{
					Logging = null;
				}
			}
		}

		[XmlElement("monitor.crashes")]
		public CrashMonitorSettings CrashMonitorSettings
		{
			get;
			set;
		}

		[XmlElement("security")]
		public SecurityPolicesSettings SecurityPoliciesSettings
		{
			get;
			set;
		}

		[XmlElement("startup")]
		public StartupSettings StartupSettings
		{
			get;
			set;
		}

		[XmlElement("update")]
		public UpdateSettings UpdateSettings
		{
			get;
			set;
		}

		[XmlElement("stream")]
		public StreamSettings StreamSettings
		{
			get;
			set;
		}

		[XmlElement("video")]
		public VideoSettings VideoSettings
		{
			get;
			set;
		}

		[XmlElement("audio")]
		public AudioSettings AudioSettings
		{
			get;
			set;
		}

		[XmlElement("discover")]
		public DiscoverSettings DiscoverSettings
		{
			get;
			set;
		}

		/// <summary>
		/// The extension check ignores case: "C:\cfg\App.XML" passes, while "settings.json" and a
		/// path with no extension do not.
		/// </summary>
		private static bool IsXmlFile(string path)
		{
			return string.Compare(Path.GetExtension(path), ".xml", StringComparison.InvariantCultureIgnoreCase) == 0;
		}

		/// <summary>
		/// Writes this object only when configFile is non-null and ends in .xml; otherwise it
		/// returns without writing anything and without reporting the refusal.
		/// </summary>
		public void Save(string configFile)
		{
			// Validate the file.

			if (configFile == null || !IsXmlFile(configFile))
			{
				return;
			}

			// Create the location.

			var configLocation = new Uri(configFile, UriKind.Absolute);

			// The Uri above is built with UriKind.Absolute, so a relative path such as
			// "settings.xml" makes the Uri constructor throw UriFormatException before anything is
			// serialized; callers must pass a full path.
			this.Serialize(configLocation);
		}

	}

	/// <summary>
	/// Maps an element whose text is the enable flag and whose args attribute is kept exactly as
	/// written.
	/// </summary>
	public class CrashMonitorSettings
	{
		[XmlIgnore]
		public bool? Enable
		{
			get;
			set;
		}

		[XmlAttribute("args")]
		public string Args
		{
			get;
			set;
		}

		/// <summary>
		/// The round trip uses bool.ToString and bool.Parse, so the file gets "True" or "False".
		/// bool.Parse also accepts "true" or " false " but not "1", and any text it rejects, or a
		/// null value, leaves Enable null instead of throwing.
		/// </summary>
		[XmlText]
		public string PrivateEnableCrashMonitor
		{
			get { return Enable.HasValue ? Enable.ToString() : null; }
			set
			{
				try
				{
					Enable = bool.Parse(value);
				}
				catch
				{
					Enable = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Two parsing styles coexist here. security.enable and security.protocols swallow parse errors
	/// and fall back to null, while the three encrypt and validate elements use
	/// XmlConvert.ToBoolean, which throws on bad text and so fails the load.
	/// </summary>
	public class SecurityPolicesSettings
	{
		[XmlIgnore]
		public bool? Enable
		{
			get;
			set;
		}

		[XmlIgnore]
		public SecurityProtocolType? SecurityProtocols
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsEncryptProbeRequest
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsEncryptMessageChannel
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsValidateTrustedCertificate
		{
			get;
			set;
		}

		/// <summary>
		/// Written as "True" or "False" by bool.ToString; the catch turns unparseable or missing
		/// text into null.
		/// </summary>
		[XmlElement("security.enable")]
		public string PrivateEnable
		{
			get { return Enable.HasValue ? Enable.ToString() : null; }
			set
			{
				try
				{
					Enable = bool.Parse(value);
				}
				catch
				{
					Enable = null;
				}
			}
		}
		
		/// <summary>
		/// SecurityProtocolType is a flags enum, so a combination round-trips as a comma list:
		/// Tls11 | Tls12 is written as "Tls11, Tls12", and Enum.Parse reads it back. This
		/// Enum.Parse overload is case-sensitive, so "tls12" throws and leaves SecurityProtocols
		/// null.
		/// </summary>
		[XmlElement("security.protocols")]
		public string PrivateSecurityProtocols
		{
			get
			{
				return SecurityProtocols != null ?  SecurityProtocols.ToString() : null;
			}
			set
			{
				try
				{
					SecurityProtocols = (SecurityProtocolType)Enum.Parse(typeof(SecurityProtocolType), value);
				}
				catch
				{
					SecurityProtocols = null;
				}
			}
		}

		/// <summary>
		/// XmlConvert uses the XML schema boolean form. It writes "true" or "false" and reads only
		/// "true", "false", "1" or "0" after trimming whitespace, so a capitalised "True" throws
		/// FormatException.
		/// </summary>
		[XmlElement("encrypt.probe.request")]
		public string EncryptProbeRequest
		{
			get
			{
				return IsEncryptProbeRequest.HasValue ? XmlConvert.ToString(IsEncryptProbeRequest.Value) : null;
			}
			set
			{
				IsEncryptProbeRequest = (value != null) ? XmlConvert.ToBoolean(value) : (bool?) null;
			}
		}

		[XmlElement("encrypt.message.channel")]
		public string EncryptMessageChannel
		{
			get
			{
				return IsEncryptMessageChannel.HasValue ? XmlConvert.ToString(IsEncryptMessageChannel.Value) : null;
			}
			set
			{
				IsEncryptMessageChannel = (value != null) ? XmlConvert.ToBoolean(value) : (bool?)null;
			}
		}

		[XmlElement("validate.trusted.certificate")]
		public string ValidateTrustedCertificate
		{
			get
			{
				return IsValidateTrustedCertificate.HasValue ? XmlConvert.ToString(IsValidateTrustedCertificate.Value) : null;
			}
			set
			{
				IsValidateTrustedCertificate = (value != null) ? XmlConvert.ToBoolean(value) : (bool?)null;
			}
		}
	}
	
	/// <summary>
	/// Both values are attributes of the discover element, for example scantime="00:00:05"
	/// retry="3".
	/// </summary>
	public class DiscoverSettings
	{
		[XmlIgnore]
		public TimeSpan? ScanTime
		{
			get;
			set;
		}

		[XmlIgnore]
		public int? Retry
		{
			get;
			set;
		}

		/// <summary>
		/// TimeSpan.ToString uses the constant format, so 5 seconds becomes "00:00:05" and 90
		/// seconds "00:01:30". TimeSpan.Parse reads the text back using the current culture and
		/// throws on text it cannot read.
		/// </summary>
		[XmlAttribute("scantime")]
		public string AttributeScanTime
		{
			get { return ScanTime == null ? null : ScanTime.Value.ToString(); }
			set { ScanTime = (value != null) ? TimeSpan.Parse(value) : (TimeSpan?)null; }
		}

		/// <summary>
		/// int.ToString and int.Parse both use the current culture. A non-numeric or out-of-range
		/// retry value throws FormatException or OverflowException.
		/// </summary>
		[XmlAttribute("retry")]
		public string AttributeRetry
		{
			get { return Retry == null ? null : Retry.Value.ToString(); }
			set { Retry = (value != null) ? int.Parse(value) : (int?) null; }
		}

	}
	
	public class SetupSettings
	{
		[XmlIgnore]
		public string SetupFileName
		{
			get;
			set;
		}

		[XmlElement("file.name")]
		public string FileName
		{
			get { return SetupFileName; }
			set { SetupFileName = value; }
		}
	}

	/// <summary>
	/// The string settings are stored exactly as written. The three flag elements use XmlConvert
	/// booleans and throw on any text other than true, false, 1 or 0.
	/// </summary>
	public class StartupSettings
	{
		[XmlIgnore]
		public string InputPath
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsAutoDiscoveryEnabled
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsShowConnectDialogOnStartupEnabled
		{
			get;
			set;
		}

		[XmlIgnore]
		public string LocalCulture
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? IsShowAgreementDialogOnStartup
		{
			get;
			set;
		}

		[XmlElement("username")]
		public string UserName
		{
			get;
			set;
		}

		[XmlIgnore]
		public int? PersistentSessionDelegation
		{
			get;
			set;
		}

		/// <summary>
		/// A nullable int mapped directly, so XmlSerializer converts the element text itself;
		/// non-numeric text makes the whole deserialization throw.
		/// </summary>
		[XmlElement("persistentSessionDelegation")]
		public int? PersistentSessionDelegationXml
		{
			get { return PersistentSessionDelegation; }
			set { PersistentSessionDelegation = value; }
		}
		
		[XmlIgnore]
		public string InitialInstallSetupVal
		{
			get;
			set;
		}

		[XmlElement("initial.install.setup")]
		public string InitialInstallSetup
		{
			get { return InitialInstallSetupVal; }
			set { InitialInstallSetupVal = value; }
		}

		[XmlElement("show.agreement.dialog")]
		public string ShowAgreementDialog
		{
			get
			{
				return IsShowAgreementDialogOnStartup.HasValue ? XmlConvert.ToString(IsShowAgreementDialogOnStartup.Value) : null;
			}
			set
			{
				IsShowAgreementDialogOnStartup = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("input")]
		public string Input
		{
			get
			{
				return InputPath;
			}
			set
			{
				InputPath = value;
			}
		}

		[XmlElement("discovery.auto")]
		public string DiscoveryAuto
		{
			get
			{
				return IsAutoDiscoveryEnabled.HasValue ? XmlConvert.ToString(IsAutoDiscoveryEnabled.Value) : null;
			}
			set
			{
				IsAutoDiscoveryEnabled = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("show.connect.dialog")]
		public string ShowConnectDialog
		{
			get
			{
				return IsShowConnectDialogOnStartupEnabled.HasValue ? XmlConvert.ToString(IsShowConnectDialogOnStartupEnabled.Value) : null;
			}
			set
			{
				IsShowConnectDialogOnStartupEnabled = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("local.culture.name")]
		public string LocalCultureName
		{
			get
			{
				return LocalCulture;
			}
			set
			{
				LocalCulture = value;
			}
		}
	}

	/// <summary>
	/// A missing element never calls its setter and leaves the flag null, so callers can tell "not
	/// configured" apart from false.
	/// </summary>
	public class UpdateSettings
	{
		[XmlIgnore]
		public bool? EnableUpdate
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? AutoUpdate
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? ForceFullUpdate
		{
			get;
			set;
		}

		[XmlIgnore]
		public string UpdatePath
		{
			get;
			set;
		}

		[XmlElement("enable")]
		public string Enable
		{
			get
			{
				return EnableUpdate.HasValue ? XmlConvert.ToString(EnableUpdate.Value) : null;
			}
			set
			{
				EnableUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("auto")]
		public string Auto
		{
			get
			{
				return AutoUpdate.HasValue ? XmlConvert.ToString(AutoUpdate.Value) : null;
			}
			set
			{
				AutoUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("force.full")]
		public string ForceFull
		{
			get
			{
				return ForceFullUpdate.HasValue ? XmlConvert.ToString(ForceFullUpdate.Value) : null;
			}
			set
			{
				ForceFullUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("update.path")]
		public string FirmwareUpdatePath
		{
			get { return UpdatePath; }
			set { UpdatePath = value; }
		}
	}

	public class StreamSettings
	{
		[XmlIgnore]
		public bool? IsRealTime
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? ShowResponseTime
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool? ShowOutlineBorder
		{
			get;
			set;
		}

		[XmlIgnore]
		public Settings.UserLockedOptions? UserLockedOption
		{
			get;
			set;
		}

		/// <summary>
		/// All three stream flags use XmlConvert booleans: only lowercase true or false, or 1 or 0,
		/// load, and other text throws.
		/// </summary>
		[XmlElement("real.time")]
		public string RealTime
		{
			get
			{
				return IsRealTime.HasValue ? XmlConvert.ToString(IsRealTime.Value) : null;
			}
			set
			{
				IsRealTime = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}

		[XmlElement("show.response.time")]
		public string ShowResponseTimeValue
		{
			get
			{
				return ShowResponseTime.HasValue ? XmlConvert.ToString(ShowResponseTime.Value) : null;
			}
			set
			{
				ShowResponseTime = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}
		[XmlElement("show.outline.border")]
		public string ShowOutlineBorderValue
		{
			get
			{
				return ShowOutlineBorder.HasValue ? XmlConvert.ToString(ShowOutlineBorder.Value) : null;
			}
			set
			{
				ShowOutlineBorder = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}

		/// <summary>
		/// Unlike the boolean elements, a bad value here is not an error. TryParse ignores case,
		/// and text that matches no member, or a null value, leaves UserLockedOption null.
		/// Enum.TryParse also accepts numeric text, so "5" parses even when no member has that
		/// value.
		/// </summary>
		[XmlElement("user.locked")]
		public string UserLocked
		{
			get
			{
				return UserLockedOption.HasValue ? UserLockedOption.ToString() : null;
			}
			set
			{
				Settings.UserLockedOptions userLockedValue;
				if (value != null && Enum.TryParse(value, true, out userLockedValue))
				{
					UserLockedOption = userLockedValue;
				}
				else
				{
					UserLockedOption = null;
				}
			}
		}
	}

	public class VideoSettings
	{
		[XmlIgnore]
		public VideoCodec? Codec
		{
			get;
			set;
		}

		[XmlIgnore]
		public int? MaxMonitors
		{
			get;
			set;
		}

		[XmlIgnore]
		public Settings.ExtendedDisplayPosition? ExtendedDisplayPosition
		{
			get;
			set;
		}

		/// <summary>
		/// Same tolerant parse as UserLocked: any casing of a VideoCodec name is accepted, and
		/// anything else yields null.
		/// </summary>
		[XmlElement("codec")]
		public string CodecName
		{
			get
			{
				return Codec.HasValue ? Codec.ToString() : null;
			}
			set
			{
				VideoCodec codec;
				if (value != null && Enum.TryParse(value, true, out codec))
				{
					Codec = codec;
				}
				else
				{
					Codec = null;
				}
			}
		}

		/// <summary>
		/// The fps element carries its own value and limit attributes; VideoSettingsAttributes
		/// describes the layout.
		/// </summary>
		[XmlElement("fps", typeof(FrameRateSettings))]
		public FrameRateSettings FrameRateSettings
		{
			get;
			set;
		}

		[XmlElement("quality", typeof(QualitySettings))]
		public QualitySettings QualitySettings
		{
			get;
			set;
		}
		
		[XmlElement("bitrate", typeof(BitrateSettings))]
		public BitrateSettings BitrateSettings
		{
			get;
			set;
		}

		/// <summary>
		/// XmlConvert.ToInt32 follows culture-invariant XML number rules, so "2" loads, while "2.0"
		/// or "two" throws FormatException.
		/// </summary>
		[XmlElement("monitors.supported.max")]
		public string MonitorsSupported
		{
			get { return MaxMonitors != null ? XmlConvert.ToString(MaxMonitors.Value) : null; }
			set
			{
				MaxMonitors = value != null ? XmlConvert.ToInt32(value) : (int?) null;
			}
		}

		/// <summary>
		/// Tolerant parse again: case-insensitive match, and null when nothing matches.
		/// </summary>
		[XmlElement("extended.display.position")]
		public string ExtendedDisplayPos
		{
			get
			{
				return ExtendedDisplayPosition.HasValue ? ExtendedDisplayPosition.ToString() : null;
			}
			set
			{
				Settings.ExtendedDisplayPosition extendedDisplayPositionValue;
				if (value != null && Enum.TryParse(value, true, out extendedDisplayPositionValue))
				{
					ExtendedDisplayPosition = extendedDisplayPositionValue;
				}
				else
				{
					ExtendedDisplayPosition = null;
				}
			}
		}
		
	}

	/// <summary>
	/// Fps is another name for the inherited TextValue, which is the element text. For example, an
	/// fps element with min="5" max="60" step="5" and text 30 gives Fps 30, Min 5, Max 60 and Step
	/// 5.
	/// </summary>
	public class FrameRateSettings : VideoSettingsAttributes
	{
		[XmlIgnore]
		public double? Fps
		{
			get { return TextValue; }
			set { TextValue = value; }
		}

	}

	/// <summary>
	/// Quality aliases the inherited TextValue in the same way, read from the quality element text.
	/// </summary>
	public class QualitySettings : VideoSettingsAttributes
	{
		[XmlIgnore]
		public double? Quality
		{
			get { return TextValue; }
			set { TextValue = value; }
		}
	}

	/// <summary>
	/// Unlike the fps and quality types, this holds only max and min attributes and no element
	/// text. Its doubles are converted the same way as in VideoSettingsAttributes.
	/// </summary>
	public class BitrateSettings
	{
		[XmlIgnore]
		public double? Max
		{
			get;
			set;
		}

		[XmlIgnore]
		public double? Min
		{
			get;
			set;
		}

		[XmlAttribute("max")]
		public string AttributeMax
		{
			get { return Max != null ? XmlConvert.ToString(Max.Value) : null; }
			set { Max = (value != null) ? XmlConvert.ToDouble(value) : (double?) null; }
		}

		[XmlAttribute("min")]
		public string AttributeMin
		{
			get { return Min != null ? XmlConvert.ToString(Min.Value) : null; }
			set
			{
				Min = (value != null) ? XmlConvert.ToDouble(value) : (double?) null;
			}
		}
	}

	/// <summary>
	/// Shared shape for a numeric video element: the value is the element text, and its limits are
	/// optional attributes, each null when absent.
	/// </summary>
	public class VideoSettingsAttributes
	{
		[XmlIgnore]
		public double? TextValue
		{
			get;
			set;
		}

		[XmlIgnore]
		public double? Max
		{
			get;
			set;
		}

		[XmlIgnore]
		public double? Min
		{
			get;
			set;
		}

		[XmlIgnore]
		public double? Step
		{
			get;
			set;
		}

		/// <summary>
		/// XmlConvert doubles are culture-invariant, so the decimal separator is always a dot.
		/// "29.97" reads the same under any locale, while "29,97" throws FormatException.
		/// </summary>
		[XmlAttribute("max")]
		public string AttributeMax
		{
			get { return Max != null ? XmlConvert.ToString(Max.Value) : null; }
			set { Max = (value != null) ? XmlConvert.ToDouble(value) : (double?) null; }
		}

		[XmlAttribute("min")]
		public string AttributeMin
		{
			get { return Min != null ? XmlConvert.ToString(Min.Value) : null; }
			set
			{
				Min = (value != null) ? XmlConvert.ToDouble(value) : (double?) null;
			}
		}

		[XmlAttribute("step")]
		public string AttributeStep
		{
			get { return Step != null ? XmlConvert.ToString(Step.Value) : null; }
			set { Step = (value != null) ? XmlConvert.ToDouble(value) : (double?) null; }
		}

		/// <summary>
		/// A null TextValue writes no text, which leaves an element carrying only its attributes.
		/// </summary>
		[XmlText]
		public string Text
		{
			get { return TextValue != null ? XmlConvert.ToString(TextValue.Value) : null; }
			set { TextValue = (value != null) ? XmlConvert.ToDouble(value) : (double?) null; }
		}
	}

	/// <summary>
	/// Holds only the local.speaker subsection, which is null when that element is absent.
	/// </summary>
	public class AudioSettings
	{
		[XmlElement("local.speaker", typeof(AudioLocalSpeakerSettings))]
		public AudioLocalSpeakerSettings AudioLocalSpeakerSettings
		{
			get;
			set;
		}
	}

	public class AudioLocalSpeakerSettings
	{
		[XmlIgnore]
		public bool? RestoreLocalSpeaker
		{
			get;
			set;
		}

		/// <summary>
		/// Uses an XmlConvert boolean: a missing element leaves RestoreLocalSpeaker null, and bad
		/// text throws.
		/// </summary>
		[XmlElement("restore")]
		public string Restore
		{
			get
			{
				return RestoreLocalSpeaker.HasValue ? XmlConvert.ToString(RestoreLocalSpeaker.Value) : null;
			}
			set
			{
				RestoreLocalSpeaker = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
			}
		}
	}

	/// <summary>
	/// Repeats, as constants, the element and attribute names used above. The mapping attributes
	/// use literal strings rather than these constants, so renaming an element means changing both
	/// places by hand. Max, Min and Step are shared by the fps and quality elements, and Max and
	/// Min by bitrate.
	/// </summary>
	public static class SettingsKey
	{
		public const string ShowAgreementDialog = "show.agreement.dialog";
		public const string UserName = "username";

		public const string FileName = "file.name"; 

		public const string Mode = "mode";
		
		public const string UpdateEnable = "enable";
		public const string UpdateAuto = "auto";
		public const string UpdateForceFull = "force.full";
		public const string UpdatePath = "update.path";

		public const string Realtime = "real.time"; 
		public const string UserLocked = "user.locked"; 
		public const string ShowResponseTime = "show.response.time";

		public const string LocalSpeaker = "local.speaker";
		public const string Restore = "restore";

		public const string Fps = "fps"; 
		public const string Max = "max"; 
		public const string Min = "min"; 
		public const string Step = "step"; 
		public const string Codec = "codec";

		public const string DiscoveryAuto = "discovery.auto";
		public const string ShowConnectDialog = "show.connect.dialog";
		public const string Input = "input";
		public const string LocalCultureName = "local.culture.name";

		public const string KeyboardFlowDirection = "keyboard.flow.direction.right.to.left"; 

		public const string Logging = "logging"; 

		public const string MaxMonitors = "monitors.supported.max"; 
		public const string ExtendedDisplayPosition = "extended.display.position";

		public const string CrashMonitor = "monitor.crashes";
		public const string Args = "args"; 

		public const string Scantime = "scantime"; 
		public const string Retry = "retry"; 

		public const string SecurityProtocols = "security.protocols"; 
		public const string SecurityEnable = "security.enable";
		public const string EncryptProbeRequest = "encrypt.probe.request";
		public const string EncryptMessageChannel = "encrypt.message.channel";
		public const string ValidateTrustedCertificate = "validate.trusted.certificate";

		public const string ShowOutlineBorder = "show.outline.border";

		public const string PersistentSessionDelegationXml = "persistentSessionDelegation";

		public const string InitialInstallSetup = "initial.install.setup";
	}

	/// <summary>
	/// Names of the section elements: quality and bitrate are nested inside video, and the other
	/// names sit directly under the settings root.
	/// </summary>
	public static class SettingsSection
	{
		public const string SetupSection = "setup"; 
		public const string UpdateSection = "update"; 
		public const string StreamSection = "stream"; 
		public const string AudioSection = "audio"; 
		public const string VideoSection = "video"; 
		public const string QualitySection = "quality"; 
		public const string StartUpSection = "startup"; 
		public const string BitrateSection = "bitrate"; 
		public const string DiscoverSection = "discover";
		public const string SecuritySection = "security";
	}
}
