/*
 * Reply to the session connect request, deserialized from JSON by its JsonProperty names and
 * exposed through ISessionConnectResponse. A copy constructor builds one from any implementation
 * of that interface, and ToPropertiesString gives a one-line log form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using m360.net.messaging.data;
using m360.net.messaging.receiver;

namespace m360.net.messaging.session
{
    public class SessionConnectResponse : ISessionConnectResponse
    {
        
        public SessionConnectResponse() { }
        
        /// <summary>
        /// Assigns each property from other, which must not be null; the two format lists are
        /// shared by reference, not copied, so changes to one list show in both objects.
        /// </summary>
        public SessionConnectResponse(ISessionConnectResponse other) {
          Handle = other.Handle;
          Timestamp = other.Timestamp;
          Protocol = other.Protocol;
          Name = other.Name;
          Server = other.Server;
          Hostname = other.Hostname;
          Version = other.Version;
          Device = other.Device;
          Network = other.Network;
          Properties = other.Properties;
          PeripheralAudioFormats = other.PeripheralAudioFormats;
          PeripheralVideoFormats = other.PeripheralVideoFormats;
        }
        
        #region Properties
        
        [JsonProperty("handle")]
        public Int64 Handle { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("protocol")]
        public String Protocol { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("server")]
        public String Server { get; set; }

        [JsonProperty("hostname")]
        public String Hostname { get; set; }

        [JsonProperty("version")]
        public String Version { get; set; }

        [JsonProperty("device")]
        public DeviceInfo Device { get; set; }

        [JsonProperty("network")]
        public Network Network { get; set; }

        [JsonProperty("properties")]
        public ReceiverProperties Properties { get; set; }
        
        [JsonProperty("audioFormats")]
        public IList<PeripheralAudioFormat> PeripheralAudioFormats { get; set; }
        
        [JsonProperty("videoFormats")]
        public IList<PeripheralVideoFormat> PeripheralVideoFormats { get; set; }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override string ToString() {
            return "SessionConnectResponse" + ToPropertiesString(this);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Timestamps use the round-trip O format. The handle is hex padded to at least eight
        /// digits, so 255 prints as 0x000000ff. Network is printed through its own ToString.
        /// </summary>
        public static string ToPropertiesString(SessionConnectResponse self) {
            string stringReturn = ("[ null ]");
            if (self != null) {
                stringReturn = $"[ protocol= {self.Protocol} · " + $"timestamp= {self.Timestamp:O} · " + $"handle= 0x{self.Handle:x8} · " + "name= " + self.Name + " · server= " +
                               self.Server + " · hostname= " + self.Hostname + " · version= " + self.Version + " · " + $"device= {DeviceInfo.ToPropertiesString(self.Device)} · " +
                               $"network= {self.Network} · " + "properties= " + ReceiverProperties.ToPropertiesString(self.Properties) + " · ";
                // A null format list is left out; otherwise only the first entry is shown, and an
                // empty list passes default to ToPropertiesString.
                if (self.PeripheralAudioFormats != null) {
                    stringReturn = stringReturn + "peripheral audio formats= " +
                                   PeripheralAudioFormat.ToPropertiesString(self.PeripheralAudioFormats.FirstOrDefault()) + " · ";
                }
                if (self.PeripheralVideoFormats != null) {
                    stringReturn = stringReturn + "peripheral video formats= " +
                                   PeripheralVideoFormat.ToPropertiesString(self.PeripheralVideoFormats.FirstOrDefault()) + "]";
                }
            }
            return stringReturn;
        }

        #endregion

    }
}
