/*
 * Bit flags combined with OR, for example Present|AllClasses gives 6.
 */
using System;

namespace Crestron.Zalbera.PeripheralLib
{
    [Flags]
    internal enum SetupDiGetClassDevsFlags
    {
        Default = 1,
        Present = 2,
        AllClasses = 4,
        Profile = 8,
        DeviceInterface = 16,
    }
}
