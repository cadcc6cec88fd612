/*
 * Reports either a status string with optional error text or, through the other constructor, only
 * whether a connection is in progress.
 */
namespace zalbera.Events
{
	public class ConnectionStatusEvent
	{
		public string Status { get; set; }
		/// <summary>
		/// Null unless the bool constructor was used.
		/// </summary>
		public bool? IsConnectionInProgress { get; set; }
		public string ErrorMessage { get; set; }

		public ConnectionStatusEvent(string status, string errorMessage = "")
		{
			Status = status;
			ErrorMessage = errorMessage;
		}

		public ConnectionStatusEvent(bool isConnectionInProgress)
		{
			IsConnectionInProgress = isConnectionInProgress;
		}
	}
}
