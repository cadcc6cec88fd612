/*
 * Reports a changed user list for a receiver state, and both keys are required. The Users key
 * holds a UserList object, so the JSON nests as {"Users": {"Users": [...]}}.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class UserListChangedEventArgs
    {
        #region Public Properties

        [JsonProperty("ReceiverStateID", Required = Required.Always)]
        public string ReceiverStateId { get; set; }

        [JsonProperty("Users", Required = Required.Always)]
        public UserList UserList { get; set; }

        #endregion Public Properties
    }
}
