/*
 * Adds typed Connected, Disconnected and Received events on top of the pipe transport in the base
 * class. Each event passes the concrete subclass as its sender, so handlers need no cast. The
 * base's abstract hooks are overridden here: a connect starts the message read loop and then
 * raises Connected, a disconnect raises Disconnected, and each decoded message is forwarded to
 * Received.
 */
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace m360.net.ipc
{
    public abstract partial class InterProcessBase<T> : InterProcessBase
        where T : InterProcessBase
    {
        protected InterProcessBase(string instance)
            : base(instance)
        {
        }

        public delegate void ConnectedHandler(T ipc);

        public delegate void DisconnectedHandler(T ipc);

        public delegate void ReceivedHandler(T ipc, int transaction, InterProcessChannel channel, InterProcessMessageType type, string message);

        public event ConnectedHandler Connected;
        public event DisconnectedHandler Disconnected;
        public event ReceivedHandler Received;

        protected override void OnConnected()
        {
            Logger.Log.Highlight(Tag, $"connected  IsConnected= {Pipe.IsConnected}");

            // The read loop is queued on the thread pool before Connected is raised, so Received
            // can fire while Connected handlers are still running.
            Task.Run(() => { ReadNextMessage(); });
            Connected?.Invoke(this as T);
        }

        protected override void OnDisconnected()
        {
            Logger.Log.Highlight(Tag, "disconnected");
            Disconnected?.Invoke(this as T);
        }

        protected override void OnReceived(int transaction, InterProcessChannel channel, InterProcessMessageType type, string message) { Received?.Invoke(this as T, transaction, channel, type, message); }
    }
}
