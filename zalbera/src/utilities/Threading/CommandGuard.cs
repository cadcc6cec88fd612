/*
 * Hands out nonzero, increasing handles and keeps each one outstanding until Complete removes it.
 * TryExecute issues a handle only when none are outstanding, while Execute always issues one.
 * Every member locks the same object.
 */
using System.Collections.Generic;

namespace zalbera.utilities.Threading
{
    internal class CommandGuard
    {
        private readonly object _sync = new object();
        private readonly List<long> _handles = new List<long>();
        private long _handle;

        public bool TryExecute(out long handle)
        {
            lock (_sync)
            {
                handle = 0;
                if (_handles.Count != 0)
                {
                    return false;
                }
                // The check and the issue happen under one lock, so two callers cannot both pass
                // the empty check. Monitor locks are reentrant, so Execute can take the lock again
                // here.
                handle = Execute();
                return true;
            }
        }

        public long Execute()
        {
            lock (_sync)
            {
                _handle++;
                // 0 is the error condition. will never have 0 handle guard
                if (_handle == 0)
                    _handle++;
                _handles.Add(_handle);
                return _handle;
            }
        }

        public void Complete(long handle)
        {
            lock (_sync)
            {
                _handles.Remove(handle);
            }
        }
    }
}
