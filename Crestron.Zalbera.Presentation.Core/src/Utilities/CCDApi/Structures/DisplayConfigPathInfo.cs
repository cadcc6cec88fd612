using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// Fields stay in native order under sequential layout, so reordering sourceInfo, targetInfo or
    /// flags breaks interop.
    /// </summary>
    public struct DisplayConfigPathInfo
    {
        /// <summary>
        /// A DISPLAYCONFIG_PATH_SOURCE_INFO structure that indicates the source information for this path.
        /// </summary>
        public DisplayConfigPathSourceInfo sourceInfo;

        /// <summary>
        /// A DISPLAYCONFIG_PATH_TARGET_INFO structure that indicates the target information for this path.
        /// </summary>
        public DisplayConfigPathTargetInfo targetInfo;

        /// <summary>
        /// Only paths whose flags include Active are used by SetDisplayConfig.
        /// </summary>
        public DisplayConfigPathInfoFlags flags;
    }
}
