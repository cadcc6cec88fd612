/*
 * Runs the service end to end through the loopback fixture. The Mirroring collection keeps these
 * tests from running alongside others in that collection, since they share the singleton service.
 */
namespace Zalbera.Tests.Service
{
	using System.Linq;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Service;
	using Xunit;

	[Collection("Mirroring")]
	public class ZalbeRaServiceTests
	{
		[Fact]
		public void InitializeCreatesTheSendersAndTheOneThatAnsweredLogsInAndPlays()
		{
			using (var loopback = new ZalbeRaLoopback())
			{
				var service = ZalbeRaService.Instance;

				var endpoint = loopback.LogIn();
				ZalbeRaLoopback.Run<ZalbeRaService>((done, error) => service.Play(s => done(s, s), error));

				Assert.Equal(ServiceStatus.Loaded, service.ServiceStatus);
				// Both senders are present in this order, even though only one answered.
				Assert.Equal(new[] { "selrono", "quasavia" }, service.Senders.Select(s => s.Name));
				Assert.Same(endpoint.Service, service.Active);
				Assert.Equal("quasavia", service.Active.Name);
				Assert.True(service.IsPlaying);
				// The receiver saw a tab-separated login line carrying the passcode.
				Assert.Contains("LOGIN\tpresenter\t" + ZalbeRaLoopback.Passcode, loopback.Receiver.Received);
				Assert.Contains(loopback.Receiver.Received, line => line.StartsWith("START"));
			}
		}

		[Fact]
		public void ReInitializeReplacesTheSendersInsteadOfAddingMore()
		{
			using (var loopback = new ZalbeRaLoopback())
			{
				var service = ZalbeRaService.Instance;
				loopback.LogIn();

				// As the shell does when a sender has to restart.
				ZalbeRaLoopback.Run<ZalbeRaService>((done, error) => service.ReInitialize(ZalbeRaLoopback.LibraryPath.Value, s => done(s, s), error));

				Assert.Equal(ServiceStatus.Loaded, service.ServiceStatus);
				// After ReInitialize there are still exactly two senders, not four.
				Assert.Equal(new[] { "selrono", "quasavia" }, service.Senders.Select(s => s.Name));
			}
		}
	}
}
