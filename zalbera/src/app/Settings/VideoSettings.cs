/*
 * Maps the video element to three values: the codec and extended display position as enums, and
 * the monitor limit as an integer. Three nested elements hold the frame rate, quality and bitrate
 * ranges.
 */
namespace zalbera.app.Settings
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;

	using Crestron.Zalbera.Presentation.Core;
	using Crestron.Zalbera.Presentation.Core.Enums;

	public class VideoSettings
    {
        [XmlIgnore]
        public VideoCodec? Codec { get; set; }

        [XmlIgnore]
        public int? MaxMonitors { get; set; }

        [XmlIgnore]
        public ExtendedDisplayPosition? ExtendedDisplayPosition { get; set; }

        [XmlElement("codec")]
        public string CodecName
        {
			get => Codec?.ToString();
			// TryParse ignores case and never throws, so an unknown name leaves Codec null instead
			// of failing the load. A plain number string also parses, even one that matches no
			// member.
			set => Codec = Enum.TryParse(value, ignoreCase: true, out VideoCodec codec) ? codec : (VideoCodec?) null;
		}

        [XmlElement("fps", typeof(FrameRateSettings))]
        public FrameRateSettings FrameRateSettings { get; set; }

        [XmlElement("quality", typeof(QualitySettings))]
        public QualitySettings QualitySettings { get; set; }

        [XmlElement("bitrate", typeof(BitrateSettings))]
        public BitrateSettings BitrateSettings { get; set; }

        [XmlElement("monitors.supported.max")]
        public string MonitorsSupported
        {
			get => MaxMonitors == null ? (string)null : XmlConvert.ToString(MaxMonitors.Value);
			// XmlConvert.ToInt32 throws on text like "2.5" or "two", so bad input here fails the
			// load.
			set => MaxMonitors = value == null ? (int?)null : XmlConvert.ToInt32(value);
		}

        [XmlElement("extended.display.position")]
        public string ExtendedDisplayPos
        {
			get => ExtendedDisplayPosition?.ToString();
			set => ExtendedDisplayPosition = System.Enum.TryParse(value, ignoreCase: true, out ExtendedDisplayPosition position) ? position : (ExtendedDisplayPosition?)null;
		}
    }
}
