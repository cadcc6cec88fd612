/*
 * Tests WCManager against GrantingReceiver, a receiver that completes every request at once with
 * default results. Report builds a new manager, registers it, waits for the Register event and
 * then raises one status report. It returns the last conference state and device list the manager
 * announced by the time Report returns. The host conference scenario runs through HostScenarios in
 * an AppDomain of its own.
 */
namespace Zalbera.Tests.Peripheral
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Crestron.Zalbera.Common.Impl.Canvas;
	using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
	using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Common.Interfaces.Peripheral;
	using Crestron.Zalbera.Peripheral.Public;
	using Xunit;

	/// <summary>
	/// WCManager registered with a receiver that grants every request; the tests push status
	/// reports and read what the manager makes of them.
	/// </summary>
	[Collection("PeripheralHost")]
	public class WCManagerTests
	{
		/// <summary>
		/// A valid audio format that several tests share.
		/// </summary>
		private static readonly PeripheralAudioFormat Audio = new PeripheralAudioFormat { Channels = 2, Format = "S16LE", SampleRate = 48000 };

		[Fact]
		public void ManagerRunsTheApplicationsConferenceOnTheHost()
		{
			// Runs the full host sequence in the separate AppDomain.
			HostScenarios.InOwnDomain(scenarios => scenarios.ConferenceThroughTheManager());
		}

		[Fact]
		public async Task DeviceCountsAsAudioOrVideoOnlyWithAValidFormat()
		{
			// With Height 0 the video format is invalid, so the video device gives no HasVideo.
			// The HID device sets HasHID but is left out of the device list.
			var status = Status(new[] { Audio }, new[] { new PeripheralVideoFormat { Fps = 30, Height = 0, Width = 1280 } },
				Device("audio", "Mic", "1"), Device("video", "Cam", "2"), Device("hid", "Touch", "3"));

			var (state, devices) = await Report(status);

			Assert.True(state.HasAudio);
			Assert.False(state.HasVideo);
			Assert.True(state.HasHID);
			Assert.True(state.WCIsAvailable);
			Assert.Equal(new[] { "1", "2" }, devices.Select(d => d.ProductID));
		}

		[Fact]
		public async Task DuplicateIsFoundByItsHashWhateverItsProductId()
		{
			// Devices 1 and 2 differ only in ProductID, so 2 is dropped as a duplicate. Device 3
			// also differs in type and is kept. The video formats are null here.
			var status = Status(new[] { Audio }, null,
				Device("audio", "Mic", "1"), Device("audio", "Mic", "2"), Device("audiovideo", "Mic", "3"));

			var (state, devices) = await Report(status);

			Assert.Equal(new[] { "1", "3" }, devices.Select(d => d.ProductID));
		}

		[Fact]
		public void DeviceStartBeforeTheHostStartsIsRefusedUnderItsId()
		{
			var manager = new WCManager();
			var refused = new TaskCompletionSource<int>();
			// A success maps to -1 so that it fails the comparison below; a refusal yields its
			// msgId.
			manager.Event_Peripherals += (op, msgId, peripherals, errors) => refused.TrySetResult(errors == null ? -1 : msgId);

			// The host was never started, so this device start must be refused under the id
			// returned here.
			int start = manager.PeripheralOperation(null, PeripheralOp.Start2);

			Assert.True(refused.Task.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal(start, refused.Task.Result);
		}

		private static PeripheralConferenceDevice Device(string type, string productName, string productId)
		{
			// Every device has the same VendorID and UUID, so devices differ only in type, name
			// and product ID.
			return new PeripheralConferenceDevice { DType = type, ProductName = productName, ProductID = productId, VendorID = "v1", UUID = "d1" };
		}

		private static PeripheralStatusChangedEventArgs Status(PeripheralAudioFormat[] audio, PeripheralVideoFormat[] video, params PeripheralConferenceDevice[] devices)
		{
			return new PeripheralStatusChangedEventArgs
			{
				conferencingStatus = new PeripheralConferenceStatus { State = "Available", ClientConnected = true, User = new PeripheralConferenceUser { UUID = "u1" } },
				devices = devices.ToList(),
				audioFormats = audio?.ToList(),
				videoFormats = video?.ToList()
			};
		}

		private static async Task<(LastConferenceState, List<PeripheralConferenceDevice>)> Report(PeripheralStatusChangedEventArgs status)
		{
			var manager = new WCManager();
			var receiver = new GrantingReceiver();
			var registered = new TaskCompletionSource<PeripheralOp>();
			LastConferenceState state = null;
			List<PeripheralConferenceDevice> devices = null;
			// Any error maps to UnexpectedError, so a failed registration fails the Register check
			// instead of passing.
			manager.Event_Peripherals += (op, msgId, peripherals, errors) => registered.TrySetResult(errors == null ? op : PeripheralOp.UnexpectedError);
			manager.Event_PeripheralDevices += peripherals => devices = peripherals.ToList();
			manager.Event_ConferencingStatus += s => state = s;

			manager.ConnectToAMDevice(receiver, "user");
			// Same checks that registration finished before the 10 s delay did.
			Assert.Same(registered.Task, await Task.WhenAny(registered.Task, Task.Delay(TimeSpan.FromSeconds(10))));
			Assert.Equal(PeripheralOp.Register, registered.Task.Result);

			receiver.Report(status);
			// The values are read right after the report, so only what the manager raised during
			// Report counts.
			return (state, devices);
		}
	}

	/// <summary>
	/// A receiver that grants every peripheral request, with the stream at an rtsp address on
	/// 127.0.0.1 unless told another, and passes on the status reports it is given.
	/// </summary>
	internal class GrantingReceiver : ICanvasServicePeripheralExt
	{
		/// <summary>
		/// Report raises this; with no handler attached, nothing happens.
		/// </summary>
		public event Action<PeripheralStatusChangedEventArgs> PeripheralStatusChanged;

		public string Url { get; set; } = "rtsp://127.0.0.1:8554/wc";

		public void Report(PeripheralStatusChangedEventArgs status) => PeripheralStatusChanged?.Invoke(status);

		/// <summary>
		/// Each request completes at once on the calling thread; msgID is ignored and onError is
		/// never called.
		/// </summary>
		public void Peripheral_Register(int msgID, string userName, TaskCompleted<object, CanvasPeripheralRegisterInfo> onComplete, TaskErrored<object> onError) => onComplete(this, new CanvasPeripheralRegisterInfo());
		public void Peripheral_UnRegister(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError) => onComplete(this, new PeripheralTransactionResult());
		public void Peripheral_HIDConnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError) => onComplete(this, new PeripheralTransactionResult());
		public void Peripheral_HIDDisconnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError) => onComplete(this, new PeripheralTransactionResult());
		/// <summary>
		/// The acquire hands back Url; with an http address the host's stream connect fails, which
		/// the conference scenario uses to get a refused acquire.
		/// </summary>
		public void Peripheral_AcquireDevices(int msgID, TaskCompleted<object, CanvasPeripheralConnectResult> onComplete, TaskErrored<object> onError) => onComplete(this, new CanvasPeripheralConnectResult { URL = Url });
		public void Peripheral_ReleaseDevices(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError) => onComplete(this, new PeripheralTransactionResult());
	}
}
