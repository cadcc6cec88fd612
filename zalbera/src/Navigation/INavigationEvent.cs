namespace zalbera.Navigation
{
	/// <summary>
	/// An event that tells the shell where to navigate.
	/// </summary>
	public interface INavigationEvent
	{
		NavigationType NavigationType { get; }
	}
}
