namespace zalbera.Events
{
	/// <summary>
	/// Presentation and conferencing states a SessionEvent carries.
	/// </summary>
	public enum SessionState
	{
		PresentationStopped,
		PresentationPaused,
		PresentationStarting,
		PresentationPlaying,
		ConferencingAcquiring,
		ConferencingInUse,
		ConferencingReleasing,
		ConferencingReleased
	}
}
