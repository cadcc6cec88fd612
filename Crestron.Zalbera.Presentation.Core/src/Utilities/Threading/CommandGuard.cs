/*
 * Issues nonzero long handles for commands in progress. TryExecute starts a command only when no
 * handle is outstanding, Execute always issues one, and Complete releases it. Every member locks
 * _sync.
 */
using System.Collections.Generic;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Threading
{
    public class CommandGuard
    {
        private readonly object            _sync    = new object();
        private readonly List<long> _handles = new List<long>();

        private long _handle;

        public bool TryExecute(out long handle)
        {
            lock (_sync)
            {
                handle = 0;
                if (_handles.Count > 0) return false;

                handle = Execute();
                return true;
            }
        }

        public long Execute()
        {
            lock (_sync)
            {
                _handle++;
                // Incrementing past long.MaxValue wraps through the negative values back to 0,
                // which is skipped so 0 stays free to mean "no guard".
                if (_handle == 0L)
                    _handle++;      // Handle == 0 signifies "no guard"

                _handles.Add(_handle);
                return _handle;
            }
        }

        public void Complete(long handle)
        {
            lock (_sync)
            {
                // An unknown handle, or 0, is ignored.
                _handles.Remove(handle);
            }
        }
    }
}
