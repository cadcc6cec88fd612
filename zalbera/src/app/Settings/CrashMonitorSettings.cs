/*
 * Holds the crash-monitor element, with its "args" attribute and its text parsed into an optional
 * flag.
 */
namespace zalbera.app.Settings
{
	using System.Xml.Serialization;

	public class CrashMonitorSettings
    {
        [XmlIgnore]
        public bool? Enable { get; set; }

        [XmlAttribute("args")]
        public string Args { get; set; }

        [XmlText]
        public string PrivateEnableCrashMonitor
		{
			get => Enable?.ToString();
			set
			{
				try
				{
					// Bad text never fails the load: bool.Parse throws on anything but true or
					// false in any case, and the catch turns that into null.
					Enable = bool.Parse(value);
				}
				catch
				{
					Enable = null;
				}
			}
        }
    }
}
