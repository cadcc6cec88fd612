/*
 * Bit flags that describe receiver capabilities, assigned from the top bit downward. A single
 * value can combine several of them.
 */
using System;

namespace m360.net.messaging.receiver
{
    [Flags]
    public enum ReceiverCapabilityFlags : uint
    {
        None = 0,
        /// <summary>
        /// Written as 1u because the int value 1 &lt;&lt; 31 would be negative and would not fit
        /// the uint base type.
        /// </summary>
        PasswordRequired = 1u << 31,
        QuadViewSupported = 1 << 30,
        RemoteViewSupported = 1 << 29,
        RemoteViewAlwaysOn = 1 << 28,
        ProjectionLocked = 1 << 26,
        ControlHandshakeDisabled = 1 << 25,
        AudioVolumeSupported = 1 << 24,
        OnlySecureMessages = 1 << 20,
        OnlySecureProbeRequests = 1 << 19,
        MiracastSupported = 1 << 18,
        LayoutCanvasSupported = 1 << 17,
        WifiApSupported = 1 << 16,
        AudioMuteSupported = 1 << 15,
        AutoPresentDisabled = 1 << 14,
        WirelessConferencingSupported = 1 << 13,
    }
}
