/*
 * Selects the video rendering surface. Auto, which is zero, requests neither specific view type.
 */
using System;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using m360.net.messaging.data;
using Newtonsoft.Json;

namespace m360.net.messaging.sender
{
    [Flags]
    public enum VideoSurfaceType
    {
        Auto = 0x0,
        TextureView = 0x1,
        SurfaceView = 0x2,
    }
}
