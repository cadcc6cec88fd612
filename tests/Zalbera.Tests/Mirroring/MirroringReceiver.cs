namespace Zalbera.Tests.Mirroring
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// Stand-in for a mirroring receiver on 127.0.0.1, answering the line protocol of the native
	/// sender stand-in (stubs/native/MirrorOpSenderC): its record to QUERY, OK or a rejection to
	/// LOGIN (by the code), its occupied split view to VIEW, OK to the rest. It points the stand-in
	/// at itself through MIRROROP_RECEIVER_PORT and MIRROROP_RECEIVERS, and keeps every line it got.
	/// </summary>
	sealed class MirroringReceiver : IDisposable
	{
		public const int LoginRejected = -6528301;

		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private StreamWriter _session;

		public MirroringReceiver(string code)
		{
			Code = code;
			_listener.Start();
			Environment.SetEnvironmentVariable("MIRROROP_RECEIVER_PORT", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
			Environment.SetEnvironmentVariable("MIRROROP_RECEIVERS", "127.0.0.1");
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public string Code { get; }
		/// <summary>
		/// The split view the receiver already shows (QuadView bits), answered to VIEW.
		/// </summary>
		public int Occupied { get; set; }
		public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

		/// <summary>
		/// The next line the receiver got, or null when none came within five seconds.
		/// </summary>
		public string Next()
		{
			string line;
			return Received.TryTake(out line, TimeSpan.FromSeconds(5)) ? line : null;
		}

		/// <summary>
		/// Sends an event (e.g. "STOPPED\t128") on the session of the last login.
		/// </summary>
		public void Push(string line)
		{
			_session.WriteLine(line);
		}

		private void Accept()
		{
			try
			{
				for (;;)
				{
					var client = _listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				var reader = new StreamReader(client.GetStream());
				var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
				try
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						Received.Add(line);
						var fields = line.Split('\t');
						switch (fields[0])
						{
							case "QUERY": writer.WriteLine("OK\treceiver-1\t2.4.1\t1\t1\t5\t4"); break;
							case "LOGIN":
								_session = writer;
								writer.WriteLine(fields[2] == Code ? "OK\t1" : "ERR\t" + LoginRejected + "\tlogin rejected");
								break;
							case "VIEW":  writer.WriteLine("OK\t" + Occupied); break;
							default:      writer.WriteLine("OK"); break;
						}
					}
				}
				catch (IOException) { }
			}
		}

		public void Dispose()
		{
			_listener.Stop();
		}
	}
}
