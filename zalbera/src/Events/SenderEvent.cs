/*
 * Bundles a sender action with an optional service, handle, error code and message so they can be
 * passed around as one object.
 */
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Service;

namespace zalbera.Events
{
	public class SenderEvent
	{
		public SenderActionType ActionType { get; set; }
		public long Handle { get; set; }
		public ZalbeRaService Sender { get; set; }
		public ErrorCode ErrorCode {get; set;}
		public string Message {get; set;}

		/// <summary>
		/// Only the action type is required; omitted values become a null sender, handle 0,
		/// ErrorCode.None and an empty message.
		/// </summary>
		public SenderEvent(SenderActionType actionType, ZalbeRaService sender = null, long handle = 0, ErrorCode errorCode = ErrorCode.None, string message = "")
		{
			ActionType = actionType;
			Handle = handle;
			Sender = sender;
			ErrorCode = errorCode; 
			Message = message;
		}
	}
}
