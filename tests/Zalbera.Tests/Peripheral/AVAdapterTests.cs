namespace Zalbera.Tests.Peripheral
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
	using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
	using Crestron.Zalbera.Common.Interfaces.Peripheral;
	using Crestron.Zalbera.Peripheral.AVAdapter;
	using Crestron.Zalbera.Peripheral.Public;
	using Xunit;

	/// <summary>
	/// The real AV adapter starts the real peripheral host beside it (under Mono, with the native
	/// stand-ins) and talks to it over WCF on 127.0.0.1 (App.config). One host at a time, so these
	/// run one after the other.
	/// </summary>
	[Collection("PeripheralHost")]
	public class AVAdapterTests
	{
		[Fact]
		public void AdapterRestartsAHostThatDies()
		{
			HostScenarios.InOwnDomain(scenarios => scenarios.RestartAHostThatDies());
		}
	}

	/// <summary>
	/// Each scenario throws, naming the step, at the first step that fails.
	/// </summary>
	internal class HostScenarios : MarshalByRefObject
	{
		// The host's net.tcp port (App.config).
		private const int HostPort = 48733;

		private const int AnyId = 0;

		/// <summary>
		/// Mono's WCF finds the client contract the config names by looking through the loaded
		/// assemblies in load order, and fails on one whose types don't load here (those built on
		/// WPF, which this test assembly references). So the scenarios run in an AppDomain of their
		/// own, where the adapter's assembly is loaded first. It is never unloaded: Mono aborts when
		/// a domain goes while WCF threads of its clients still run.
		/// </summary>
		private static readonly Lazy<HostScenarios> OwnDomain = new Lazy<HostScenarios>(() =>
		{
			AppDomain domain = AppDomain.CreateDomain("PeripheralHost", null, AppDomain.CurrentDomain.SetupInformation);
			domain.Load(typeof(AVAdapter).Assembly.GetName());
			return (HostScenarios)domain.CreateInstanceAndUnwrap(typeof(HostScenarios).Assembly.FullName, typeof(HostScenarios).FullName);
		});

		public static void InOwnDomain(Action<HostScenarios> run)
		{
			run(OwnDomain.Value);
		}

		public override object InitializeLifetimeService()
		{
			// Lives as long as the test run, not a lease.
			return null;
		}

		public void RestartAHostThatDies()
		{
			var adapter = new AVAdapter();
			var restarted = new TaskCompletionSource<bool>();
			adapter.Event_ForcedPeripheralHostRestart_Stop += successful => restarted.TrySetResult(successful);
			try
			{
				Step("initialize", adapter.Initialize().Result);

				Host(adapter).Kill();

				Step("restart", restarted.Task.Wait(TimeSpan.FromSeconds(30)) && restarted.Task.Result);
				Step("new host listens", WaitFor(HostListens, TimeSpan.FromSeconds(20)));
				// The new host answers once the restart sequence has ended.
				Thread.Sleep(500);
				Step("plug on the new host", adapter.PlugAvDrivers(null, null).Result);
			}
			finally
			{
				adapter.StopGStream();
			}
		}

		/// <summary>
		/// The application's sequence (its own names of the operations): start the host, register,
		/// plug, an acquire whose stream fails to connect, acquire, start, stop, release, stop the host.
		/// </summary>
		public void ConferenceThroughTheManager()
		{
			var manager = new WCManager();
			var receiver = new GrantingReceiver();
			var events = new BlockingCollection<KeyValuePair<int, string>>();
			manager.Event_Peripherals += (op, msgId, peripherals, errors) => events.Add(new KeyValuePair<int, string>(msgId, errors == null ? op.ToString("d") : string.Join(", ", errors)));
			manager.UpdateCommState(true);
			bool stopped = false;
			try
			{
				Expect(events, PeripheralOp.StartGStreamer, manager.PeripheralOperation(PeripheralOp.PeripheralOp_Start));
				Step("host listens", WaitFor(HostListens, TimeSpan.FromSeconds(20)));
				Expect(events, PeripheralOp.Register, manager.ConnectToAMDevice(receiver, "user"));
				receiver.Report(new PeripheralStatusChangedEventArgs
				{
					conferencingStatus = new PeripheralConferenceStatus { State = "Available", ClientConnected = true, User = new PeripheralConferenceUser { UUID = "u1" } },
					devices = new List<PeripheralConferenceDevice> { new PeripheralConferenceDevice { DType = "AudioVideo", ProductName = "Bar", UUID = "d1" } },
					audioFormats = new List<PeripheralAudioFormat> { new PeripheralAudioFormat { Channels = 2, Format = "S16LE", SampleRate = 48000 } },
					videoFormats = new List<PeripheralVideoFormat> { new PeripheralVideoFormat { Fps = 30, Height = 720, Width = 1280 } }
				});
				manager.PlugAvDrivers();
				Expect(events, PeripheralOp.PlugAvDrivers, AnyId);
				// A stream address the host can't connect to: the acquire is refused under its own id.
				receiver.Url = "http://127.0.0.1:8554/wc";
				int refused = manager.PeripheralOperation(null, PeripheralOp.Start);
				Step("acquire refused", events.TryTake(out KeyValuePair<int, string> refusal, TimeSpan.FromSeconds(40)) && refusal.Key == refused && refusal.Value == "stream connect failed");
				receiver.Url = "rtsp://127.0.0.1:8554/wc";
				Expect(events, PeripheralOp.Acquire, manager.PeripheralOperation(null, PeripheralOp.Start));
				Expect(events, PeripheralOp.StartDev, manager.PeripheralOperation(null, PeripheralOp.Start2));
				Expect(events, PeripheralOp.StopDev, manager.PeripheralOperation(null, PeripheralOp.Stop));
				Expect(events, PeripheralOp.Release, manager.PeripheralOperation(null, PeripheralOp.Stop2));
				Expect(events, PeripheralOp.StopGStreamer, manager.PeripheralOperation(PeripheralOp.PeripheralOp_Stop));
				stopped = true;
			}
			finally
			{
				if (!stopped)
				{
					manager.PeripheralOperation(PeripheralOp.PeripheralOp_Stop);
				}
			}
		}

		/// <summary>
		/// Waits for the event of the operation with this id (or the next event, for an operation
		/// that doesn't return its id): a success of that operation.
		/// </summary>
		private static void Expect(BlockingCollection<KeyValuePair<int, string>> events, PeripheralOp op, int msgId)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(40);
			TimeSpan left;
			while ((left = end - DateTime.UtcNow) > TimeSpan.Zero && events.TryTake(out KeyValuePair<int, string> received, left))
			{
				if (msgId == AnyId || received.Key == msgId)
				{
					Step(op + " (" + received.Value + ")", received.Value == op.ToString("d"));
					return;
				}
			}
			Step(op + " event", false);
		}

		private static void Step(string name, bool succeeded)
		{
			if (!succeeded)
			{
				throw new InvalidOperationException(name + " failed");
			}
		}

		private static Process Host(AVAdapter adapter)
		{
			return (Process)typeof(AVAdapter).GetField("_wfcstreamer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
		}

		/// <summary>
		/// The adapter gives a starting host one second before its first call; a host that is slow
		/// to start (a cold Mono) is waited for here.
		/// </summary>
		private static bool HostListens()
		{
			using (var client = new TcpClient())
			{
				try
				{
					client.Connect("127.0.0.1", HostPort);
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}
		}

		private static bool WaitFor(Func<bool> condition, TimeSpan timeout)
		{
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed < timeout)
			{
				if (condition())
				{
					return true;
				}
				Thread.Sleep(200);
			}
			return false;
		}
	}
}
