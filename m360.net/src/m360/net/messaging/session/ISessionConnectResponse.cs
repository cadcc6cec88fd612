/*
 * Describes the data returned when a session connects: a handle and timestamp, the receiver's
 * identifying strings, device, network and receiver properties, and lists of the peripheral audio
 * and video formats it supports. Every member can be read and written.
 */
using System;
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using m360.net.messaging.data;
using m360.net.messaging.receiver;
using Newtonsoft.Json;

namespace m360.net.messaging.session
{
    public interface ISessionConnectResponse
    {
        long Handle { get; set; }
        DateTime Timestamp { get; set; }
        string Protocol { get; set; }
        string Name { get; set; }
        string Server { get; set; }
        string Hostname { get; set; }
        string Version { get; set; }
        DeviceInfo Device { get; set; }
        Network Network { get; set; }
        ReceiverProperties Properties { get; set; }
        IList<PeripheralAudioFormat> PeripheralAudioFormats { get; set; }
        IList<PeripheralVideoFormat> PeripheralVideoFormats { get; set; }
    }
}
