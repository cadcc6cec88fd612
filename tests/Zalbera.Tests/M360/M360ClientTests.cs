namespace Zalbera.Tests.M360
{
	using System;
	using System.Collections.Concurrent;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using m360.net.client;
	using m360.net.ipc.commands;
	using m360.net.ipc.settings;
	using m360.net.ipc.status;
	using m360.net.settings;
	using Xunit;

	/// <summary>
	/// The test presenter (m360.net.client): its client wired as its App wires it, given what the app's
	/// presenters tool sends (PresenterToolViewModel), against the m360 receiver stand-in. The login
	/// names the app's sender libraries, which the fixture puts in place.
	/// </summary>
	[Collection("Mirroring")]
	public class M360ClientTests : IClassFixture<SelronoSender>
	{
		[Fact]
		public void ThePresenterLogsInAndReportsEachPlayAndStop()
		{
			var settings = new BehaviorSubject<ClientSettings>(ClientSettings.Default);
			var commands = new Subject<ClientCommand>();
			// Distinct drops repeated settings. Scan builds each message from the previous
			// message's To plus the new settings, and Multicast through a BehaviorSubject gives
			// late subscribers the latest message.
			var messages = settings.Distinct()
				.Scan(ClientSettingsMessage.Default, (current, @new) => new ClientSettingsMessage(current.To, @new))
				.Multicast(new BehaviorSubject<ClientSettingsMessage>(ClientSettingsMessage.Default));
			// Nothing flows to subscribers until Connect.
			messages.Connect();
			var statuses = new BlockingCollection<ClientStatus>();

			using (var receiver = new M360Receiver("1234"))
			using (var client = new M360Client(messages, commands))
			{
				// Initialize is sent on every status that is both loaded and closed, not only the
				// first.
				client.StatusUpdate.Where(x => x.To.IsLoaded && x.To.IsClosed).Subscribe(x => commands.OnNext(new InitializeClientCommand()));
				client.StatusUpdate.Where(x => x.To.IsInitialized).Subscribe(x => statuses.Add(x.To));
				Next(statuses, s => !s.IsConnected);

				settings.OnNext(new ClientSettings("presenter", "00107f000001|1", 640, 360, 4, 2000, 0xff0000));
				commands.OnNext(new ConnectClientCommand("127.0.0.1", "1234"));
				// The passcode matches the one the receiver was built with, so its challenge check
				// passes.
				commands.OnNext(new LoginClientCommand("1234", "presenter", BuildSystem.Version, SystemInfo.ToSerial()));
				Next(statuses, s => s.IsConnected && s.IsLoggedIn);

				commands.OnNext(new StartClientCommand("127.0.0.1", "1234"));
				Next(statuses, s => s.Streaming == StreamingStatus.Playing);
				commands.OnNext(new StopClientCommand());
				Next(statuses, s => s.Streaming == StreamingStatus.Stopped);
				commands.OnNext(new StartClientCommand("127.0.0.1", "1234"));
				Next(statuses, s => s.Streaming == StreamingStatus.Playing);
			}
		}

		/// <summary>
		/// Discards statuses that do not match. Each take waits up to 40 s on its own, so the limit
		/// resets whenever a status arrives, and the test fails only when a single wait runs out.
		/// </summary>
		private static void Next(BlockingCollection<ClientStatus> statuses, Func<ClientStatus, bool> match)
		{
			ClientStatus status;
			while (statuses.TryTake(out status, TimeSpan.FromSeconds(40)))
			{
				if (match(status))
				{
					return;
				}
			}
			Assert.Fail("no such status within 40 s");
		}
	}
}
