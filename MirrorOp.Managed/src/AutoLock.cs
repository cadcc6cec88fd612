/*
 * Holds a monitor lock for an object's lifetime. The constructor enters the monitor on the given
 * object, and Dispose exits it, so a using block releases the lock when the scope ends.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
    public class AutoLock : IDisposable
    {
        private object sync_;

        public AutoLock(object sync)
        {
            sync_ = sync;
            Monitor.Enter(sync_);
        }

        private void release() => Monitor.Exit(sync_);

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Monitor.Exit must run on the thread that entered the monitor, or it throws.
                Monitor.Exit(sync_);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
