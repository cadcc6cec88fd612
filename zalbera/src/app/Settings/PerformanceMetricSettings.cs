/*
 * Holds one metric's optional on/off flag and its numeric rate, max, min and step. Code uses the
 * typed nullable properties, and XmlSerializer reads and writes only the string wrappers: the flag
 * as element text, the numbers as attributes. A null typed value makes its wrapper return null, so
 * the attribute or text is left out on write. An absent attribute leaves the value null on read.
 */
using System.Xml;
using System.Xml.Serialization;

namespace zalbera.app.Settings
{
    public class PerformanceMetricSettings
    {
        [XmlIgnore]
        public bool? TextValue { get; set; }

        [XmlIgnore]
        public double? Rate { get; set; }

        [XmlIgnore]
        public double? Max { get; set; }

        [XmlIgnore]
        public double? Min { get; set; }
        
        [XmlIgnore]
        public double? Step { get; set; }


        [XmlAttribute("max")]
        public string AttributeMax
        {
            get { return Max != null ? XmlConvert.ToString(Max.Value) : null; }
            // XmlConvert parses without regard to culture, so "2.5" reads as 2.5 under any locale,
            // and it also accepts the XML forms INF, -INF and NaN.
            set { Max = value != null ? XmlConvert.ToDouble(value) : new double?(); }
        }

        [XmlAttribute("min")]
        public string AttributeMin
        {
            get { return Min != null ? XmlConvert.ToString(Min.Value) : null; }
            set { Min = value != null ? XmlConvert.ToDouble(value) : new double?(); }
        }

        [XmlAttribute("step")]
        public string AttributeStep
        {
            get { return Step != null ? XmlConvert.ToString(Step.Value) : null; }
            set { Step = value != null ? XmlConvert.ToDouble(value) : new double?(); }
        }

        [XmlAttribute("rate")]
        public string AttributeRate
        {
            get { return Rate != null ? XmlConvert.ToString(Rate.Value) : null; }
            set { Rate = value != null ? XmlConvert.ToDouble(value) : new double?(); }
        }

        [XmlText]
        public string Text
        {
            get { return TextValue != null ? XmlConvert.ToString(TextValue.Value) : null; }
            // Element text must be an XML boolean. For example, <metric rate="1">true</metric>
            // gives TextValue true, Rate 1 and null Max, Min and Step.
            set { TextValue = value != null ? XmlConvert.ToBoolean(value) : new bool?(); }
        }
    }
}
