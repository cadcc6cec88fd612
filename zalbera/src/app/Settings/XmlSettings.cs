/*
 * Forms the root of the settings file, where each child element maps to one settings section
 * object and the mode and logging elements become optional enums. Unrecognised mode or logging
 * text leaves that value null instead of failing the load. Save writes the whole tree back, but
 * only to an absolute path ending in ".xml".
 */
using static zalbera.app.Settings.Settings;

namespace zalbera.app.Settings
{
	using System;
	using System.IO;
	using System.Xml.Serialization;

	using CSharp.Toolkit.Extensions;

	[Serializable]
    [XmlRoot("settings")]
    public class XmlSettings
    {
		public XmlSettings()
		{
			var type = typeof(XmlSettings);
			// This runs for every instance, including those XmlSerializer creates when it reads a
			// file, and passes the type a new serializer through the toolkit's Register extension.
			type.Register(new XmlSerializer(type)); 
		}

        [XmlElement("setup")]
        public SetupSettings SetUpSettings { get; set; }

		[XmlIgnore]
		public ModeType? Mode { get; set; }

		[XmlElement("mode")]
        public string ModeType
        {
			get => (Mode?.ToString());
			set
            {
                try
                {
                    // Any exception ToEnum throws is swallowed and Mode becomes null, and the
                    // logging setter below does the same.
                    Mode = value.ToEnum<ModeType>();
                }
                catch
                {
                    Mode = null;
                }
            }
        }

		[XmlIgnore]
		public Crestron.Zalbera.Common.Impl.Logger.Log.MessageType? Logging { get; set; }

		[XmlElement("logging")]
		public string PrivateLoggingElement
		{
			get => Logging?.ToString();
			set
			{
				try
				{
					Logging = value.ToEnum<Crestron.Zalbera.Common.Impl.Logger.Log.MessageType>();
				}
				catch
				{
					Logging = null;
				}
			}
		}

        [XmlElement("monitor.crashes")]
        public CrashMonitorSettings CrashMonitorSettings { get; set; }

        [XmlElement("security")]
        public SecurityPolicesSettings SecurityPoliciesSettings { get; set; }

        [XmlElement("startup")]
        public StartupSettings StartupSettings { get; set; }

        [XmlElement("update")]
        public UpdateSettings UpdateSettings { get; set; }

        [XmlElement("stream")]
        public StreamSettings StreamSettings { get; set; }

        [XmlElement("video")]
        public VideoSettings VideoSettings { get; set; }

        [XmlElement("audio")]
        public AudioSettings AudioSettings { get; set; }

        [XmlElement("discover")]
        public DiscoverSettings DiscoverSettings { get; set; }

        [XmlElement("gsttracing")]
        public GstTracingSettings GstTracingSettings { get; set; }

        private static bool IsXmlFile(string path)
        {
            // The extension is compared ignoring case, so "settings.XML" passes, while a path with
            // no extension gives "" and fails.
            return String.Compare(Path.GetExtension(path), ".xml", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public void Save(string configFile)
        {
            if (configFile == null || !IsXmlFile(configFile))
            {
                return;
            }

            // A relative path such as "config.xml" makes this Uri constructor throw, because
            // UriKind.Absolute requires an absolute path.
            var fileUri = new Uri(configFile,UriKind.Absolute);
			this.Serialize(fileUri);
        }
    }
}
