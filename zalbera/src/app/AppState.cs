/*
 * Snapshot of connection, presentation, conferencing and setup states; its fields cannot change
 * after construction.
 */
namespace zalbera.app
{
	public class AppState
	{
		public readonly AppConnectionState  Connection;
		public readonly AppPresentationState Presentation;
		public readonly AppConferencingState  Conferencing;
		public readonly AppConferencingSetupState  ConferencingSetupState;

		public AppState(AppConnectionState  connection = AppConnectionState.Disconnected,
			AppPresentationState presentation = AppPresentationState.Stopped,
			AppConferencingState  conferencing = AppConferencingState.Released,
			AppConferencingSetupState  conferencingSetupState = AppConferencingSetupState.Idle)
		{
			// Unless connection is Connected, the other three arguments are ignored and replaced
			// with Stopped, Released and Idle, so a snapshot that is not connected never shows an
			// active presentation or conference.
			var connected = connection == AppConnectionState.Connected;
			Connection = connection;
			Presentation = connected ? presentation : AppPresentationState.Stopped;
			Conferencing = connected ? conferencing : AppConferencingState.Released;
			ConferencingSetupState = connected ? conferencingSetupState : AppConferencingSetupState.Idle;
		}
	}
}
