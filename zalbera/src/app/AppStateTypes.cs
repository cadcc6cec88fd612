namespace zalbera.app
{
	/// <summary>
	/// The states an AppState snapshot holds.
	/// </summary>
	public enum AppConnectionState
	{
		Disconnected,
		Connected
	}

	public enum AppPresentationState
	{
		Stopped,
		Starting,
		Presenting,
		Paused
	}

	public enum AppConferencingState
	{
		Released,
		Acquiring,
		InUse,
		Releasing
	}

	public enum AppConferencingSetupState
	{
		Idle,
		NotStarted,
		Starting,
		Complete,
		TimedOut
	}
}
