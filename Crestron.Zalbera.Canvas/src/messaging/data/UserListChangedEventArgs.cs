/*
 * Both keys are required and non-null, and the JSON nests its arrays as {"ReceiverStateID": ...,
 * "Users": {"Users": [...]}}.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class UserListChangedEventArgs
    {
        [JsonProperty("ReceiverStateID", Required = Required.Always)]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Users", Required = Required.Always)]
        public UserList UserList { get; set; }
    }

}
