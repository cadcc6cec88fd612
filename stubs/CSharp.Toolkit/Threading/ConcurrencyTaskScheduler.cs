// Stand-in for CSharp.Toolkit's ConcurrencyTaskScheduler (the library is not served by any
// registry): a task scheduler that runs at most the given number of tasks at once, in queue order,
// on thread-pool threads.
namespace CSharp.Toolkit.Threading
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public class ConcurrencyTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maximumConcurrencyLevel;
        private int _running;

        public ConcurrencyTaskScheduler(int maximumConcurrencyLevel)
        {
            _maximumConcurrencyLevel = maximumConcurrencyLevel;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _maximumConcurrencyLevel; }
        }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_running >= _maximumConcurrencyLevel)
                    return;
                _running++;
            }
            ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueued(), null);
        }

        /// <summary>
        /// Inline execution would pass the limit, so tasks run only from the queue.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
                return _tasks.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
                return new List<Task>(_tasks);
        }

        private void RunQueued()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        _running--;
                        return;
                    }
                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(task);
            }
        }
    }
}
