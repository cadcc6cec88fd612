namespace Zalbera.Tests.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Crestron.Zalbera.Presentation.Core.Transport;
	using WebSocketSharp;
	using WebSocketSharp.Server;
	using Xunit;

	// The transport layer is one per process and the canvas service's tests use it too.
	[Collection("Mirroring")]
	public class TransportTests
	{
		private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Loopback stand-in for the receiver: speaks the channel's subprotocol, keeps every binary
		/// frame it gets and sends it straight back.
		/// </summary>
		private class EchoReceiver : WebSocketBehavior
		{
			private readonly BlockingCollection<byte[]> _frames;

			public EchoReceiver(BlockingCollection<byte[]> frames)
			{
				_frames = frames;
				Protocol = "com.crestron.zalbera.v1";
			}

			protected override void OnMessage(MessageEventArgs e)
			{
				if (!e.IsBinary)
					return;
				_frames.Add(e.RawData);
				Send(e.RawData);
			}
		}

		[Fact]
		public void MessageLongerThanOneFrameGoesOutFramedAndComesBackWhole()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var frames = new BlockingCollection<byte[]>();
			var server = new WebSocketServer(IPAddress.Loopback, port);
			server.AddWebSocketService("/", () => new EchoReceiver(frames));
			server.Start();

			var transport = ZalbeRaCommTransportLayer.Instance;
			var args = new AmWebSocketConnectArgs("127.0.0.1", "127.0.0.1", (ushort)port, false);
			var connected = new ManualResetEventSlim();
			var received = new BlockingCollection<Tuple<ushort, byte[]>>();
			Action<ZalbeRaCommTransportLayer, string> onConnected = (t, id) => { if (id == args.ChannelId) connected.Set(); };
			Action<ZalbeRaCommTransportLayer, string, ushort, byte[], ulong> onReceived = (t, id, type, data, size) =>
			{
				if (id == args.ChannelId) received.Add(Tuple.Create(type, data));
			};
			transport.OnConnected += onConnected;
			transport.OnMessageReceived += onReceived;
			try
			{
				var channelId = transport.CreateChannel(AmCommChannelType.Websocket, args);
				transport.Connect(channelId);
				Assert.True(connected.Wait(Bound));

				var message = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
				// Type 3 has no handler in the canvas client, which listens on the same transport layer.
				transport.SendMessage(channelId, 3, message, (ulong)message.Length);

				// Out: a start frame (23-byte header) with the first 16000 bytes, then a continue
				// frame (13-byte header) with the other 4000; integers big-endian.
				Assert.True(frames.TryTake(out var start, Bound));
				Assert.True(frames.TryTake(out var next, Bound));
				Assert.Equal(23 + 16000, start.Length);
				Assert.Equal((byte)'S', start[0]);
				Assert.Equal(new byte[] { 0, 3 }, start.Skip(1).Take(2));
				Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0x4E, 0x20 }, start.Skip(3).Take(8));
				Assert.Equal(new byte[] { 0, 0, 0, 1 }, start.Skip(15).Take(4));
				Assert.Equal(13 + 4000, next.Length);
				Assert.Equal((byte)'C', next[0]);
				Assert.Equal(start.Skip(11).Take(4), next.Skip(1).Take(4));
				Assert.Equal(new byte[] { 0, 0, 0, 2 }, next.Skip(5).Take(4));

				// Back: the two echoed frames are put together into the whole message.
				Assert.True(received.TryTake(out var whole, Bound));
				Assert.Equal(3, whole.Item1);
				Assert.Equal(message, whole.Item2);

				transport.Disconnect(channelId);
			}
			finally
			{
				transport.OnConnected -= onConnected;
				transport.OnMessageReceived -= onReceived;
				server.Stop();
			}
		}
	}
}
