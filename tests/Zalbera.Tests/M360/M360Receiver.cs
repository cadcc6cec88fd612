namespace Zalbera.Tests.M360
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Stand-in for an m360 receiver on 127.0.0.1:47000 (M360Tx.DefaultPort), speaking the JSON
	/// lines the native stand-in (stubs/native/M360TxAPI) carries. It answers session.connect with a
	/// nonce challenge, then with a session when the proof is SHA-256 of nonce + passcode + sender
	/// nonce; it echoes the sender's heartbeats and keeps every other message it got. A query is
	/// answered with the name, version and capabilities the test gives.
	/// </summary>
	sealed class M360Receiver : IDisposable
	{
		public const long Handle = 0x5eed;

		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 47000);
		private readonly string _passcode;
		private readonly string _nonce = Guid.NewGuid().ToString("N");
		private StreamWriter _session;
		private TcpClient _client;

		public M360Receiver(string passcode)
		{
			_passcode = passcode;
			_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public string Name { get; set; } = "00107f000001@receiver-1";

		public string Version { get; set; } = "1.0.0.0";

		public uint Capabilities { get; set; }

		/// <summary>
		/// Every message from the sender but session.connect.
		/// </summary>
		public BlockingCollection<JObject> Received { get; } = new BlockingCollection<JObject>();

		/// <summary>
		/// Set each time a connection ends.
		/// </summary>
		public ManualResetEventSlim Closed { get; } = new ManualResetEventSlim();

		/// <summary>
		/// The next message from the sender that matches, or null when none came within 10 s.
		/// </summary>
		public JObject Next(Func<JObject, bool> match)
		{
			var deadline = DateTime.UtcNow.AddSeconds(10);
			JObject message;
			while (Received.TryTake(out message, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
			{
				if (match(message))
				{
					return message;
				}
			}
			return null;
		}

		public void Send(string json)
		{
			lock (this)
			{
				_session.WriteLine(json);
			}
		}

		/// <summary>
		/// Ends the session from the receiver's side.
		/// </summary>
		public void Drop()
		{
			_client.Close();
		}

		public void Dispose()
		{
			_listener.Stop();
			_client?.Close();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					var client = _listener.AcceptTcpClient();
					var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
					lock (this)
					{
						_client = client;
						_session = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
					}
					string line;
					while ((line = ReadLine(reader)) != null)
					{
						if (line == "QUERY")
						{
							Send(string.Join("\t", Name, Version, Capabilities, "AM-3200"));
							continue;
						}
						Answer(JObject.Parse(line));
					}
					Closed.Set();
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private static string ReadLine(StreamReader reader)
		{
			try
			{
				return reader.ReadLine();
			}
			catch (IOException)
			{
				return null;
			}
		}

		private void Answer(JObject message)
		{
			var id = message["id"];
			switch ((string)message["method"])
			{
				case "session.connect":
					var authorization = message["params"]["authorization"] as JObject;
					if (authorization == null || (string)authorization["receiver-nonce"] != _nonce)
					{
						Send(Error(id, -30000, "Passcode required"));
					}
					else if ((string)authorization["code"] != Sha256(_nonce + _passcode + (string)authorization["sender-nonce"]))
					{
						Send(Error(id, -30001, "Incorrect passcode"));
					}
					else
					{
						Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = JObject.Parse("{\"handle\":" + Handle + ",\"properties\":{\"capabilities\":0,\"resolution\":{\"screen\":{\"width\":1920,\"height\":1080}}}}") }.ToString(Newtonsoft.Json.Formatting.None));
					}
					return;
				case "session.heartbeat":
					Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = message["params"] }.ToString(Newtonsoft.Json.Formatting.None));
					break;
			}
			Received.Add(message);
		}

		private string Error(JToken id, int code, string text)
		{
			return new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = null, ["error"] = new JObject { ["code"] = code, ["message"] = text, ["data"] = new JObject { ["nonce"] = _nonce } } }.ToString(Newtonsoft.Json.Formatting.None);
		}

		private static string Sha256(string text)
		{
			using (var sha = SHA256.Create())
			{
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
			}
		}
	}
}
