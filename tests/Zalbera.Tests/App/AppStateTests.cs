namespace Zalbera.Tests.App
{
	using zalbera.app;
	using Xunit;

	public class AppStateTests
	{
		[Fact]
		public void WithoutAConnectionPresentationAndConferencingAreReset()
		{
			var state = new AppState(AppConnectionState.Disconnected, AppPresentationState.Presenting,
				AppConferencingState.InUse, AppConferencingSetupState.Complete);

			Assert.Equal(AppConnectionState.Disconnected, state.Connection);
			Assert.Equal(AppPresentationState.Stopped, state.Presentation);
			Assert.Equal(AppConferencingState.Released, state.Conferencing);
			Assert.Equal(AppConferencingSetupState.Idle, state.ConferencingSetupState);
		}

		[Fact]
		public void WhileConnectedEveryStateIsKept()
		{
			var state = new AppState(AppConnectionState.Connected, AppPresentationState.Paused,
				AppConferencingState.Acquiring, AppConferencingSetupState.TimedOut);

			Assert.Equal(AppConnectionState.Connected, state.Connection);
			Assert.Equal(AppPresentationState.Paused, state.Presentation);
			Assert.Equal(AppConferencingState.Acquiring, state.Conferencing);
			Assert.Equal(AppConferencingSetupState.TimedOut, state.ConferencingSetupState);
		}
	}
}
