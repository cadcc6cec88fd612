/*
 * Holds canvas status values, and EventType records as bit flags which of them were set, so a
 * receiver can tell values that were assigned from values left at their defaults.
 */
namespace zalbera.Events
{
	public class CanvasStatusEvent
	{
		public CanvasStatusEventType EventType { get; set; }
		private int _sessionUserCount = 0;
		private bool _isInProgress = false;
		private bool _cancelPresentationRequest = false;
		private bool _muteIsSelected = false;

		public int SessionUserCount
		{
			get => _sessionUserCount;

			set
			{
				_sessionUserCount = value;
				// Flags only accumulate: each setter ORs in its bit, even when the value stays the
				// same, and nothing here clears a bit once it is set.
				EventType |= CanvasStatusEventType.SessionUserCount;
			}
		}

		public bool IsInProgress
		{
			get => _isInProgress;
			set
			{
				_isInProgress = value;
				EventType |= CanvasStatusEventType.IsInProgress;
			}
		}

		public bool CancelPresentationRequest
		{
			get => _cancelPresentationRequest;
			set
			{
				_cancelPresentationRequest = value;
				EventType |= CanvasStatusEventType.CancelPresentationRequest;
			}
		}

		public bool MuteIsSelected
		{
			get => _muteIsSelected;
			set
			{
				_muteIsSelected = value;
				EventType |= CanvasStatusEventType.MuteIsSelected;
			}
		}
	}
}
