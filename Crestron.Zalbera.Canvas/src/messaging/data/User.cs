/*
 * One user: a UUID kept as a string and a name that may be missing.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class User
    {
        [JsonProperty("UUID")]
        public string Uuid { get; set; }

        [JsonProperty("CanvasUserName", Required = Required.Default)]
        public string CanvasUserName { get; set; }
    }

}
