/*
 * JSON-mapped transaction result carrying an id, a message and an integer code; other result types
 * derive from it to add their own fields.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas
{
	using Newtonsoft.Json;

	public class PeripheralTransactionResult
	{
		[JsonProperty("transactionId")]
		public string TransactionId
		{
			get;
			set;
		}

		[JsonProperty("message")]
		public string Message
		{
			get;
			set;
		}

		[JsonProperty("code")]
		public int Code
		{
			get;
			set;
		}

		public override string ToString()
		{
			return "TransactionId: " + TransactionId + ", Message: " + Message + ", " + $"{nameof(Code)}: {Code}";
		}
	}
}
