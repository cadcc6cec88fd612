/*
 * Connects to a named pipe on the local machine whose pipe name is the instance string, then uses
 * the framing and read loop from the base classes.
 */
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace m360.net.ipc
{
    public class InterProcessClient : InterProcessBase<InterProcessClient>
    {
        protected override string Tag => "ipc.client[" + Instance + "]";

        private System.IO.Pipes.NamedPipeClientStream Client { get; }

        public InterProcessClient(string instance)
            : base(instance)
        {
            Pipe = Client = new System.IO.Pipes.NamedPipeClientStream(".", instance, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.Impersonation);
        }

        public Task Connect()
        {
            Logger.Log.Highlight(Tag, "connect");

            // Connect with no timeout blocks the caller until a server with this pipe name
            // accepts. The returned Task is already complete, and OnConnected runs later on the
            // thread pool.
            Client.Connect();

            Task.Run(() => OnConnected());

            return Task.FromResult(true);
        }
    }
}
