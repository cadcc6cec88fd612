/*
 * Carries a user's app version, name, OS version, an optional passcode and a Guid id for JSON.
 * PassCode is left out of the output when it is null, so the peer sees no passCode key rather than
 * a null value. ToString puts the type name before the log text.
 */
using System;
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUserSim
    {
        [JsonProperty("appVersion")]
        public String AppVersion { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("osVersion")]
        public String OsVersion { get; set; }

        [JsonProperty("passCode", NullValueHandling = NullValueHandling.Ignore)]
        public String PassCode { get; set; }

        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        public override String ToString()
        {
            return "CanvasUserSim " + ToPropertiesString(this);
        }
        /// <summary>
        /// The log text masks PassCode, and leaves out OsVersion.
        /// </summary>
        public static String ToPropertiesString(CanvasUserSim self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // A null passcode logs as "null" and any other value, empty included, as "***", so the
            // log shows whether one was set.
            return $"[ name= {self.Name} · uuId= {self.Uuid} · passCode= {(self.PassCode == null ? "null" : "***")} · appVersion= {self.AppVersion}" + "]";
        }
    }
}
