/*
 * Parameters of the session connect request, mapped to JSON names by JsonProperty attributes.
 * ToString and ToPropertiesString give a one-line log form; the username goes through
 * DataProtection.HashForLogs rather than being printed as is, and nested objects use their own
 * ToPropertiesString.
 */
using System;
using Newtonsoft.Json;
using static m360.net.M360Tx;
using m360.net.messaging.data;
using m360.net.messaging.sender;

namespace m360.net.messaging.session
{
    public class SessionConnectRequest
    {
    
      #region Properties

      [JsonProperty("timestamp")]
      public String Timestamp { get; set; }
      
      [JsonProperty("protocol")]
      public String Protocol { get; set; }
      
      [JsonProperty("authorization")]
      public Authorization Authorization { get; set; }

      [JsonProperty("useragent")]
      public String Useragent { get; set; }

      [JsonProperty("username")]
      public String Username { get; set; }

      [JsonProperty("version")]
      public String Version { get; set; }

      [JsonProperty("device")]
      public SenderDeviceInfo Device { get; set; }

      [JsonProperty("network")]
      public Network Network { get; set; }

      [JsonProperty("properties")]
      public SenderProperties Properties { get; set; }

      #endregion

      #region Overrides

      /// <inheritdoc />
      public override string ToString() {
        return $"SessionConnectRequest{ToPropertiesString(this)}";
      }

      #endregion

      #region Functions

      /// <summary>
      /// A null argument gives "[ null ]", and null nested values go to the nested
      /// ToPropertiesString calls.
      /// </summary>
      public static string ToPropertiesString(SessionConnectRequest self) {
        return self == null
          ? "[ null ]"
          : $"[ protocol= {self.Protocol} · timestamp= {self.Timestamp} · useragent= {self.Useragent} · username= {DataProtection.HashForLogs(self.Username)} · version= {self.Version} " +
            $"· device= {DeviceInfo.ToPropertiesString(self.Device)} " +
            $"· network= {Network.ToPropertiesString(self.Network)} " +
            $"· properties= {SenderProperties.ToPropertiesString(self.Properties)} " +
            $"· authorization= {Authorization.ToPropertiesString(self.Authorization)} ]";
      }

      #endregion



    }
}
