namespace Zalbera.Tests.Service
{
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using Crestron.Zalbera.Quasavia;
	using Crestron.Zalbera.Service;
	using Xunit;
	using Zalbera.Tests.Common;
	using Zalbera.Tests.Mirroring;

	/// <summary>
	/// ZalbeRaService.Instance over its two senders, with a mirroring receiver stand-in on 127.0.0.1
	/// (no m360 receiver listens, so only the mirroring sender answers); Dispose logs out.
	/// </summary>
	sealed class ZalbeRaLoopback : IDisposable
	{
		public const string Passcode = "1234";

		/// <summary>
		/// Lazy builds the folder once per test process, so later fixtures reuse the copied files
		/// instead of copying again.
		/// </summary>
		internal static readonly Lazy<string> LibraryPath = new Lazy<string>(() =>
		{
			// Each sender reads version and PE timestamp of its library file; a managed PE stands in.
			var path = Path.Combine(TestFolders.UserData, "lib");
			Directory.CreateDirectory(Path.Combine(path, "m360"));
			Directory.CreateDirectory(Path.Combine(path, QuasaviaZalbeRaSender.Folder));
			File.Copy(typeof(m360.net.M360TxFacade).Assembly.Location, Path.Combine(path, "m360", "M360TxAPI.dll"));
			File.Copy(typeof(MirrorOp.Managed.ManagedMirrorOpSender).Assembly.Location, Path.Combine(path, QuasaviaZalbeRaSender.Folder, "MirrorOpSenderC.dll"));
			return path;
		});

		public ZalbeRaLoopback()
		{
			Receiver = new MirroringReceiver(Passcode);
		}

		public MirroringReceiver Receiver { get; }

		public IZalbeRaReceiverEndpoint LogIn()
		{
			var service = ZalbeRaService.Instance;
			// Initialize's success callback passes only the service, so it is handed to done as
			// both sender and result.
			Run<ZalbeRaService>((done, error) => service.Initialize(LibraryPath.Value, s => done(s, s), error));
			var endpoint = Run<IZalbeRaReceiverEndpoint>((done, error) => service.Query("127.0.0.1", done, error));
			// Login reuses the endpoint that Query returned, so Query must succeed first.
			Run<IZalbeRaReceiverEndpoint>((done, error) => service.Login(endpoint, "presenter", Passcode, done, error));
			return endpoint;
		}

		public static T Run<T>(Action<TaskCompleted<ZalbeRaService, T>, TaskErrored<ZalbeRaService>> call)
		{
			var outcome = new TaskCompletionSource<T>();
			// A failure turns code and message into an exception, so Wait throws instead of
			// returning. A call that never answers makes Wait return false after 30 seconds, and
			// the assert fails.
			call((s, result) => outcome.TrySetResult(result), (s, code, message) => outcome.TrySetException(new Exception(code + " " + message)));
			Assert.True(outcome.Task.Wait(TimeSpan.FromSeconds(30)));
			return outcome.Task.Result;
		}

		public void Dispose()
		{
			var done = new TaskCompletionSource<bool>();
			// A failed disconnect still completes the wait, and its outcome is not checked, so
			// Receiver is disposed either way.
			ZalbeRaService.Instance.Disconnect(s => done.TrySetResult(true), (s, c, m) => done.TrySetResult(false));
			done.Task.Wait(TimeSpan.FromSeconds(30));
			Receiver.Dispose();
		}
	}
}
