/*
 * Wraps the Users array; Required.Always makes deserialization fail when that key is missing or
 * null.
 */
using zalbera.services.canvas.serialization;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class UserList
    {
        #region Public Properties

        [JsonProperty("Users", Required = Required.Always)]
        public User[] Users { get; set; }

        #endregion Public Properties
    }
}
