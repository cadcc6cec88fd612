/*
 * JSON descriptions of a device, plus a sender variant that adds two rotation flags. The static
 * ToPropertiesString gives a null-safe bracketed log string, which ToString wraps with the type
 * name.
 */
using static m360.net.M360Tx;
using Newtonsoft.Json;

namespace m360.net.messaging.data
{
    public class DeviceInfo
    {
        public override string ToString() { return $"DeviceInfo{ToPropertiesString(this)}"; }
        
        public static string ToPropertiesString(DeviceInfo self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ platform= {self.Platform} · os= {self.OS} · version= {self.Version} · manufacturer= {self.Manufacturer} · model= {self.Model} · language= {self.Language} · hostname= {self.Hostname} ]";
        }
        
        [JsonProperty("platform")] public Platform Platform { get; set; }
        [JsonProperty("os")] public string OS { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("manufacturer")] public string Manufacturer { get; set; }
        [JsonProperty("model")] public string Model { get; set; }
        [JsonProperty("language")] public string Language { get; set; }
        [JsonProperty("hostname")] public string Hostname { get; set; }
    }

    public class SenderDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Both rotation flags default to true. When Newtonsoft.Json builds this type through the
        /// parameterless constructor, a payload that omits a flag leaves it true.
        /// </summary>
        public SenderDeviceInfo() { IsRotationSupported = IsRotationManagedBySender = true; }
        
        [JsonProperty("rotation-supported")] public bool IsRotationSupported { get; set; }
        [JsonProperty("rotation-sender-managed")] public bool IsRotationManagedBySender { get; set; }
    }
}
