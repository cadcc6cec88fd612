/*
 * Error report shaped for native interop, laid out sequentially by default as a C# struct.
 */
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    public struct ErrorReportForNative
    {
        public System.IntPtr        occurrenceTime;

        public int                  errorType;

        /// <summary>
        /// Inline fixed-size character buffers; marshaling cuts longer strings to fit, terminator
        /// included.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string               errorId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
        public string               errorInfo;
    }
}
