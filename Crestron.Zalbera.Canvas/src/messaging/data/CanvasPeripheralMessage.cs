/*
 * Base for peripheral requests, carrying a transactionId. Its generic formatter prints that id for
 * any subclass, or "[ null ]" for null.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasPeripheralMessage
    {
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        public static string ToPropertiesString<T>(T self) where T : CanvasPeripheralMessage
        {
            return self == null
                ? "[ null ]"
                : $"[ transactionId= {self.TransactionId}]";
        }
    }
}
