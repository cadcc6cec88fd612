/*
 * Describes tracing options read from XML: one nullable flag per tracer kind, plus framerate and
 * bitrate tracers. Those two reuse PerformanceMetricSettings, so each can carry an on/off text
 * value and rate, max, min and step attributes.
 */
using System.Xml;
using System.Xml.Serialization;

namespace zalbera.app.Settings
{
    public class GstTracingSettings
    {
        [XmlElement("on")]
        public bool? GstTracing { get; set; }

        [XmlElement("logging")]
        public bool? GstTraceLogging { get; set; }

        [XmlElement("pipeline.diagram")]
        public bool? GstPipelineDiagram { get; set; }

        /// <summary>
        /// Framerate and bitrate share one settings type and differ only by element name.
        /// </summary>
        [XmlElement("framerate", typeof(GstRateTracerSettings))]
        public GstRateTracerSettings GstFramerateTracerSettings { get; set; }

        [XmlElement("bitrate", typeof(GstRateTracerSettings))]
        public GstRateTracerSettings GstBitrateTracerSettings { get; set; }

        [XmlElement("interlatency")]
        public bool? GstInterlatencyTracer { get; set; }

        [XmlElement("proctime")]
        public bool? GstProctimeTracer { get; set; }

        [XmlElement("scheduletime")]
        public bool? GstScheduletimeTracer { get; set; }

        [XmlElement("queuelevel")]
        public bool? GstQueuelevelTracer { get; set; }

        [XmlElement("buffer")]
        public bool? GstBufferTracer { get; set; }
    }

    public class GstRateTracerSettings : PerformanceMetricSettings
    {
        /// <summary>
        /// On is another name for the inherited TextValue, so setting it changes the element text
        /// written by Text. For example, On = false with no bounds set serializes as
        /// &lt;bitrate&gt;false&lt;/bitrate&gt;.
        /// </summary>
        [XmlIgnore]
        public bool? On { get { return TextValue; } set { TextValue = value; } }
    }
}
