namespace zalbera.Navigation
{
	/// <summary>
	/// Navigation targets and requests handled by the shell and the conducted screens.
	/// </summary>
	public enum NavigationType
	{
		Present,
		Back,
		BackAndDisconnect,
		BackRequested,
		BackButtonVisible,
		BackButtonHidden,
		ConnectFromSplash,
		SplashDelegation,
		TermsOfUse,
		Privacy,
		Dock,

		// Names ConductedViewModelBase publishes for the two above
		BackVisible = BackButtonVisible,
		BackInvisible = BackButtonHidden
	}
}
