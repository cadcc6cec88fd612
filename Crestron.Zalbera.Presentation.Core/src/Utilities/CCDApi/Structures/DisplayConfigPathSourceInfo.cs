using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// adapterId plus id identify the source, and modeInfoIdx points into the mode array that comes
    /// with the paths.
    /// </summary>
    public struct DisplayConfigPathSourceInfo
    {
        public LUID adapterId;

        public uint id;

        /// <summary>
        /// An index into the mode information array for this source. 
        /// 
        /// Windows 7:  If statusFlags uses the DISPLAYCONFIG_SOURCE_IN_USE flag, then the index points to a valid source mode, otherwise the index is set to DISPLAYCONFIG_PATH_MODE_IDX_INVALID.
        /// </summary>
        public uint modeInfoIdx;

        public DisplayConfigPathSourceInfoFlags statusFlags;
    }
}
