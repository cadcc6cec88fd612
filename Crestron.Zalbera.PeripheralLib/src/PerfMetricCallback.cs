/*
 * Cdecl callback that native code invokes with one raw pointer to metric data.
 */
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PerfMetricCallback(System.IntPtr dataPtr);
}
