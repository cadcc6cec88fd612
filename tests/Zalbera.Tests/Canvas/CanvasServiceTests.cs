/*
 * Drives the CanvasService and ZalbeRaCanvasController singletons against CanvasReceiverStandIn.
 * The constructor logs in through ZalbeRaLoopback, sets a single 1920x1080 primary video source
 * and starts the receiver with the loopback passcode. Dispose disconnects the canvas, waits until
 * the receiver has seen the close, stops it and restores the video sources. Connect waits for both
 * the connect callback and the first layout event. Outcome turns the complete and error callbacks
 * into one task, and SpinWaitUntil retries a condition until it holds. Tests in the Mirroring
 * collection run one at a time, which the shared singletons and the fixed port require.
 */
namespace Zalbera.Tests.Canvas
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.Windows;
	using Crestron.Zalbera.Canvas;
	using Crestron.Zalbera.Canvas.messaging.data;
	using Crestron.Zalbera.Common.Impl.Canvas;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using Crestron.Zalbera.Service;
	using Xunit;
	using Zalbera.Tests.Service;

	[Collection("Mirroring")]
	public class CanvasServiceTests : IDisposable
	{
		/// <summary>
		/// A shared upper bound for the waits in these tests.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
		private readonly ZalbeRaLoopback _loopback = new ZalbeRaLoopback();
		private readonly CanvasReceiverStandIn _receiver;
		/// <summary>
		/// Saved so that Dispose can restore the machine's video sources after the constructor
		/// replaces them.
		/// </summary>
		private readonly IEnumerable<SystemInfo.VideoSource> _videoSources = SystemInfo.VideoSources;

		public CanvasServiceTests()
		{
			_loopback.LogIn();
			// The registration names the primary display's resolution.
			SystemInfo.VideoSources = new[] { new SystemInfo.VideoSource { IsPrimary = true, Resolution = new Size(1920, 1080), Dpi = new Size(96, 96) } };
			_receiver = new CanvasReceiverStandIn(ZalbeRaLoopback.Passcode);
		}

		public void Dispose()
		{
			CanvasService.Instance.DisconnectCanvas();
			// Waiting until the receiver has seen the close means the next test starts with no
			// channel still open.
			_receiver.Closed.Wait(Wait);
			_receiver.Dispose();
			_loopback.Dispose();
			SystemInfo.VideoSources = _videoSources;
		}

		private StatesChangedEventArgs Connect()
		{
			var layout = new TaskCompletionSource<StatesChangedEventArgs>();
			var connected = new TaskCompletionSource<bool>();
			// Kept in a variable so the same delegate can be removed in finally.
			Action<StatesChangedEventArgs> onLayout = args => layout.TrySetResult(args);
			CanvasService.Instance.LayoutStatesChanged += onLayout;
			try
			{
				// An error faults the task with the code and the message, so the Wait below throws
				// with that text instead of timing out silently.
				CanvasService.Instance.ConnectCanvas(ZalbeRaService.Instance, false, false, "tester", "en-US", SessionDelegationOption.DelegateAsParticipant,
					(s, code, message) => connected.TrySetException(new Exception(code + " " + message)),
					s => connected.TrySetResult(true));
				Assert.True(connected.Task.Wait(Wait), "connect");
				// The connect callback and the first layout event must both arrive; the layout
				// arguments are returned for the test to inspect.
				Assert.True(layout.Task.Wait(Wait), "layout");
				return layout.Task.Result;
			}
			finally
			{
				CanvasService.Instance.LayoutStatesChanged -= onLayout;
			}
		}

		/// <summary>
		/// The out parameters give the caller the two callbacks to pass to a service method, and
		/// the returned task completes on whichever callback runs. An error becomes an exception
		/// holding the result's text.
		/// </summary>
		private static Task<CanvasTaskResult> Outcome(out OuterTaskCompleted<CanvasTaskResult> onComplete, out OuterTaskErrored<CanvasTaskResult> onError)
		{
			var outcome = new TaskCompletionSource<CanvasTaskResult>();
			onComplete = result => outcome.TrySetResult(result);
			onError = result => outcome.TrySetException(new Exception(result.ToString()));
			return outcome.Task;
		}

		[Fact]
		public void ConnectRegistersTheUserWhoseLayoutThenArrives()
		{
			var layout = Connect();

			var register = _receiver.NextRequest("RegisterCanvasUser")["params"]["canvasUserInfo"];
			Assert.Equal(ZalbeRaLoopback.Passcode, (string)register["Passcode"]);
			// The resolution comes from the primary video source that the constructor set.
			Assert.Equal("1920,1080", (string)register["VideoResolution"]);
			// Connect passed DelegateAsParticipant, yet the registration carries AskMe.
			Assert.Equal("AskMe", (string)register["SessionDelegation"]);
			var user = Assert.Single(layout.SourceUserStates);
			// The single layout user is the service's own user, because the receiver echoes the
			// UUID from the registration.
			Assert.Equal(CanvasService.Instance.CanvasSourceUserId, user.UUID);
			Assert.Equal(CanvasReceiverStandIn.ReceiverStateId, CanvasService.Instance.CanvasUserReceiverStateId);
			Assert.True(CanvasService.Instance.IsCanvasConnected);
		}

		[Fact]
		public void PresentationCommandsCompleteWhicheverComesFirstStatusOrReply()
		{
			Connect();
			var service = CanvasService.Instance;
			OuterTaskCompleted<CanvasTaskResult> onComplete;
			OuterTaskErrored<CanvasTaskResult> onError;

			// With the reply first, the command must complete from the reply alone, with
			// CanvasStatusCode COMPLETE.
			_receiver.StatusBeforeReply = false;
			var started = Outcome(out onComplete, out onError);
			service.StartPresentation(CanvasReceiverStandIn.ReceiverStateId, service.GetNewTransactionId(CanvasReceiverStandIn.SessionId), CanvasReceiverStandIn.SessionId, onComplete, onError);
			Assert.True(started.Wait(Wait), "start");
			Assert.Equal(ZalbeRaCanvasStatusCode.COMPLETE, started.Result.CanvasStatusCode);

			// With the status event first, the outcome carries the SUCCESS code from that event.
			_receiver.StatusBeforeReply = true;
			var muted = Outcome(out onComplete, out onError);
			// Start's command guard is freed on the service's queue, right after its callback.
			Assert.True(SpinWaitUntil(() => service.TryMutePresentation(CanvasReceiverStandIn.ReceiverStateId, service.GetNewTransactionId(CanvasReceiverStandIn.SessionId), CanvasReceiverStandIn.SessionId, onComplete, onError)));
			Assert.True(muted.Wait(Wait), "mute");
			Assert.Equal(ZalbeRaStatusCode.SUCCESS, muted.Result.StatusCode);
		}

		[Fact]
		public void IncomingPresentationRequestIsAnsweredApproved()
		{
			Connect();
			var service = CanvasService.Instance;
			var request = new TaskCompletionSource<CanvasRequestEventArgs>();
			Action<CanvasRequestEventArgs> onRequest = args => request.TrySetResult(args);
			service.CanvasRequest += onRequest;
			try
			{
				// The receiver pushes a request event, and its StartPresentation type arrives as
				// RequestType.Transmit.
				_receiver.PushRequest("guest", "guest|1", "StartPresentation");
				Assert.True(request.Task.Wait(Wait), "request");
			}
			finally
			{
				service.CanvasRequest -= onRequest;
			}
			var args = request.Task.Result;
			Assert.Equal(RequestType.Transmit, args.Request.RequestType);

			OuterTaskCompleted<CanvasTaskResult> onComplete;
			OuterTaskErrored<CanvasTaskResult> onError;
			var answered = Outcome(out onComplete, out onError);
			// The answer uses the receiver state and transaction id taken from the event, so the
			// receiver sees the same guest|1 id.
			service.RespondToCanvasRequest(args.ReceiverStateId, args.Request.TransactionId, RequestStatus.Approve, onComplete, onError);
			Assert.True(answered.Wait(Wait), "answer");

			var response = _receiver.NextRequest("RespondToCanvasRequest");
			Assert.Equal("Approve", (string)response["params"]["requestStatus"]);
			Assert.Equal("guest|1", (string)response["params"]["transactionId"]);
			// The answer freed its command guard (on the service's queue, right after the callback).
			Assert.True(SpinWaitUntil(() => service.TryMutePresentation(args.ReceiverStateId, service.GetNewTransactionId(CanvasReceiverStandIn.SessionId), CanvasReceiverStandIn.SessionId, r => { }, r => { })));
		}

		[Fact]
		public void TheSessionDelegationOptionChosenReachesTheReceiver()
		{
			Connect();
			var service = CanvasService.Instance;
			OuterTaskCompleted<CanvasTaskResult> onComplete;
			OuterTaskErrored<CanvasTaskResult> onError;
			var saved = Outcome(out onComplete, out onError);

			// As the session delegation page sends the user's choice (SessionRequestsViewModel.SaveSessionDelegationDetail).
			service.UpdateSessionDelegationOption(service.CanvasUserReceiverStateId, service.GetNewTransactionId(service.CanvasUserSessionId),
				SessionDelegationOption.AutoDeny, onComplete, onError);
			Assert.True(saved.Wait(Wait), "update");

			// The update carries the chosen option's name and the receiver state id that the
			// service stored at registration.
			var update = _receiver.NextRequest("UpdateSessionDelegationOption")["params"];
			Assert.Equal("AutoDeny", (string)update["delegationOption"]);
			Assert.Equal(CanvasReceiverStandIn.ReceiverStateId, (string)update["receiverStateId"]);
		}

		[Fact]
		public void ConnectForASenderThatHasLoggedOutIsRefused()
		{
			// Logs the sender out first; a connect after that must fail with CONNECT_ERROR and
			// must not call the success callback.
			ZalbeRaLoopback.Run<ZalbeRaService>((done, error) => ZalbeRaService.Instance.Disconnect(s => done(s, s), error));
			var refused = new TaskCompletionSource<ErrorCode>();

			CanvasService.Instance.ConnectCanvas(ZalbeRaService.Instance, false, false, "tester", "en-US", SessionDelegationOption.AskMe,
				(s, code, message) => refused.TrySetResult(code),
				s => refused.TrySetException(new Exception("connected")));

			Assert.True(refused.Task.Wait(Wait));
			Assert.Equal(ErrorCode.CONNECT_ERROR, refused.Task.Result);
			// No channel was opened, so Dispose has none to wait for.
			_receiver.Closed.Set();
		}

		[Fact]
		public void DisconnectClosesTheChannel()
		{
			Connect();

			// Dispose also calls DisconnectCanvas; here the closed channel and the cleared flag
			// are checked directly.
			CanvasService.Instance.DisconnectCanvas();

			Assert.True(_receiver.Closed.Wait(Wait));
			// IsCanvasConnected can clear after the receiver sees the close, so the flag is
			// polled.
			Assert.True(SpinWaitUntil(() => !CanvasService.Instance.IsCanvasConnected));
		}

		[Fact]
		public void WrongPasscodeIsRefused()
		{
			Connect();
			var refused = new TaskCompletionSource<Tuple<ErrorCode, string>>();

			// A second registration on the connected channel, with a passcode the receiver
			// rejects. The receiver's error text reaches the failure callback together with
			// AUTHORIZATION_FAILED.
			ZalbeRaCanvasController.Instance.RegisterCanvasUser("0000", CanvasService.Instance.CanvasSourceUserId, SessionDelegationOption.AskMe, "tester", "en-US",
				(s, result) => refused.TrySetException(new Exception("registered")),
				(s, code, message) => refused.TrySetResult(Tuple.Create(code, message)));

			Assert.True(refused.Task.Wait(Wait));
			Assert.Equal(ErrorCode.AUTHORIZATION_FAILED, refused.Task.Result.Item1);
			Assert.Equal("Incorrect passcode", refused.Task.Result.Item2);
		}

		[Fact]
		public void UnansweredRequestTimesOutAtTheMessageLayer()
		{
			Connect();
			// Silent makes the receiver record GetZalbeRaInformation without replying to it.
			_receiver.Silent.Add("GetZalbeRaInformation");
			var failed = new TaskCompletionSource<ErrorCode>();
			var watch = System.Diagnostics.Stopwatch.StartNew();

			CanvasService.Instance.GetZalbeRaReceiverInfo(CanvasReceiverStandIn.ReceiverStateId,
				(s, info) => failed.TrySetException(new Exception("answered")),
				(s, code, message) => failed.TrySetResult(code));

			// The message layer gives up after 15 s, before the controller's own 31.5 s wait.
			Assert.True(failed.Task.Wait(TimeSpan.FromSeconds(25)));
			Assert.Equal(ErrorCode.TIMEOUT, failed.Task.Result);
			// The lower bound of 14 s shows that the failure came from the timeout and not from an
			// early error.
			Assert.InRange(watch.Elapsed.TotalSeconds, 14, 25);
		}

		private static bool SpinWaitUntil(Func<bool> condition)
		{
			// SpinUntil returns false if the condition still fails once Wait has elapsed.
			return System.Threading.SpinWait.SpinUntil(condition, Wait);
		}
	}
}
