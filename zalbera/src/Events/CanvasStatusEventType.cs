using System;

namespace zalbera.Events
{
	/// <summary>
	/// Which values of a CanvasStatusEvent were set; the setters OR these together.
	/// </summary>
	[Flags]
	public enum CanvasStatusEventType
	{
		SessionUserCount = 1,
		IsInProgress = 2,
		CancelPresentationRequest = 4,
		MuteIsSelected = 8
	}
}
