/*
 * Converts one native performance measurement, read through a pointer, into a data contract for
 * the client. GetMetric copies each native field into the matching property, turning the
 * Unix-seconds time into local time and the pointer-sized value into a long. It then builds a
 * one-line Contents summary from the converted properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// One pipeline measurement sent to the client through ICrestronStreamerCallback.PMetricEvent.
    /// </summary>
    [DataContract]
    public class PerfMetric
    {
        [DataContract(Name = "PerfMetric.MetricTypeEnum")]
        public enum MetricTypeEnum
        {
            [EnumMember]
            Framerate = 0,
            [EnumMember]
            ScheduleTime = 1,
            [EnumMember]
            Bitrate = 2,
            [EnumMember]
            Interlatency = 3,
            [EnumMember]
            Buffer = 4,
            [EnumMember]
            ProcessTime = 5,
            [EnumMember]
            QueueLevelBytes = 6,
            [EnumMember]
            QueueLevelBuffers = 7,
        }

        [DataContract(Name = "PerfMetric.TimeBasedMetricEnum")]
        public enum TimeBasedMetricEnum
        {
            [EnumMember]
            NotApplicable = 0,
            [EnumMember]
            Seconds = 1,
            [EnumMember]
            Milliseconds = 2,
            [EnumMember]
            Microseconds = 3,
            [EnumMember]
            Nanoseconds = 4,
        }

        [DataMember]
        public string Contents { get; set; }

        [DataMember]
        public DateTime DateTime { get; set; }

        [DataMember]
        public string ElementName { get; set; }

        [DataMember]
        public MetricTypeEnum MetricType { get; set; }

        [DataMember]
        public string MetricValueType { get; set; }

        [DataMember]
        public string SinkPadName { get; set; }

        [DataMember]
        public string SrcPadName { get; set; }

        [DataMember]
        public TimeBasedMetricEnum TimeBasedMetric { get; set; }

        [DataMember]
        public long Value { get; set; }

        /// <summary>
        /// Reads a PerfMetricForNative; its occurrence time holds seconds since 1970 (UTC) and its
        /// value field the measured value itself.
        /// </summary>
        public static PerfMetric GetMetric(IntPtr dataPtr)
        {
            // The pointer must address a valid PerfMetricForNative during this call. The structure
            // is copied out and the pointer is not kept.
            PerfMetricForNative native = (PerfMetricForNative)Marshal.PtrToStructure(dataPtr, typeof(PerfMetricForNative));
            // The metric type and time unit codes are cast without range checks, so an undefined
            // code keeps its number and prints as it. The time conversion throws
            // ArgumentOutOfRangeException for seconds outside the DateTimeOffset range.
            PerfMetric metric = new PerfMetric
            {
                DateTime = DateTimeOffset.FromUnixTimeSeconds(native.occurrenceTime.ToInt64()).LocalDateTime,
                MetricType = (MetricTypeEnum)native.metricType,
                MetricValueType = native.metricValueType.ToString(),
                TimeBasedMetric = (TimeBasedMetricEnum)native.metricTimeUnit,
                ElementName = native.elementName,
                SrcPadName = native.srcPadName,
                SinkPadName = native.sinkPadName,
                Value = native.value.ToInt64()
            };
            // Contents is built after the object so it uses the converted values. For example,
            // Framerate from element "sink" with pads "src" and "sink", value 30 and unit
            // NotApplicable gives "Framerate sink src->sink: 30 NotApplicable".
            metric.Contents = $"{metric.MetricType} {metric.ElementName} {metric.SrcPadName}->{metric.SinkPadName}: {metric.Value} {metric.TimeBasedMetric}";
            return metric;
        }
    }
}
