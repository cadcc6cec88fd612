// Stand-in for CSharp.Toolkit's BackgroundTaskQueue (the library is not served by any registry):
// one worker thread a queue that runs the queued delegates one after another, in order.
namespace CSharp.Toolkit.Tasks
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Threading;
    using CSharp.Toolkit.Logging;

    public class BackgroundTaskQueue
    {
        private readonly BlockingCollection<Tuple<Delegate, object[]>> _tasks = new BlockingCollection<Tuple<Delegate, object[]>>();
        private readonly Thread _thread;

        public BackgroundTaskQueue(string name)
        {
            Name = name;
            // A background thread, so a queue never keeps the process alive.
            _thread = new Thread(Run) { Name = name, IsBackground = true };
            _thread.Start();
        }

        public string Name { get; }

        /// <summary>
        /// True when called from the queue's own worker thread.
        /// </summary>
        public bool IsTaskThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        /// <summary>
        /// Queues the delegate with its arguments and returns at once.
        /// </summary>
        public void Queue(Delegate task, params object[] args)
        {
            _tasks.Add(Tuple.Create(task, args));
        }

        private void Run()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                try
                {
                    task.Item1.DynamicInvoke(task.Item2);
                }
                catch (TargetInvocationException ex)
                {
                    // A failing task is logged and the queue goes on with the next one.
                    Log.Error(Name, "BackgroundTaskQueue  EXCEPTION  {0}", ex.InnerException);
                }
                catch (Exception ex)
                {
                    Log.Error(Name, "BackgroundTaskQueue  EXCEPTION  {0}", ex);
                }
            }
        }
    }
}
