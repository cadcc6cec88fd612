using System;

namespace zalbera.utilities.CCDApi
{
    /// <summary>
    /// Flags for the Windows QueryDisplayConfig call, declared as uint to match its native flags
    /// argument. The call expects one of the three path flags.
    /// </summary>
    [Flags]
    public enum QueryDisplayConfigFlags : uint
    {
        Zero                = 0x00000000,

        AllPaths            = 0x00000001,
            // Caller requests all possible path information without regard to
            // any current display mode settings. If this value is specified,
            // the targetAvailable member of the path target information
            // is not reliable because some devices might not be able
            // to determine their connection state without a full topology being set
            // (which may be available only after the call to SetDisplayConfig).
            // No other flags for this function should be specified if this flag is set.

        OnlyActivePaths     = 0x00000002,
            // Only return paths that are currently active, do not return any inactive paths.
            // This is useful when you need the current topology only.

        DatabaseCurrent     = 0x00000004
            // Retrieve display configuration information from the persisted database.
    }

    /// <summary>
    /// Holds the same values as QueryDisplayConfigFlags, so a cast between the two keeps the
    /// meaning.
    /// </summary>
    [Flags]
    public enum QueryDisplayFlags : uint
    {
        Zero                = 0x00000000,
        AllPaths            = 0x00000001,
        OnlyActivePaths     = 0x00000002,
        DatabaseCurrent     = 0x00000004
    }

    /// <summary>
    /// Use when calling QueryDisplayConfig.
    /// </summary>
    [Flags]
    public enum DisplayConfigTargetStatus : uint
    {
        /// <summary>
        /// Status bits for a path target. Several can be set at once, so test each bit on its own.
        /// </summary>
        Zero                        = 0x00000000,

        InUse                       = 0x00000001,
            // The target is in use by the specified path or by one of the connections
            // in the source's cloned group.

        Forcible                    = 0x00000002,
            // The path can only be used because it is forcible.

        ForcedAvailabilityBoot      = 0x00000004,
            // The target was forced to available because it is on the current boot video path.
            
        ForcedAvailabilityPath      = 0x00000008,
            // The target was forced to available because it is on the current path.

        ForcedAvailabilitySystem    = 0x00000010,
            // The target was forced to available because it is on the internal panel path.
            // Such a path would usually be inactive due to a closed lid.
    }

    /// <summary>
    /// Use when calling QueryDisplayConfig.
    /// </summary>
    public enum DisplayConfigVideoOutputTechnology : uint
    {
        /// <summary>
        /// These are codes, not flags, and 7 is unused. Other is 0xFFFFFFFF, which is -1 read as
        /// uint.
        /// </summary>
        Other			        = 0xFFFFFFFF,	              // Other.
        HD15			        = 0x00000000,	              // HD15 (VGA) video connector.
        SVideo			        = 0x00000001,	              // S-video video connector.
        CompositeVideo	        = 0x00000002,	              // Composite video connector.
        ComponentVideo	        = 0x00000003,	              // Component video connector.
        DVI				        = 0x00000004,	              // Digital video interface (DVI) connector.
        HDMI			        = 0x00000005,	              // High-definition multimedia interface (HDMI) connector.
        LVDS			        = 0x00000006,	              // Low voltage differential swing (LVDS) connector.
        DJPN			        = 0x00000008,	              // Japanese embedded display port (D-JPN) connector.
        SDI				        = 0x00000009,	              // Serial digital interface (SDI) connector.
        DisplayPortExternal     = 0x0000000A,	              // DisplayPort external connector.
        DisplayPortEmbedded     = 0x0000000B,	              // DisplayPort embedded connector.
        UDIExternal		        = 0x0000000C,	              // Unified display interface (UDI) external connector.
        UDIEmbedded		        = 0x0000000D,                 // UDI embedded connector.
        SDTVDongle		        = 0x0000000E,                 // SDTV dongle (based on a Trident design).
        Miracast                = 0x0000000F,                 // Miracast wireless display
        /// <summary>
        /// Internal is the top bit, 0x80000000. It is above int.MaxValue, which is why the enum is
        /// uint.
        /// </summary>
        Internal		        = 0x80000000                  // An output this is internal to the display adapter.
    }

    /// <summary>
    /// Use when calling SetDisplayConfig.
    /// </summary>
    [Flags]
    public enum SetDisplayConfigFlags : uint
    {
        /// <summary>
        /// Flags for SetDisplayConfig. The topology bits are 1, 2, 4 and 8, and UseDatabaseCurrent,
        /// 0xF, is all four together. Validate, 0x40, only checks; Apply, 0x80, checks and then
        /// applies.
        /// </summary>
        TopologyInternal            = 0x00000001,
            // Use the topology specified by the SDC_TOPOLOGY_INTERNAL flag.

        TopologyClone               = 0x00000002,
            // Use the topology specified by the SDC_TOPOLOGY_CLONE flag.

        TopologyExtend              = 0x00000004,
            // Use the topology specified by the SDC_TOPOLOGY_EXTEND flag.

        TopologyExternal            = 0x00000008,
            // Use the topology specified by the SDC_TOPOLOGY_EXTERNAL flag.

        UseDatabaseCurrent          = 0x0000000F,
            // Combining the SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and
            // SDC_TOPOLOGY_EXTERNAL flags.


        TopologySupplied            = 0x00000010,
            // The caller supplies a configuration, ignoring all topology flags. Every element required
            // by the path array must be populated.

        UseSuppliedDisplayConfig    = 0x00000020,
            // The caller supplied a display configuration for the operation. The operating system must
            // validate and update the configuration, if needed. The driver must not infer values for any member variables
            // that are not explicitly zero for this flag.

        Validate                    = 0x00000040,
            // Validate that the supplied display configuration is topologically feasible and has
            // correct syntax, but will not apply the display configuration. Validation includes
            // validating the format of the configuration. Video present network path must
            // exist present to communicate with the operating system. Include any inactive paths requested
            // using the QDC_ALL_PATHS flag when specifying a new configuration. Beginning in Windows 8
            // multiple active paths can point to the same source. This depends on the driver's
            // ability to support pointing multiple paths to a single source.
            // Calling applications must provide SetDisplayConfig the full set of modes required
            // to describe all the active paths. For more information about paths and modes see DISPLAYCONFIG_PATH_INFO and DISPLAYCONFIG_MODE_INFO.
            // For more information about drivers supporting active paths with the same
            // source mode (GDI Render) see  DISPLAYCONFIG_PATH_INFO.

        Apply                       = 0x00000080,
            // Validate the supplied display configuration and, if it is valid, apply it. Validation includes
            // validating the format of the configuration. Video present network path must
            // exist present to communicate with the operating system. Include any inactive paths requested
            // using the QDC_ALL_PATHS flag when specifying a new configuration. Beginning in Windows 8
            // multiple active paths can point to the same source. This depends on the driver's
            // ability to support pointing multiple paths to a single source.
            // Calling applications must provide SetDisplayConfig the full set of modes required
            // to describe all the active paths. For more information about paths and modes 
            // see  DISPLAYCONFIG_PATH_INFO and DISPLAYCONFIG_MODE_INFO For more information about drivers 
            // supporting active paths with the same source mode (GDI Render) see  DISPLAYCONFIG_PATH_INFO.

        NoOptimization              = 0x00000100,
            // Instructs the OS to only perform the minimum necessary change to apply the supplied display config

        SaveToDatabase              = 0x00000200,
            // Save the supplied display configuration as the persistent database. This instructs the
            // operating system to save all settings associated with the configuration.

        AllowChanges                = 0x00000400,
            // Beginning in Windows 8 this flag is ignored. The methodology for specifying
            // whether changes are allowed has changed to the following in order of priority.
            // If an active display path specifies DISPLAYCONFIG_LINK_QUALITY, that link quality
            // is used.
            // Otherwise if an active display path specifies DISPLAYCONFIG_SOURCE_MODE_INFO_c_FLAGS_MODE_NOT_OPTIMAL_FOR_MIRAGE,
            // then that source is not scaled to its preferred monitor.
            // Otherwise preferred modes are specified by the driver.
            // 
            // If this flag is specified and the
            // following conditions are true, the configuration will be applied without a warning.
            // The driver is optimized to drive all specified displays.
            // No active source is detached from any active target.
            // The configuration is not a source-mode change. The following should be noted.
            // If these conditions are not true and this flag is not specified, the configuration will
            // fail and SetDisplayConfig will return ERROR_GEN_FAILURE.
            // If these conditions are not true and this flag is specified, the configuration is applied,
            // SetDisplayConfig returns a warning, and an operating system event is logged.

        PathPersistIfRequired       = 0x00000800,
            // This flag explicitly specifies that SetDisplayConfig should behave the same as if this flag
            // wasn't specified. Paths should be persisted if required to make the path active.

        ForceModeEnumeration        = 0x00001000, 
            // This flag informs the operating system to reenumerate the modes on all display
            // adapters present in the configuration before using the supplied configuration.
            // This instructs the operating system to re-query the driver for the modes
            // of all video present network paths. It is useful to specify this flag when
            // making a mode change that affects multiple video paths.

        AllowPathOrderChanges       = 0x00002000,
            // This flag instructs the operating system to allow modifications to the source and
            // target mode indexes. For instance, if the caller supplied configuration has
            // the source mode index pointing to a target but the current OS configuration is different due to
            // cloning, the OS configuration is updated to reflect the new configuration required
            // by allowing modification of the source mode indexes.

        VirtualModeAware            = 0x00008000
            // SetDisplayConfig is virtual mode aware, the caller is responsible for providing all the possible
            // modes, on the target, that are suitable for VidPN generation. OS shouldn't choose favored mode based on scaling.
            // SDC_VIRTUAL_MODE_AWARE is relevant for multiple path per target config.
    }

    /// <summary>
    /// Contains status codes returned by some of the functions in CCDLib.
    /// </summary>
    public enum Win32Status : uint
    {
        /// <summary>
        /// These are Win32 error numbers, so they compare directly with what the native display
        /// calls return. Success is 0; InvalidParameter 0x57 is 87.
        /// </summary>
        Success                     = 0x0,

        InvalidParameter            = 0x57, // ERROR_INVALID_PARAMETER.
        NotSupported                = 0x32, // ERROR_NOT_SUPPORTED.
        AccessDenied                = 0x5,  // ERROR_ACCESS_DENIED.
        GenFailure                  = 0x1F, // ERROR_GEN_FAILURE.
        BadConfiguration            = 0x64A,// ERROR_BAD_CONFIGURATION.
        /// <summary>
        /// From QueryDisplayConfig, error 122 means the display setup changed after the buffer
        /// sizes were read. Get the sizes again and repeat the query.
        /// </summary>
        InSufficientBuffer          = 0x7A, // ERROR_INSUFFICIENT_BUFFER.
    }

    /// <summary>
    /// Contains status codes returned by some of the functions in CCDLib.
    /// </summary>
    public enum StatusCode : uint
    {
        /// <summary>
        /// Holds the same numbers as Win32Status, so a cast between the two keeps the meaning.
        /// </summary>
        Success                     = 0x0,

        InvalidParameter            = 0x57,
        NotSupported                = 0x32,
        AccessDenied                = 0x5,
        GenFailure                  = 0x1F,
        BadConfiguration            = 0x64A,
        InSufficientBuffer          = 0x7A
    }

    /// <summary>
    /// Each topology is a single bit. Internal 1, Clone 2, Extend 4 and External 8 match the
    /// SetDisplayConfigFlags topology bits of the same names.
    /// </summary>
    [Flags]
    public enum DisplayConfigTopologyId : uint
    {
        None        = 0x0,
        Internal    = 0x1, // Used on a system with internal display adapters.
        Clone       = 0x2, // A standard multimonitor configuration.
        Extend      = 0x4, // An extended desktop configuration.
        External    = 0x8  // The OS ignores any internal display adapters.
    }
}
