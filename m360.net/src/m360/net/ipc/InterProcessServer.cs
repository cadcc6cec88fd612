/*
 * Hosts a named pipe named after the instance and waits asynchronously for one client, after which
 * the base class read loop and events take over.
 */
using System;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using System.IO.Pipes;

namespace m360.net.ipc
{
    public class InterProcessServer : InterProcessBase<InterProcessServer>
    {
        protected override string Tag => "ipc.server[" + Instance + "]";

        private NamedPipeServerStream Server { get; }

        public InterProcessServer(string instance)
            : base(instance)
        {
            // With a maximum of one server instance, this pipe name serves only one client at a
            // time.
            Pipe = Server = new NamedPipeServerStream(instance, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        public Task Start()
        {
            Logger.Log.Highlight(Tag, "start");

            // If Close disposes the server before a client connects, EndWaitForConnection throws
            // ObjectDisposedException. The callback then returns without raising Connected.
            Server.BeginWaitForConnection(result =>
            {
                try
                {
                    Server.EndWaitForConnection(result);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                OnConnected();
            }, null);

            // Completes at once; a connection is signalled by Connected, not by this Task.
            return Task.FromResult(true);
        }
    }
}
