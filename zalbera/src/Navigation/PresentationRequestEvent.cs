/*
 * Navigation event requesting a presentation, carrying host, address, code and login flag; its
 * type is always Present.
 */
namespace zalbera.Navigation
{
	public class PresentationRequestEvent : INavigationEvent
	{
		public NavigationType NavigationType => NavigationType.Present;
		public string HostName { get; set; }
		public string Address { get; set; }
		public string Code { get; set; }
		public bool LoginRequired { get; set; }
	}
}
