/*
 * Plain holder of a transaction id, requesting and target UUIDs and a status. ToString lists them
 * comma-separated for logs, and subclasses append their own fields to that text.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas
{
	using Crestron.Zalbera.Common.Interfaces.Canvas;

	public class TaskResult
	{
		public string TransactionId { get; set; }
		public string RequestByUuid { get; set; }
		public string RequestForUuid { get; set; }
		public ZalbeRaStatusCode StatusCode { get; set; }

		public override string ToString()
		{
			return "TransactionId: " + TransactionId + ", RequestByUuid: " + RequestByUuid + ", RequestForUuid: " + RequestForUuid + ", " + $"{nameof(StatusCode)}: {this.StatusCode}";
		}
	}
}
