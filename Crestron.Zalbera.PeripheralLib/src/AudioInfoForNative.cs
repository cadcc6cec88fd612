using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Sequential layout; field order and types must match the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AudioInfoForNative
    {
        public int ChannelCount;
        public int BitDepth;
        public int SampleRate;
    }
}
