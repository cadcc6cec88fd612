/*
 * Describes a simulated canvas user: app and OS versions, a name, an optional pass code and a Guid
 * identifier, all bound to camelCase JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUserSim
    {
        #region Properties

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore leaves passCode out of the serialized JSON when it is null.
        /// </summary>
        [JsonProperty("passCode", NullValueHandling = NullValueHandling.Ignore)]
        public string PassCode { get; set; }

        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return "CanvasUserSim " + ToPropertiesString(this);
        }

        public static string ToPropertiesString(CanvasUserSim self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // The pass code is masked: null prints "null" and any other value prints "***", so
            // this text does not reveal it. OsVersion is not part of the output.
            return string.Format("[ name= {0} · uuId= {1} · passCode= {2} · appVersion= {3}]", self.Name, self.Uuid, self.PassCode == null ? "null" : "***", self.AppVersion);
        }
        #endregion
    }
}
