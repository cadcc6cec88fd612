/*
 * Reading fails unless the JSON has a non-null Users array.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class UserList
    {
        [JsonProperty("Users", Required = Required.Always)]
        public User[] Users { get; set; }
    }
}
