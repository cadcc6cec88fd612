namespace zalbera.Events
{
	/// <summary>
	/// The sender action a SenderEvent reports or requests.
	/// </summary>
	public enum SenderActionType
	{
		Invalid,
		Discovering,
		FinishedDiscovering,
		FinishedOpening,
		InMenuAction,
		Disconnect,
		DisconnectNoDiscovery,
		Play,
		Playing,
		PlayComplete,
		PlayFailed,
		Pause,
		Stop
	}
}
