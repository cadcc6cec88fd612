/*
 * Carries one session state, fixed at construction through a readonly field.
 */
namespace zalbera.Events
{
	public class SessionEvent
	{
		public readonly SessionState Status;

		public SessionEvent(SessionState status)
		{
			Status = status;
		}
	}
}
