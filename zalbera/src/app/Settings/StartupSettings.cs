/*
 * Maps the startup element to settings that the rest of the program reads through the XmlIgnore
 * properties. Each wrapper property carries an XML element name and converts to or from its typed
 * value. String wrappers that return null write no element, and a missing element leaves its value
 * null.
 */
namespace zalbera.app.Settings
{
	using System.Xml;
	using System.Xml.Serialization;

	public class StartupSettings
    {
        [XmlIgnore]
        public string InputPath { get; set; }

        [XmlIgnore]
        public bool? IsAutoDiscoveryEnabled { get; set; }

        [XmlIgnore]
        public bool? IsVirtualDisplayEnabled { get; set; }

        [XmlIgnore]
        public bool? IsShowConnectDialogOnStartupEnabled { get; set; }

        [XmlIgnore]
        public string LocalCulture { get; set; }

        [XmlIgnore]
        public bool? IsShowAgreementDialogOnStartup { get; set; }

        /// <summary>
        /// This is the only element bound directly, with no separate typed property behind it.
        /// </summary>
        [XmlElement("username")]
        public string UserName { get; set; }

        [XmlIgnore]
        public int? PersistentSessionDelegation { get; set; }

		[XmlIgnore]
		public bool? ForceCrestronAudioDriver { get; set; }

		[XmlElement("force.crestron.audio.driver")]
		public string ForceCrestronAudioDriverXml
		{
			get => ForceCrestronAudioDriver == null ? (string)null : XmlConvert.ToString(ForceCrestronAudioDriver.Value);
			// Here an empty element also means unset. In the other string flags of this class,
			// empty text reaches XmlConvert.ToBoolean and throws.
			set => ForceCrestronAudioDriver = string.IsNullOrEmpty(value) ? (bool?)null : XmlConvert.ToBoolean(value);
		}

		[XmlIgnore]
        public bool? KeyboardShortcuts { get; set; }

        [XmlElement("keyboard.shortcuts")]
        public bool? KeyboardShortcutsXML
        {
            get => KeyboardShortcuts;
			set => KeyboardShortcuts = value;
		}

        [XmlElement("persistentSessionDelegation")]
        public int? PersistentSessionDelegationXml
        {
            get => PersistentSessionDelegation;
			set => PersistentSessionDelegation = value;
		}

        [XmlIgnore]
        public string InitialInstallSetupVal { get; set; }

        [XmlElement("initial.install.setup")]
        public string InitialInstallSetup
        {
            get => InitialInstallSetupVal;
			set => InitialInstallSetupVal = value;
        }

        [XmlElement("show.agreement.dialog")]
        public string ShowAgreementDialog
        {
			get => IsShowAgreementDialogOnStartup == null ? (string)null : XmlConvert.ToString(IsShowAgreementDialogOnStartup.Value);
			set => IsShowAgreementDialogOnStartup = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("input")]
        public string Input
        {
            get => InputPath;
			set => InputPath = value;
		}

        [XmlElement("discovery.auto")]
        public string DiscoveryAuto
        {
			get => IsAutoDiscoveryEnabled == null ? (string) null : XmlConvert.ToString(IsAutoDiscoveryEnabled.Value);
			// "1" or "true" gives true and "0" or "false" gives false, while "yes" throws.
			set => IsAutoDiscoveryEnabled = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("peripheral.driver.virtual.display")]
        public bool? VirtualDisplayEnabled
        {
            get => IsVirtualDisplayEnabled;
			set => IsVirtualDisplayEnabled = value;
		}

        [XmlElement("show.connect.dialog")]
        public string ShowConnectDialog
        {
			get => IsShowConnectDialogOnStartupEnabled == null ? (string)null : XmlConvert.ToString(IsShowConnectDialogOnStartupEnabled.Value);
			set => IsShowConnectDialogOnStartupEnabled = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        /// <summary>
        /// LocalCulture holds the name exactly as written and is not checked against known cultures
        /// here.
        /// </summary>
        [XmlElement("local.culture.name")]
        public string LocalCultureName
        {
            get => LocalCulture;
			set => LocalCulture = value;
		}

        [XmlIgnore]
        public string DefaultDisplayValue { get; set; }

        [XmlElement("default.display")]
        public string DefaultDisplay
        {
            get => DefaultDisplayValue;
			set => DefaultDisplayValue = value;
		}
    }
}
