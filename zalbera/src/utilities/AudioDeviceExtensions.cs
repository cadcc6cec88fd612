/*
 * Extension methods that classify NAudio endpoints and read their properties without letting
 * exceptions escape. The virtual-or-physical test rests on the private InstanceIdSafely reader.
 * Print combines the guarded name reader with that test into one log line. Every guarded read
 * catches all exceptions and returns an empty string or null, so callers check those values rather
 * than catching.
 */
using System;
using NAudio.CoreAudioApi;

namespace zalbera.utilities
{
    /// <summary>
    /// What the shell asks of an audio endpoint. A virtual device is one of the conferencing
    /// drivers' (PnP id VID_CRESTRON...PID_ZALBERA_VIRTUAL...).
    /// </summary>
    public static class AudioDeviceExtensions
    {
        public static bool IsVirtualAudioDevice(this MMDevice device)
        {
            // Upper-casing makes both ordinal Contains checks case-insensitive; an unreadable
            // device gives an empty id and so counts as physical.
            var instanceId = InstanceIdSafely(device).ToUpperInvariant();
            return instanceId.Contains("VID_CRESTRON") && instanceId.Contains("PID_ZALBERA_VIRTUAL");
        }

        public static bool IsPhysicalAudioDevice(this MMDevice device)
        {
            return !device.IsVirtualAudioDevice();
        }

        public static bool IsRenderDevice(this MMDevice device)
        {
            return device.DataFlow == DataFlow.Render;
        }

        public static bool IsCaptureDevice(this MMDevice device)
        {
            return device.DataFlow == DataFlow.Capture;
        }

        public static bool IsEqual(this MMDevice device, string id)
        {
            return string.Equals(device.ID, id, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNotEqual(this MMDevice device, MMDevice other)
        {
            // A null other counts as different. Otherwise ids are compared ignoring case.
            return other == null || !device.IsEqual(other.ID);
        }

        /// <summary>
        /// Empty when the device can no longer be read (for example, removed).
        /// </summary>
        public static string DeviceFriendlyNameSafely(this MMDevice device)
        {
            try
            {
                return device.DeviceFriendlyName ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string FriendlyNameSafely(this MMDevice device)
        {
            try
            {
                return device.FriendlyName ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string Print(this MMDevice device)
        {
            // Only the name read is guarded here; ID, DataFlow and State are read directly.
            return $"{{ name: {device.DeviceFriendlyNameSafely()} , id: {device.ID} , flow: {device.DataFlow} , state: {device.State} , virtual: {device.IsVirtualAudioDevice()} }}";
        }

        /// <summary>
        /// Null when there is no device with this id.
        /// </summary>
        public static MMDevice GetDeviceSafely(this MMDeviceEnumerator enumerator, string id)
        {
            try
            {
                // Any failure of the lookup, not only an unknown id, yields null.
                return enumerator.GetDevice(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string InstanceIdSafely(MMDevice device)
        {
            try
            {
                return device.InstanceId ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
