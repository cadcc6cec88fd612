/*
 * Declares entry points of a native reporting library through P/Invoke, letting managed code
 * register error and performance-metric callbacks and set a threshold; each uses the Cdecl calling
 * convention.
 */
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    public static class WCHostReporting
    {

        /// <summary>
        /// The delegate is passed as a bare function pointer, so the caller must keep it referenced
        /// while native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport("Crestron.Zalbera.PeripheralHost.Reporting.dll",
               CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetErrorCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] ErrorReportCallback callback);

        /// <summary>
        /// The same delegate-lifetime rule applies here.
        /// </summary>
        [DllImport ("Crestron.Zalbera.PeripheralHost.Reporting.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public  static extern void SetPerfMetricCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] PerfMetricCallback callback);

        [DllImport("Crestron.Zalbera.PeripheralHost.Reporting.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPerformanceReportingThreshold(int threshold);



    }
}
