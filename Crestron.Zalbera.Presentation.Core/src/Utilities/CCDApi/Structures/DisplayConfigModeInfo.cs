using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// Explicit layout reproduces a native union: targetMode and sourceMode both start at offset
    /// 16, after infoType (4 bytes), id (4) and the 8-byte adapterId. Only the member named by
    /// infoType holds valid data, and writing one overwrites the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct DisplayConfigModeInfo
    {
        /// <summary>
        /// Specifies the source or target associated with this structure. The caller must use the appropriate union data member to determine which info is to be retrieved or set.
        /// </summary>
        [FieldOffset(0)]
        public DisplayConfigModeInfoType infoType;

        /// <summary>
        /// Depending on the value of infoType, id represents an index which determines where in the path array this mode info structure is located.
        /// </summary>
        [FieldOffset(4)]
        public uint id;

        /// <summary>
        /// For APIs dealing with a modeinfo of type DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE or DISPLAYCONFIG_MODE_INFO_TYPE_TARGET, this member corresponds to the LUID value from the DISPLAY_DEVICE structure.
        /// </summary>
        [FieldOffset(8)]
        public LUID adapterId;

        /// <summary>
        /// Specifies the mode information for the target.
        /// </summary>
        [FieldOffset(16)]
        public DisplayConfigTargetMode targetMode;

        /// <summary>
        /// Specifies the mode information for the source.
        /// </summary>
        [FieldOffset(16)]
        public DisplayConfigSourceMode sourceMode;
    }
}
