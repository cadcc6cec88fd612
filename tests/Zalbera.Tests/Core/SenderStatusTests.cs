/*
 * Drives a ZalbeRaSender subclass whose tasks only set status properties, and checks which change
 * and milestone events the base class raises and in what order. Every handler writes into one list
 * guarded by its own monitor. EventsThrough runs an operation, then waits on that monitor until a
 * named event or an error arrives, and hands back only what came after the call. Operations need
 * Initialize first, so each test that plays goes through LoginAndPlay.
 */
namespace Zalbera.Tests.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using Crestron.Zalbera.Sender;
	using Xunit;

	public class SenderStatusTests
	{
		/// <summary>
		/// Longest wait for any single expected event or callback.
		/// </summary>
		private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

		/// <summary>
		/// A sender whose tasks only report statuses, the way the Quasavia sender names them.
		/// </summary>
		private class StatusSender : ZalbeRaSender
		{
			public StatusSender() : base("test", null) { }

			/// <summary>
			/// The base class is expected to turn this status into the Loaded event.
			/// </summary>
			protected override void InitializeTask() { ServiceStatus = ServiceStatus.Loaded; }
			protected override IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
			{
				LoginStatus = LoginStatus.Logging;
				LoginStatus = LoginStatus.Logged;
				// The login callbacks here ignore the endpoint, so null is enough.
				return null;
			}
			protected override void PlayTask()
			{
				StreamingStatus = StreamingStatus.Starting;
				StreamingStatus = StreamingStatus.Playing;
				StreamingStatus = StreamingStatus.Starting;    // a late progress report
			}
			protected override void DisconnectTask() { ConnectionStatus = ConnectionStatus.None; }

			/// <summary>
			/// The tests here never start these tasks.
			/// </summary>
			protected override void ReInitializeTask() { throw new NotImplementedException(); }
			protected override void CloseTask() { throw new NotImplementedException(); }
			protected override IZalbeRaReceiverEndpoint QueryTask(string address) { throw new NotImplementedException(); }
			protected override IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask(TimeSpan scanTime, int retries) { throw new NotImplementedException(); }
			protected override IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode) { throw new NotImplementedException(); }
			protected override void PauseTask() { throw new NotImplementedException(); }
			protected override void StopTask() { throw new NotImplementedException(); }
			protected override void StartAudioTask() { throw new NotImplementedException(); }
			protected override void StopAudioTask() { throw new NotImplementedException(); }
			protected override void EnableLoggingTask(string path) { throw new NotImplementedException(); }
			protected override void DisableLoggingTask() { throw new NotImplementedException(); }
			protected override void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer) { throw new NotImplementedException(); }
			protected override bool UpdateUsername(string old, string @new) { return false; }
			protected override bool UpdateScreenPosition(ScreenPosition old, ScreenPosition @new) { return false; }
			protected override bool UpdateLatency(Latency old, Latency @new) { return false; }
			protected override bool UpdateVideoCodec(VideoCodec old, VideoCodec @new) { return false; }
			public override IEnumerable<VideoCodec> VideoCodecsSupported { get { return new VideoCodec[0]; } }
			protected override bool UpdateVideoMaxFps(int old, int @new) { return false; }
			protected override bool UpdateVideoMaxResolution(Size old, Size @new) { return false; }
			protected override bool UpdateVideoMaxBitrate(int old, int @new) { return false; }
			protected override bool UpdateVideoQuality(int old, int @new) { return false; }
			protected override bool UpdateVideoSource(VideoSource old, VideoSource @new) { return false; }
			protected override bool UpdateIsAudioMuted(bool old, bool @new) { return false; }
			protected override bool UpdateAudioVolume(int old, int @new) { return false; }
			protected override bool UpdateIsRemoteViewEnabled(bool old, bool @new) { return false; }
		}

		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets a fresh sender and an empty
		/// event list.
		/// </summary>
		private readonly StatusSender _sender = new StatusSender();
		private readonly List<object> _events = new List<object>();

		public SenderStatusTests()
		{
			// Recorded as values, not names: an aliased member may print under any of its names.
			_sender.ConnectionStatusChanged += (s, o, n) => Record(Tuple.Create(o, n));
			_sender.LoginStatusChanged += (s, o, n) => Record(Tuple.Create(o, n));
			_sender.StreamingStatusChanged += (s, o, n) => Record(Tuple.Create(o, n));
			_sender.Loaded += s => Record("Loaded");
			_sender.Connected += s => Record("Connected");
			_sender.Disconnected += s => Record("Disconnected");
			_sender.LoggedIn += s => Record("LoggedIn");
			_sender.LoggedOut += s => Record("LoggedOut");
			_sender.Playing += s => Record("Playing");
			_sender.Stopped += s => Record("Stopped");
		}

		/// <summary>
		/// Handlers may fire on other threads; PulseAll under the lock wakes EventsThrough so it
		/// checks the list again.
		/// </summary>
		private void Record(object e)
		{
			lock (_events) { _events.Add(e); Monitor.PulseAll(_events); }
		}

		/// <summary>
		/// The events recorded from now until (and with) the given one.
		/// </summary>
		private List<object> EventsThrough(Action<TaskCompleted<IZalbeRaSender>, TaskErrored<IZalbeRaSender>> operation, string last)
		{
			int from;
			// The start index is taken before the call, so events raised synchronously inside the
			// operation are still counted.
			lock (_events) from = _events.Count;
			ErrorCode? failed = null;
			// Success is ignored, because the named event marks the end. An error stores its code
			// and records "failed" so the wait stops early.
			operation(s => { }, (s, code, message) => { failed = code; Record("failed"); });
			lock (_events)
			{
				var deadline = DateTime.Now + Bound;
				// Monitor.Wait releases the lock while it waits. The loop checks again after each
				// pulse, and the deadline caps the whole wait at Bound. If it times out, the
				// partial list is returned and the caller's comparison fails.
				while (!_events.Skip(from).Contains(last) && !_events.Skip(from).Contains("failed") && DateTime.Now < deadline)
					Monitor.Wait(_events, Bound);
				Assert.Null(failed);
				return _events.Skip(from).ToList();
			}
		}

		private void LoginAndPlay()
		{
			// Each step waits for its closing event before the next one starts.
			EventsThrough(_sender.Initialize, "Loaded");
			// Login's completion callback takes two arguments, so it is wrapped to fit the
			// one-argument callback EventsThrough passes in.
			EventsThrough((ok, err) => _sender.Login("127.0.0.1", "user", "code", (s, e) => ok(s), err), "LoggedIn");
			EventsThrough(_sender.Play, "Playing");
		}

		[Fact]
		public void LoginReportsConnectedBeforeLoggedIn()
		{
			EventsThrough(_sender.Initialize, "Loaded");

			var events = EventsThrough((ok, err) => _sender.Login("127.0.0.1", "user", "code", (s, e) => ok(s), err), "LoggedIn");

			// LoginTask never sets ConnectionStatus, yet the base is expected to report Connected
			// between LoggingIn and LoggedIn.
			Assert.Equal(new object[]
			{
				Tuple.Create(LoginStatus.LoggedOut, LoginStatus.LoggingIn),
				Tuple.Create(ConnectionStatus.Disconnected, ConnectionStatus.Connected), "Connected",
				Tuple.Create(LoginStatus.LoggingIn, LoginStatus.LoggedIn), "LoggedIn"
			}, events);
			Assert.True(_sender.IsConnected);
		}

		[Fact]
		public void DisconnectStopsAndLogsOutBeforeItReportsDisconnected()
		{
			LoginAndPlay();

			var events = EventsThrough(_sender.Disconnect, "Disconnected");

			// DisconnectTask only sets ConnectionStatus. The base class is expected to stop
			// streaming and log out first, each with its change and event.
			Assert.Equal(new object[]
			{
				Tuple.Create(StreamingStatus.Playing, StreamingStatus.Stopped), "Stopped",
				Tuple.Create(LoginStatus.LoggedIn, LoginStatus.LoggedOut), "LoggedOut",
				Tuple.Create(ConnectionStatus.Connected, ConnectionStatus.Disconnected), "Disconnected"
			}, events);
			Assert.True(_sender.IsStopped);
			Assert.True(_sender.IsLoggedOut);
			Assert.True(_sender.IsDisconnected);
		}

		[Fact]
		public void LateProgressReportAfterASettledStatusIsDropped()
		{
			LoginAndPlay();

			// The third write in PlayTask, Starting again, must not replace Playing.
			Assert.Equal(StreamingStatus.Playing, _sender.StreamingStatus);
			// This filters the whole history from Initialize on. Exactly two streaming changes
			// means the late Starting raised neither a change nor an event.
			lock (_events)
				Assert.Equal(new object[]
				{
					Tuple.Create(StreamingStatus.Stopped, StreamingStatus.Starting),
					Tuple.Create(StreamingStatus.Starting, StreamingStatus.Playing), "Playing"
				}, _events.Where(e => e is Tuple<StreamingStatus, StreamingStatus> || Equals(e, "Playing")));
		}

		[Fact]
		public void OperationsBeforeInitializeFailAsNotInitialized()
		{
			// Initialize is never called here.
			ErrorCode? code = null;
			var done = new ManualResetEventSlim();

			_sender.Play(s => done.Set(), (s, c, m) => { code = c; done.Set(); });

			// Either callback sets done. If success came instead, code stays null and the next
			// assert fails.
			Assert.True(done.Wait(Bound));
			Assert.Equal(ErrorCode.NotInitialized, code);
		}
	}
}
