/*
 * Reads the discover element's "scantime" and "retry" attributes into nullable values, and an
 * absent attribute leaves its value null.
 */
namespace zalbera.app.Settings
{
	using System;
	using System.Xml.Serialization;

	public class DiscoverSettings
    {
        [XmlIgnore]
        public TimeSpan? ScanTime { get; set; }

        [XmlIgnore]
        public int? Retry { get; set; }

        [XmlAttribute("scantime")]
        public string AttributeScanTime
        {
			get => ScanTime?.ToString();
			// A value such as "00:00:30" gives 30 seconds, and text TimeSpan.Parse rejects throws
			// and fails the load.
			set => ScanTime = value == null ? (TimeSpan?) null : TimeSpan.Parse(value);
		}

        [XmlAttribute("retry")]
        public string AttributeRetry
        {
			get => Retry?.ToString();
			set => Retry = value == null ? (int?) null : int.Parse(value);
		}
    }
}
