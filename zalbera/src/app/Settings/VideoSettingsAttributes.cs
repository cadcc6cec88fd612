/*
 * Describes ranged numeric video values, each an element whose text is the current value, with
 * optional max, min and step attributes. Frame rate and quality reuse that shape and add a named
 * alias for the text value, while bitrate has only max and min attributes. Every number goes
 * through XmlConvert, which ignores the machine's culture.
 */
namespace zalbera.app.Settings
{
	using System.Xml;
	using System.Xml.Serialization;

	public class FrameRateSettings : VideoSettingsAttributes
	{
        [XmlIgnore]
        public double? Fps
        {
			// Fps is another name for the element text, so setting either one changes what both
			// return.
			get => TextValue;
			set => TextValue = value;
		}
	}

	public class QualitySettings : VideoSettingsAttributes
	{
        [XmlIgnore]
        public double? Quality
        {
			get => TextValue;
			set => TextValue = value;
		}
	}

	public class BitrateSettings
    {
        [XmlIgnore]
        public double? Max { get; set; }

        [XmlIgnore]
        public double? Min { get; set; }

        [XmlAttribute("max")]
        public string AttributeMax
        {
			get => Max == null ? (string)null : XmlConvert.ToString(Max.Value);
			// "1.5" parses, but "1,5" throws whatever the machine's culture and so fails the load.
			set => Max = value == null ? (double?) null : XmlConvert.ToDouble(value);
		}

        [XmlAttribute("min")]
        public string AttributeMin
        {
			get => Min == null ? (string)null : XmlConvert.ToString(Min.Value);
			set => Min = value == null ? (double?) null : XmlConvert.ToDouble(value);
		}
    }

	public class VideoSettingsAttributes
	{
        [XmlIgnore]
        public double? TextValue { get; set; }

        [XmlIgnore]
        public double? Max { get; set; }

        [XmlIgnore]
        public double? Min { get; set; }

        [XmlIgnore]
        public double? Step { get; set; }

        [XmlAttribute("max")]
        public string AttributeMax
        {
			get => Max == null ? (string)null : XmlConvert.ToString(Max.Value);
			set => Max = value == null ? (double?)null : XmlConvert.ToDouble(value);
		}

        [XmlAttribute("min")]
        public string AttributeMin
        {
			get => Min == null ? (string)null : XmlConvert.ToString(Min.Value);
			set => Min = value == null ? (double?)null : XmlConvert.ToDouble(value);
		}

        [XmlAttribute("step")]
        public string AttributeStep
        {
			get => Step == null ? (string)null : XmlConvert.ToString(Step.Value);
			set => Step = value == null ? (double?)null : XmlConvert.ToDouble(value);
		}

        [XmlText]
        public string Text
        {
			get => TextValue == null ? (string)null : XmlConvert.ToString(TextValue.Value);
			set => TextValue = value == null ? (double?)null : XmlConvert.ToDouble(value);
        }
    }
}
