using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// The single-bit values equal the Topology* members of SetDisplayConfigFlags; for example,
    /// Extend and TopologyExtend are both 4, so a topology casts across unchanged.
    /// </summary>
    [Flags]
    public enum DisplayConfigTopologyId : uint
    {
        /// <summary>
        /// A reserved value
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Display Configuration
        /// Only PC Screen Enabled
        /// </summary>
        Internal = 0x00000001,

        /// <summary>
        /// Display Configuration
        /// Duplicate
        /// </summary>
        Clone = 0x00000002,

        /// <summary>
        /// Display Configuration
        /// Extend
        /// </summary>
        Extend = 0x00000004,

        /// <summary>
        /// Display Configuration
        /// Only Second Screen Enabled
        /// </summary>
        External = 0x00000008
    }
}
