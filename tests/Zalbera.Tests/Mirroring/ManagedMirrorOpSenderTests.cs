/*
 * Checks ManagedMirrorOpSender on its own: settings out of range are clamped, and transport calls
 * made in the wrong state fail locally, as the lines a MirroringReceiver logged show.
 */
namespace Zalbera.Tests.Mirroring
{
	using MirrorOp.Managed;
	using Xunit;

	[Collection("Mirroring")]
	public class ManagedMirrorOpSenderTests
	{
		[Fact]
		public void SettingsOutOfRangeAreClampedBeforeTheyReachTheLibrary()
		{
			using (var sender = ManagedMirrorOpSender.Create())
			{
				int fps = 0, quality = 0;
				sender.MaxFpsChanged  += (s, old, @new) => fps = @new;
				sender.QualityChanged += (s, old, @new) => quality = @new;

				// The events report what was applied: 60 comes back as 30, and 0 comes back as 1.
				sender.MaxFps  = 60;
				sender.Quality = 0;

				Assert.Equal(30, fps);
				Assert.Equal(1, quality);
			}
		}

		[Fact]
		public void TransportCallsOutOfStateReturnMinusOneWithoutReachingTheReceiver()
		{
			using (var receiver = new MirroringReceiver("1234"))
			using (var sender = ManagedMirrorOpSender.Create())
			{
				sender.Initialize();

				// Before any login, Start returns -1 and still leaves ErrorCode at 0.
				Assert.Equal(-1, sender.Start(QuadView.Fullscreen));
				Assert.Equal(0, sender.ErrorCode);

				Assert.Equal(0, sender.Login("127.0.0.1", "presenter", "1234"));
				Assert.Equal(-1, sender.Pause());
				Assert.Equal(-1, sender.Stop());
				sender.Logout();

				Assert.Equal(PlayingState.Stopped, sender.State);
				// Only the login, its query and the logout reach the receiver; no PAUSE or STOP
				// line does.
				Assert.Equal("LOGIN\tpresenter\t1234", receiver.Next());
				Assert.Equal("QUERY", receiver.Next());
				Assert.Equal("LOGOUT", receiver.Next());
			}
		}
	}
}
