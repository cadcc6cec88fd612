/*
 * Performance-metric record shaped for native interop, laid out sequentially by default.
 */
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    public struct PerfMetricForNative
    {
        public int                  metricType;

        /// <summary>
        /// Pad and element names are inline 64-character buffers; longer strings are cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string               srcPadName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string               sinkPadName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string               elementName;

        /// <summary>
        /// Pointer-sized, as is value, so the struct's size differs between 32-bit and 64-bit
        /// processes.
        /// </summary>
        public System.IntPtr        occurrenceTime;

        public int                  metricValueType;

        public int                  metricTimeUnit;

        public System.IntPtr        value;
    }
}
