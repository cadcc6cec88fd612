/*
 * Base request holding only a JSON transaction id. The static formatter accepts null and returns [
 * null ], so a missing request can still be logged.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class CanvasPeripheralTransactionRequest
	{
		[JsonProperty("transactionId")]
		public string TransactionId
		{
			get; set;
		}

		public override string ToString()
		{
			return "CanvasPeripheralTransactionRequest" + ToPropertiesString(this);
		}

		public static string ToPropertiesString(CanvasPeripheralTransactionRequest self)
		{
			if (self == null)
			{
				return "[ null ]";
			}
			return "[ transactionID= " + self.TransactionId + "]";
		}
	}
}
