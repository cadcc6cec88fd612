namespace Zalbera.Tests.M360
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using Crestron.Zalbera.Common.Impl.Logger;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using Crestron.Zalbera.Quasavia;
	using Crestron.Zalbera.Selrono;
	using m360.net;
	using m360.net.messaging.receiver;
	using MirrorOp.Managed;
	using Newtonsoft.Json.Linq;
	using Xunit;

	/// <summary>
	/// One sender for the class: the m360 library (M360Tx) is static, one session a process, and
	/// each sender hooks its events for good.
	/// </summary>
	public sealed class SelronoSender : IDisposable
	{
		private readonly bool _created;

		public SelronoSender()
		{
			// The senders' libraries sit in the app's library folder, where the session request's
			// user agent reads the version of each registered one (PE version and timestamp). The
			// native stand-ins are ELF libraries Mono finds by name, so the managed PEs that wrap
			// them stand in those places.
			var path = LibraryInformation.LibraryPath;
			_created = !Directory.Exists(path);
			Directory.CreateDirectory(Path.Combine(path, SelronoZalbeRaSender.Folder));
			Directory.CreateDirectory(Path.Combine(path, QuasaviaZalbeRaSender.Folder));
			File.Copy(typeof(M360Tx).Assembly.Location, Path.Combine(path, SelronoZalbeRaSender.Folder, "M360TxAPI.dll"), true);
			File.Copy(typeof(ManagedMirrorOpSender).Assembly.Location, Path.Combine(path, QuasaviaZalbeRaSender.Folder, "MirrorOpSenderC.dll"), true);

			// Set by the app at start; the session request carries it in its user agent.
			SystemInfo.ThreeLetterWindowsLanguageName = "ENU";
			Sender = new SelronoZalbeRaSender(path, new SelronoProvider { Implementer = new M360TxFacade() }, Log.MessageType.None);
			Assert.Equal(ErrorCode.None, SelronoZalbeRaSenderTests.Run(Sender.Initialize));
		}

		public SelronoZalbeRaSender Sender { get; }

		public void Dispose()
		{
			SelronoZalbeRaSenderTests.Run(Sender.Close);
			if (_created)
			{
				Directory.Delete(LibraryInformation.LibraryPath, true);
			}
		}
	}

	// The m360 library is one per process, and the service and canvas tests (collection
	// "Mirroring") drive it too, through the service's own m360 sender.
	[Collection("Mirroring")]
	public class SelronoZalbeRaSenderTests : IClassFixture<SelronoSender>
	{
		private readonly SelronoZalbeRaSender _sender;

		public SelronoZalbeRaSenderTests(SelronoSender fixture)
		{
			_sender = fixture.Sender;
			// The app lists its displays (ShellViewModel); the session request carries them.
			SystemInfo.VideoSources = new[] { new SystemInfo.VideoSource { Name = "Display 1", Id = 1, IsPrimary = true, Resolution = new Size(1920, 1080), AspectRatio = new DisplayManager.AspectRatio { Width = 16, Height = 9 }, Dpi = new Size(96, 96) } };
		}

		[Fact]
		public void ASessionLogsInWithThePasscodeKeepsItsHeartbeatsFollowsTheReceiverAndDisconnects()
		{
			using (var receiver = new M360Receiver("1234") { Capabilities = (uint)(ReceiverCapabilityFlags.PasswordRequired | ReceiverCapabilityFlags.LayoutCanvasSupported) })
			{
				var heartbeat = new TaskCompletionSource<ulong>();
				_sender.ResponseTime += (s, sequence, time) => heartbeat.TrySetResult(sequence);

				var endpoint = Run<IZalbeRaReceiverEndpoint>((done, error) => _sender.Login("127.0.0.1", "presenter", "1234", done, error));
				Assert.Equal("127.0.0.1", endpoint.Address);
				// What the receiver advertised to the query: its name, a passcode and the canvas.
				Assert.Equal("receiver-1", endpoint.Hostname);
				Assert.True(endpoint.IsLoginRequired && endpoint.IsCanvasSupported && !endpoint.IsWirelessConferencingSupported);
				Assert.Equal(LoginStatus.LoggedIn, _sender.LoginStatus);
				Assert.Equal(ConnectionStatus.Connected, _sender.ConnectionStatus);

				// The sender's heartbeat went out for this session and its echo came back.
				var request = receiver.Next(m => (string)m["method"] == "session.heartbeat");
				Assert.Equal(M360Receiver.Handle, (long)request["params"]["handle"]);
				Assert.True(heartbeat.Task.Wait(TimeSpan.FromSeconds(10)), "no heartbeat answered within 10 s");
				Assert.Equal((ulong)request["params"]["sequence"], heartbeat.Task.Result);

				// The receiver's heartbeat is echoed.
				receiver.Send("{\"jsonrpc\":\"2.0\",\"id\":1001,\"method\":\"session.heartbeat\",\"params\":{\"handle\":" + M360Receiver.Handle + ",\"sequence\":7,\"payload\":\"ping\"}}");
				var echo = receiver.Next(m => (int?)m["id"] == 1001);
				Assert.Equal(JObject.Parse("{\"handle\":" + M360Receiver.Handle + ",\"sequence\":7,\"payload\":\"ping\"}"), echo["result"]);

				// The receiver's play command starts the stream and is answered with the new state.
				// (Any other sender in this process, not logged in, answers it with an error.)
				receiver.Send("{\"jsonrpc\":\"2.0\",\"id\":1003,\"method\":\"session.transport\",\"params\":{\"handle\":" + M360Receiver.Handle + ",\"command\":1}}");
				var transport = receiver.Next(m => (int?)m["id"] == 1003 && m["error"] == null);
				Assert.Equal(1, (int)transport["result"]["command"]);
				Assert.Equal(StreamingStatus.Playing, _sender.StreamingStatus);

				receiver.Closed.Reset();
				Assert.Equal(ErrorCode.None, Run(_sender.Disconnect));
				Assert.Equal(ConnectionStatus.Disconnected, _sender.ConnectionStatus);
				Assert.Equal(StreamingStatus.Stopped, _sender.StreamingStatus);
				Assert.True(receiver.Closed.Wait(TimeSpan.FromSeconds(10)), "the session stayed open");
			}
		}

		[Fact]
		public void AWrongPasscodeIsRefused()
		{
			using (var receiver = new M360Receiver("1234"))
			{
				Assert.Equal(ErrorCode.AuthorizationFailed, Run((done, error) => _sender.Login("127.0.0.1", "presenter", "4321", (s, e) => done(s), error)));
				Assert.Equal(LoginStatus.LoggedOut, _sender.LoginStatus);
				Run(_sender.Disconnect);
			}
		}

		[Fact]
		public void AReceiverThatEndsTheSessionLeavesTheSenderDisconnected()
		{
			using (var receiver = new M360Receiver("1234"))
			{
				Run((done, error) => _sender.Login("127.0.0.1", "presenter", "1234", (s, e) => done(s), error));

				var disconnected = new ManualResetEventSlim();
				Action<IZalbeRaSender, ConnectionStatus, ConnectionStatus> changed = (s, old, @new) => { if (@new == ConnectionStatus.Disconnected) disconnected.Set(); };
				_sender.ConnectionStatusChanged += changed;
				receiver.Drop();

				Assert.True(disconnected.Wait(TimeSpan.FromSeconds(10)), "the sender stayed connected");
				_sender.ConnectionStatusChanged -= changed;
				Assert.Equal(LoginStatus.LoggedOut, _sender.LoginStatus);
			}
		}

		internal static ErrorCode Run(Action<TaskCompleted<IZalbeRaSender>, TaskErrored<IZalbeRaSender>> task)
		{
			var result = new TaskCompletionSource<ErrorCode>();
			task(s => result.TrySetResult(ErrorCode.None), (s, code, message) => result.TrySetResult(code));
			Assert.True(result.Task.Wait(TimeSpan.FromSeconds(40)), "the task did not end within 40 s");
			return result.Task.Result;
		}

		private static T Run<T>(Action<TaskCompleted<IZalbeRaSender, T>, TaskErrored<IZalbeRaSender>> task)
		{
			var result = new TaskCompletionSource<T>();
			task((s, value) => result.TrySetResult(value), (s, code, message) => result.TrySetException(new Exception(code + " " + message)));
			Assert.True(result.Task.Wait(TimeSpan.FromSeconds(40)), "the task did not end within 40 s");
			return result.Task.Result;
		}
	}
}
