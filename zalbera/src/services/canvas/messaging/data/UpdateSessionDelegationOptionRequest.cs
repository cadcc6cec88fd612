/*
 * Asks the receiver to change the session delegation option. It carries a receiver state id and a
 * transaction id like CanvasMessage but is not derived from it, so it has its own formatter.
 */
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class UpdateSessionDelegationOptionRequest
    {
        #region Public Properties

        [JsonProperty("receiverStateId")]
        public string ReceiverStateId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("delegationOption")]
        public SessionDelegationOption SessionDelegationOption { get; set; }
        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            return ToPropertiesString(this);
        }

        public static string ToPropertiesString(UpdateSessionDelegationOptionRequest self)
        {
            if (self == null) return "[ null ]";

            // Example: ids r and t with option X format as "[ receiverStateId= r · transactionId=
            // t . delegationOption= X", with the enum shown through its ToString.
            const string properties = "[ receiverStateId= {0} · " +
                                        "transactionId= {1} . " +
                                        "delegationOption= {2}";
            return string.Format(properties, self.ReceiverStateId, self.TransactionId, self.SessionDelegationOption);
        }
        #endregion Public Methods
    }
}
