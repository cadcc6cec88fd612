/*
 * Request to change the session delegation option. It does not derive from CanvasMessage, so it
 * declares its own receiverStateId and transactionId. The option is written by name, and one that
 * is never set goes out as Uninitialized; DelegateAsParticipant and AskMe share one value.
 */
namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class UpdateSessionDelegationOptionRequest
    {
        [Newtonsoft.Json.JsonProperty("receiverStateId")]
        public string ReceiverStateId { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [Newtonsoft.Json.JsonProperty("delegationOption")]
        public SessionDelegationOption SessionDelegationOption { get; set; }

        public override string ToString()
        {
            return ToPropertiesString(this);
        }

        public static string ToPropertiesString(UpdateSessionDelegationOptionRequest self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return $"[ receiverStateId= {self.ReceiverStateId} · transactionId= {self.TransactionId} . delegationOption= {self.SessionDelegationOption}";
        }
    }
}
