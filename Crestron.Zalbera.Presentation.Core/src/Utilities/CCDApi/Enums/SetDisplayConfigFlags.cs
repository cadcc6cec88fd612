/*
 * Flags for the CCD SetDisplayConfig call, mixing topology choices with behaviour switches.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum SetDisplayConfigFlags : uint
    {
        TopologyInternal = 0x00000001,

        TopologyClone = 0x00000002,

        TopologyExtend = 0x00000004,

        TopologyExternal = 0x00000008,

        /// <summary>
        /// OR of the four topology bits, 0x1|0x2|0x4|0x8 = 0xF, so it overlaps every single
        /// topology flag when tested bitwise.
        /// </summary>
        UseDatabaseCurrent = TopologyInternal | TopologyClone | TopologyExtend | TopologyExternal,

        TopologySupplied = 0x00000010,

        UseSuppliedDisplayConfig = 0x00000020,

        Validate = 0x00000040,

        Apply = 0x00000080,

        NoOptimization = 0x00000100,

        SaveToDatabase = 0x00000200,

        AllowChanges = 0x00000400,

        PathPersistIfRequired = 0x00000800,

        ForceModeEnumeration = 0x00001000,

        AllowPathOrderChanges = 0x00002000,

        VirtualModeAware = 0x00008000,
    }
}
