/*
 * Sequential native device record; pointer-sized Reserved makes its size depend on process
 * bitness.
 */
using System;
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct DeviceInfoData
    {
        public int Size;
        public Guid ClassGuid;
        public int DevInst;
        public IntPtr Reserved;
    }
}
