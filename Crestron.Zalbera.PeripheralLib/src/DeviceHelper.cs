/*
 * Turns a single device of a setup class on or off by asking the class installer for a property
 * change. SetDeviceEnabled opens the class's device list with the Present flag and walks it by
 * index until it finds the device whose instance id matches. It then hands that device the
 * property change parameters, calls the installer and frees the list. SetupAPI failures surface as
 * a Win32Exception that carries the last Win32 error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Enables or disables one device of a setup class through SetupAPI, found by its instance id.
    /// </summary>
    internal static class DeviceHelper
    {
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, SetupDiGetClassDevsFlags flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref DeviceInfoData deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref DeviceInfoData deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref DeviceInfoData deviceInfoData, ref PropertyChangeParameters classInstallParams, int classInstallParamsSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiCallClassInstaller(DiFunction installFunction, IntPtr deviceInfoSet, ref DeviceInfoData deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        public static void SetDeviceEnabled(Guid classGuid, string instanceId, bool enable)
        {
            // The returned list must be freed with SetupDiDestroyDeviceInfoList, which the finally
            // block does on every path that gets past the handle check.
            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, SetupDiGetClassDevsFlags.Present);
            // SetupAPI signals failure with INVALID_HANDLE_VALUE (-1), not zero. No list exists
            // yet, so the throw comes before the try and nothing is freed.
            if (deviceInfoSet == new IntPtr(-1))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // SetupAPI rejects the structure unless Size holds its marshalled size. The one
                // instance is reused for every index.
                DeviceInfoData deviceInfoData = new DeviceInfoData { Size = Marshal.SizeOf(typeof(DeviceInfoData)) };
                // Enumeration ends when SetupDiEnumDeviceInfo returns false past the last device.
                // An id that matches no device therefore leaves the method with no error and no
                // change.
                for (int index = 0; SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfoData); index++)
                {
                    StringBuilder id = new StringBuilder(1024);
                    // An id that fails to read, such as one longer than the 1024-character buffer,
                    // is skipped rather than reported. The comparison ignores case.
                    if (!SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, id, id.Capacity, out int requiredSize) ||
                        !string.Equals(id.ToString(), instanceId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The first two fields form the class install header, whose size excludes the
                    // rest of the parameters.
                    PropertyChangeParameters parameters = new PropertyChangeParameters
                    {
                        Size = 8,
                        DiFunction = DiFunction.PropertyChange,
                        StateChange = enable ? StateChangeAction.Enable : StateChangeAction.Disable,
                        Scope = Scopes.Global,
                        HwProfile = 0
                    };

                    // The parameters must be attached before the installer runs. The ||
                    // short-circuit skips the installer call when attaching them fails.
                    if (!SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, ref parameters, Marshal.SizeOf(typeof(PropertyChangeParameters))) ||
                        !SetupDiCallClassInstaller(DiFunction.PropertyChange, deviceInfoSet, ref deviceInfoData))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // Only the first matching device is changed.
                    return;
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
        }
    }
}
