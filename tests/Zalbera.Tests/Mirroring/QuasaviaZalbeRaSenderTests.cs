/*
 * Drives QuasaviaZalbeRaSender against a MirroringReceiver on the loopback address. Each test gets
 * its own temporary library folder holding the wrapper DLL under the sender's folder name. The two
 * Run helpers turn the sender's callback-style operations into blocking results with a 10 s limit,
 * so the tests can assert on status properties and on the lines the receiver received, in order.
 * The "Mirroring" collection keeps these tests from running at the same time as others that set
 * the same process environment variables.
 */
namespace Zalbera.Tests.Mirroring
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using Crestron.Zalbera.Quasavia;
	using MirrorOp.Managed;
	using Xunit;

	[Collection("Mirroring")]
	public class QuasaviaZalbeRaSenderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh random folder, and
		/// Dispose deletes it.
		/// </summary>
		private readonly string _path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly QuasaviaZalbeRaSender _sender;

		public QuasaviaZalbeRaSenderTests()
		{
			// The sender reads version and PE timestamp of <path>/mirrorop/MirrorOpSenderC.dll. The
			// native stand-in is an ELF library that Mono finds by name, so the PE that ships beside
			// the native library, its managed wrapper, stands in that place.
			Directory.CreateDirectory(Path.Combine(_path, QuasaviaZalbeRaSender.Folder));
			// No overwrite flag is given; this works because the folder was just created.
			File.Copy(typeof(ManagedMirrorOpSender).Assembly.Location, Path.Combine(_path, QuasaviaZalbeRaSender.Folder, "MirrorOpSenderC.dll"));
			_sender = new QuasaviaZalbeRaSender(_path);
		}

		public void Dispose()
		{
			Directory.Delete(_path, true);
		}

		[Fact]
		public void PresentsOnADiscoveredReceiverFromLoginToDisconnect()
		{
			using (var receiver = new MirroringReceiver("1234"))
			{
				// Initialize has to succeed before discovery or login.
				Assert.Equal(ErrorCode.None, Run(_sender.Initialize));

				// Assert.Single fails unless exactly one receiver answers, the one named by
				// MIRROROP_RECEIVERS; "receiver-1" is the hostname from its QUERY reply.
				var endpoint = Assert.Single(Run<IEnumerable<IZalbeRaReceiverEndpoint>>((done, error) => _sender.Discover(TimeSpan.FromSeconds(1), 1, done, error)));
				Assert.Equal("receiver-1 127.0.0.1 Quasavia, Inc. AM-101", string.Join(" ", endpoint.Hostname, endpoint.Address, endpoint.Vendor, endpoint.Product));

				// Login reports success with the same endpoint object it was given.
				Assert.Same(endpoint, Run<IZalbeRaReceiverEndpoint>((done, error) => _sender.Login(endpoint, "presenter", "1234", done, error)));
				Assert.Equal(LoginStatus.LoggedIn, _sender.LoginStatus);

				Assert.Equal(ErrorCode.None, Run(_sender.Play));
				Assert.Equal(StreamingStatus.Playing, _sender.StreamingStatus);
				// Muting ends with audio projection off on the device (the native sender, whose log tells what it was given).
				Run((done, error) => _sender.EnableLogging(_path, done, error));
				// Logging is switched on first so that the log file exists. The mute callbacks
				// have their own signatures, so they are adapted to the ones Run expects.
				Assert.Equal(ErrorCode.None, Run((done, error) => _sender.SetIsAudioMuted(true, (s, o, n) => done(s), (s, c, m, v) => error(s, c, m))));
				// Only the last line that mentions audio capture counts, and it must end in 0.
				Assert.EndsWith("audio capture 0", File.ReadLines(Path.Combine(_path, QuasaviaZalbeRaSender.Folder + ".log")).Last(l => l.Contains("audio capture")));
				Assert.Equal(ErrorCode.None, Run(_sender.Pause));
				Assert.Equal(StreamingStatus.Paused, _sender.StreamingStatus);
				Assert.Equal(ErrorCode.None, Run(_sender.Stop));
				Assert.Equal(StreamingStatus.Stopped, _sender.StreamingStatus);
				Assert.Equal(ErrorCode.None, Run(_sender.Disconnect));
				Assert.Equal(ConnectionStatus.Disconnected, _sender.ConnectionStatus);

				// This is the full wire sequence: the discovery QUERY, the login and its QUERY,
				// two VIEWs, then START, PAUSE, STOP and LOGOUT. Muting adds no line.
				Assert.Equal(new[] { "QUERY", "LOGIN\tpresenter\t1234", "QUERY", "VIEW", "VIEW", "START\t128", "PAUSE", "STOP", "LOGOUT" }, receiver.Received.ToArray());
			}
		}

		[Fact]
		public void ALoginTheReceiverRefusesFailsAsLoginRejectedAndEndsLoggedOut()
		{
			using (var receiver = new MirroringReceiver("1234"))
			{
				Run(_sender.Initialize);

				// The receiver compares the third field to its code, so "0000" gets the ERR reply,
				// which surfaces here as LoginRejected.
				Assert.Equal(ErrorCode.LoginRejected, Run((done, error) => _sender.Login("127.0.0.1", "presenter", "0000", (s, e) => done(s), error)));
				Assert.Equal(LoginStatus.LoggedOut, _sender.LoginStatus);
				Assert.Equal(ConnectionStatus.Disconnected, _sender.ConnectionStatus);
			}
		}

		[Fact]
		public void AStopFromTheReceiverEndsTheStream()
		{
			using (var receiver = new MirroringReceiver("1234"))
			{
				Run(_sender.Initialize);
				Run((done, error) => _sender.Login("127.0.0.1", "presenter", "1234", (s, e) => done(s), error));
				Run(_sender.Play);

				var stopped = new ManualResetEventSlim();
				_sender.StreamingStatusChanged += (s, old, @new) => { if (@new == StreamingStatus.Stopped) stopped.Set(); };
				// Push writes on the connection of the last LOGIN, so this needs the login above.
				receiver.Push("STOPPED\t128");

				Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)));
				// The stream stops, but the session stays connected.
				Assert.Equal(ConnectionStatus.Connected, _sender.ConnectionStatus);
			}
		}

		[Fact]
		public void PlayTakesTheFirstQuarterTheReceiverLeavesFree()
		{
			// The VIEW reply carries these bits, and the sender reports them as screen positions;
			// with upper left and lower right taken, play starts in the upper right.
			using (var receiver = new MirroringReceiver("1234") { Occupied = (int)(QuadView.UpperLeft | QuadView.LowerRight) })
			{
				Run(_sender.Initialize);
				Run((done, error) => _sender.Login("127.0.0.1", "presenter", "1234", (s, e) => done(s), error));

				Assert.Equal(ScreenPosition.UpperLeft | ScreenPosition.LowerRight, _sender.OccupiedScreenPosition);
				Assert.Equal(ErrorCode.None, Run(_sender.Play));
				Assert.Contains("START\t" + (int)QuadView.UpperRight, receiver.Received);
			}
		}

		/// <summary>
		/// Completion maps to ErrorCode.None and failure to its code. TrySetResult ignores any
		/// later callback. A task that never calls back fails the test after 10 s.
		/// </summary>
		private static ErrorCode Run(Action<TaskCompleted<IZalbeRaSender>, TaskErrored<IZalbeRaSender>> task)
		{
			var result = new TaskCompletionSource<ErrorCode>();
			task(s => result.TrySetResult(ErrorCode.None), (s, code, message) => result.TrySetResult(code));
			Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "the task did not end within 10 s");
			return result.Task.Result;
		}

		/// <summary>
		/// A failure becomes an exception, so reading Result rethrows it wrapped in an
		/// AggregateException.
		/// </summary>
		private static T Run<T>(Action<TaskCompleted<IZalbeRaSender, T>, TaskErrored<IZalbeRaSender>> task)
		{
			var result = new TaskCompletionSource<T>();
			task((s, value) => result.TrySetResult(value), (s, code, message) => result.TrySetException(new Exception(code + " " + message)));
			Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "the task did not end within 10 s");
			return result.Task.Result;
		}
	}
}
