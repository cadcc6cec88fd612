/*
 * A local web socket server on the loopback address answers canvas requests the way a receiver
 * would, so the canvas client can be driven end to end. The server creates a Session for each
 * connection; the Session stores itself as the current one when it opens and passes the JSON from
 * each binary 'S' frame to Handle. Handle records the request, then replies or raises events
 * through Reply and Notify, and both of those frame the JSON in Send. Tests read requests with
 * NextRequest and shape the answers with Passcode, StatusBeforeReply and Silent, while Opened and
 * Closed signal the connection's life.
 */
namespace Zalbera.Tests.Canvas
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading;
	using Newtonsoft.Json.Linq;
	using WebSocketSharp;
	using WebSocketSharp.Server;

	/// <summary>
	/// Stand-in for the receiver's canvas web socket on 127.0.0.1:58887 (the port the controller
	/// fixes): subprotocol com.crestron.zalbera.v1, JSON-RPC 2.0 carried in binary start frames
	/// ('S', u16 type, u64 size, u32 id, u32 seq, u32 length, payload; big-endian).
	/// </summary>
	internal sealed class CanvasReceiverStandIn : IDisposable
	{
		public const int Port = 58887;
		public const string SubProtocol = "com.crestron.zalbera.v1";
		public const string ReceiverStateId = "state-1";
		public const string SessionId = "session-1";

		private readonly WebSocketServer _server;
		private Session _session;
		/// <summary>
		/// Each outgoing frame takes the next id from this counter.
		/// </summary>
		private uint _nextMessageId = 100;

		public CanvasReceiverStandIn(string passcode)
		{
			Passcode = passcode;
			_server = new WebSocketServer(IPAddress.Loopback, Port);
			// WebSocketSharp creates each behaviour itself, so this initializer is where each
			// Session gets its subprotocol and its back-reference to this server.
			_server.AddWebSocketService<Session>("/", s => { s.Protocol = SubProtocol; s.Owner = this; });
			_server.Start();
		}

		public string Passcode { get; }

		/// <summary>When false a presentation command is answered before its status event.</summary>
		public bool StatusBeforeReply { get; set; } = true;

		/// <summary>Methods left unanswered.</summary>
		public HashSet<string> Silent { get; } = new HashSet<string>();

		public BlockingCollection<JObject> Requests { get; } = new BlockingCollection<JObject>();

		public ManualResetEventSlim Opened { get; } = new ManualResetEventSlim();

		public ManualResetEventSlim Closed { get; } = new ManualResetEventSlim();

		public JObject NextRequest(string method)
		{
			JObject request;
			// Requests for other methods are taken and dropped while searching, so a later call
			// cannot find them. The 20 s limit applies to each take, not to the search as a whole.
			while (Requests.TryTake(out request, TimeSpan.FromSeconds(20)))
			{
				if ((string)request["method"] == "IRpcZalbeRaCanvas." + method)
					return request;
			}
			throw new TimeoutException("no " + method);
		}

		public void PushRequest(string requestBy, string transactionId, string type)
		{
			Notify("ZalbeRaCanvasRequestEvent", new JObject
			{
				["ReceiverStateId"] = ReceiverStateId,
				["Request"] = new JObject { ["RequestForUuid"] = "", ["RequestBy"] = requestBy, ["TransactionID"] = transactionId, ["Type"] = type }
			});
		}

		private void Handle(JObject message)
		{
			// The request is recorded before the Silent check, so even an unanswered request can
			// be awaited with NextRequest.
			Requests.Add(message);
			// The interface prefix is cut off, so the switch works on bare method names.
			var method = ((string)message["method"]).Substring("IRpcZalbeRaCanvas.".Length);
			var parameters = (JObject)message["params"];
			var id = message["id"];
			if (Silent.Contains(method))
				return;
			switch (method)
			{
				case "RegisterCanvasUser":
					var user = (JObject)parameters["canvasUserInfo"];
					// A wrong passcode gets a JSON-RPC error object instead of a result, and no
					// layout event follows.
					if ((string)user["Passcode"] != Passcode)
					{
						Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = -30001, ["message"] = "Incorrect passcode" } });
						return;
					}
					// On success the reply is followed by a layout event listing one source user.
					// That user is built from the registration's name and UUID and carries the
					// same session id as the reply.
					Reply(id, new JObject { ["ReceiverStateID"] = ReceiverStateId, ["CanvasUserSessionID"] = SessionId, ["ResponseType"] = 3 });
					Notify("ZalbeRaCanvasLayoutStatesChangedEvent", new JObject
					{
						["ReceiverStateId"] = ReceiverStateId,
						["SourceUserStates"] = new JArray(new JObject
						{
							["CanvasUserName"] = user["UserName"],
							["SourceUserSessionID"] = SessionId,
							["UUID"] = user["UUID"],
							["FeatureStates"] = new JArray(),
							["SourceCapabilities"] = new JArray(),
							["SourceRequestStatus"] = new JArray()
						}),
						["CanvasCapabilities"] = new JArray()
					});
					break;
				case "RespondToCanvasRequest":
				case "UpdateSessionDelegationOption":
					// These two methods get a reply only, with no status event.
					Reply(id, new JObject { ["receiverStateId"] = ReceiverStateId, ["transactionId"] = parameters["transactionId"], ["ResponseType"] = "Success" });
					break;
				default:
					// Every other method is treated as a presentation command: it gets a Success
					// status event for its transactionId and a reply, in the order that
					// StatusBeforeReply chooses.
					var status = new JObject
					{
						["ReceiverStateId"] = ReceiverStateId,
						["Status"] = new JArray(new JObject { ["TransactionID"] = parameters["transactionId"], ["Status"] = "Success", ["StatusCode"] = "E1000", ["RequestByUuid"] = "", ["RequestForUuid"] = "" })
					};
					if (StatusBeforeReply)
						Notify("ZalbeRaCanvasStatusEvent", status);
					Reply(id, new JObject { ["receiverStateId"] = ReceiverStateId, ["transactionId"] = parameters["transactionId"], ["ResponseType"] = "Success" });
					if (!StatusBeforeReply)
						Notify("ZalbeRaCanvasStatusEvent", status);
					break;
			}
		}

		private void Reply(JToken id, JObject result)
		{
			// Like a JSON-RPC 1.0 peer, the reply names an empty error beside its result.
			Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result, ["error"] = null });
		}

		private void Notify(string method, JObject parameters)
		{
			Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = "IRpcZalbeRaCanvas." + method, ["params"] = parameters });
		}

		private void Send(JObject message)
		{
			var payload = Encoding.UTF8.GetBytes(message.ToString());
			// Worked header for a 100-byte payload: 'S', type 1 in two bytes, size 100 in eight,
			// this message id and sequence 1 in four bytes each, then length 100 in four. That
			// makes 23 header bytes before the payload.
			var frame = new List<byte> { (byte)'S' };
			frame.AddRange(BigEndian(BitConverter.GetBytes((ushort)1)));
			frame.AddRange(BigEndian(BitConverter.GetBytes((ulong)payload.Length)));
			frame.AddRange(BigEndian(BitConverter.GetBytes(_nextMessageId++)));
			frame.AddRange(BigEndian(BitConverter.GetBytes(1u)));
			frame.AddRange(BigEndian(BitConverter.GetBytes((uint)payload.Length)));
			frame.AddRange(payload);
			// A client must have connected first, since _session is set only in OnOpen; with
			// several connections the most recently opened one is used.
			_session.SendFrame(frame.ToArray());
		}

		private static byte[] BigEndian(byte[] bytes)
		{
			// BitConverter uses the machine's byte order, so on little-endian hosts the bytes are
			// reversed to get big-endian order. The array is changed in place.
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}

		private static uint ReadUInt32(byte[] data, int index)
		{
			// Skip and Take make a copy, so the reversal never alters the received frame itself.
			return BitConverter.ToUInt32(BigEndian(data.Skip(index).Take(4).ToArray()), 0);
		}

		public void Dispose()
		{
			_server.Stop();
		}

		public class Session : WebSocketBehavior
		{
			internal CanvasReceiverStandIn Owner { get; set; }

			internal void SendFrame(byte[] frame)
			{
				Send(frame);
			}

			protected override void OnOpen()
			{
				Owner._session = this;
				Owner.Opened.Set();
			}

			protected override void OnMessage(MessageEventArgs e)
			{
				// Text frames and frames that do not start with 'S' are ignored.
				if (!e.IsBinary || e.RawData[0] != 'S')
					return;
				// The payload length sits at offset 19 (1+2+8+4+4) and the payload starts at 23,
				// matching the layout that Send writes.
				var length = (int)ReadUInt32(e.RawData, 19);
				Owner.Handle(JObject.Parse(Encoding.UTF8.GetString(e.RawData, 23, length)));
			}

			protected override void OnClose(CloseEventArgs e)
			{
				Owner.Closed.Set();
			}
		}
	}
}
