/*
 * Cdecl callback that native code invokes with one raw pointer to error data.
 */
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ErrorReportCallback(System.IntPtr dataPtr);
}
