/*
 * Connects an InterProcessServer and an InterProcessClient over a named pipe and checks what each
 * side's Received event reports. The first test sends each way, including a payload larger than
 * one read. It shows that the channel and type seen at the far end differ from the ones written.
 * The second test writes a raw header with a different magic and expects the server to drop the
 * connection without raising Received.
 */
namespace Zalbera.Tests.M360
{
	using System;
	using System.IO;
	using System.IO.Pipes;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using m360.net.ipc;
	using Xunit;

	/// <summary>
	/// The pipe between the app's presenters tool (InterProcessServer) and each test presenter
	/// process (InterProcessClient): a 24-byte header of six little-endian ints (magic 1, major 0,
	/// transaction, channel, type, size), then the message as UTF-16 JSON.
	/// </summary>
	public class InterProcessTests
	{
		/// <summary>
		/// A fresh name per test instance keeps tests from reaching each other's pipe.
		/// </summary>
		private readonly string _name = "zalbera-tests-" + Guid.NewGuid().ToString("N");

		private class Frame
		{
			public int Transaction;
			public InterProcessChannel Channel;
			public InterProcessMessageType Type;
			public string Message;
		}

		private static TaskCompletionSource<Frame> Receive<T>(InterProcessBase<T> ipc)
			where T : InterProcessBase
		{
			var frame = new TaskCompletionSource<Frame>();
			// TrySetResult keeps only the first frame; later ones are ignored.
			ipc.Received += (_, transaction, channel, type, message) => frame.TrySetResult(new Frame { Transaction = transaction, Channel = channel, Type = type, Message = message });
			return frame;
		}

		private static Frame Wait(TaskCompletionSource<Frame> frame)
		{
			Assert.True(frame.Task.Wait(TimeSpan.FromSeconds(10)), "no frame within 10 s");
			return frame.Task.Result;
		}

		[Fact]
		public void FramesCrossThePipeBothWays()
		{
			var server = new InterProcessServer(_name);
			var connected = new ManualResetEventSlim();
			server.Connected += _ => connected.Set();
			var atServer = Receive(server);
			server.Start();

			var client = new InterProcessClient(_name);
			var atClient = Receive(client);
			client.Connect();
			Assert.True(connected.Wait(TimeSpan.FromSeconds(10)));

			try
			{
				server.Write(3, InterProcessChannel.Base, InterProcessMessageType.ClientSettings, "{\"username\":\"Zoë 北京\"}");
				var settings = Wait(atClient);
				Assert.Equal(3, settings.Transaction);
				// Written on Base, the message is reported on General. ClientSettings arrives as
				// ClientSettingsCommand.
				Assert.Equal(InterProcessChannel.General, settings.Channel);
				Assert.Equal(InterProcessMessageType.ClientSettingsCommand, settings.Type);
				Assert.Equal("{\"username\":\"Zoë 北京\"}", settings.Message);

				// Larger than one 64 KiB read: the payload is read in chunks and put together.
				var status = "{\"text\":\"" + new string('é', 70000) + "\"}";
				client.Write(1, InterProcessChannel.MCC, InterProcessMessageType.ClientStatus, status);
				var received = Wait(atServer);
				// A ClientStatus write arrives at the server as ClientStatusMessage.
				Assert.Equal(InterProcessMessageType.ClientStatusMessage, received.Type);
				Assert.Equal(status, received.Message);
			}
			finally
			{
				client.Close();
				server.Close();
			}
		}

		[Fact]
		public void AFrameWithAnotherMagicEndsTheConnection()
		{
			var server = new InterProcessServer(_name);
			var connected = new ManualResetEventSlim();
			var disconnected = new ManualResetEventSlim();
			server.Connected += _ => connected.Set();
			server.Disconnected += _ => disconnected.Set();
			var received = Receive(server);
			server.Start();

			using (var pipe = new NamedPipeClientStream(".", _name, PipeDirection.InOut))
			{
				pipe.Connect(10000);
				Assert.True(connected.Wait(TimeSpan.FromSeconds(10)));

				// Six ints: magic 2, major 0, transaction 1, channel 1, type 6, size 0.
				// BitConverter uses host byte order, which matches the little-endian header on
				// little-endian hosts.
				var header = new[] { 2, 0, 1, 1, 6, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
				pipe.Write(header, 0, header.Length);
				pipe.Flush();

				Assert.True(disconnected.Wait(TimeSpan.FromSeconds(10)));
				// The bad header must end the connection without any frame being delivered.
				Assert.False(received.Task.IsCompleted);
			}
			server.Close();
		}

		private static byte[] Read(Stream stream, int count)
		{
			var data = new byte[count];
			var read = 0;
			while (read < count)
			{
				var task = stream.ReadAsync(data, read, count - read);
				Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "no data within 10 s");
				Assert.NotEqual(0, task.Result);
				read += task.Result;
			}
			return data;
		}
	}
}
