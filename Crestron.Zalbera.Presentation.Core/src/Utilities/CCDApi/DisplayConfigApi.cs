using System;
using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi
{
    /// <summary>
    /// The user32 Connecting and Configuring Displays (CCD) calls over the structures in
    /// this folder.
    /// </summary>
    internal static class DisplayConfigApi
    {
        [DllImport("user32.dll")]
        public static extern Win32Status GetDisplayConfigBufferSizes(QueryDisplayConfigFlags flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        public static extern Win32Status QueryDisplayConfig(QueryDisplayConfigFlags flags, ref uint numPathArrayElements, [Out] DisplayConfigPathInfo[] pathInfoArray,
            ref uint numModeInfoArrayElements, [Out] DisplayConfigModeInfo[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        public static extern Win32Status QueryDisplayConfig(QueryDisplayConfigFlags flags, ref uint numPathArrayElements, [Out] DisplayConfigPathInfo[] pathInfoArray,
            ref uint numModeInfoArrayElements, [Out] DisplayConfigModeInfo[] modeInfoArray, out DisplayConfigTopologyId currentTopologyId);

        [DllImport("user32.dll")]
        public static extern Win32Status SetDisplayConfig(uint numPathArrayElements, [In] DisplayConfigPathInfo[] pathArray,
            uint numModeInfoArrayElements, [In] DisplayConfigModeInfo[] modeInfoArray, SetDisplayConfigFlags flags);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigGetDeviceInfo(ref DisplayConfigSourceDeviceName deviceName);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigGetDeviceInfo(ref DisplayConfigTargetDeviceName deviceName);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigGetDeviceInfo(ref DisplayConfigTargetPreferredMode preferredMode);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigGetDeviceInfo(ref DisplayConfigAdapterName adapterName);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigGetDeviceInfo(ref DisplayConfigTargetBaseType baseType);

        [DllImport("user32.dll")]
        public static extern Win32Status DisplayConfigSetDeviceInfo(ref DisplayConfigSetTargetPersistence targetPersistence);
    }
}
