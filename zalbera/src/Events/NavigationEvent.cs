/*
 * Wraps one navigation type, fixed at construction, for delivery as an INavigationEvent.
 */
using zalbera.Navigation;

namespace zalbera.Events
{
    public class NavigationEvent : INavigationEvent
    {
		public NavigationType NavigationType { get; }

		public NavigationEvent(NavigationType navigationType)
		{
			NavigationType = navigationType;
		}
	}
}
