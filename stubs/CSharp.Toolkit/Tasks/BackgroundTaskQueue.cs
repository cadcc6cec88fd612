// Stand-in for CSharp.Toolkit's BackgroundTaskQueue (the library is not served by any registry):
// one worker thread a queue that runs the queued delegates one after another, in order. On Windows
// the worker is an STA thread that dispatches window messages while it waits for the next task, so
// a window a task creates there (a tray icon's) gets its messages.
namespace CSharp.Toolkit.Tasks
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using CSharp.Toolkit.Logging;

    public class BackgroundTaskQueue
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private readonly ConcurrentQueue<Tuple<Delegate, object[]>> _tasks = new ConcurrentQueue<Tuple<Delegate, object[]>>();
        private readonly AutoResetEvent _queued = new AutoResetEvent(false);
        private readonly Thread _thread;

        public BackgroundTaskQueue(string name)
        {
            Name = name;
            // A background thread, so a queue never keeps the process alive.
            _thread = new Thread(Run) { Name = name, IsBackground = true };
            if (IsWindows)
            {
                _thread.SetApartmentState(ApartmentState.STA);
            }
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
            _tasks.Enqueue(Tuple.Create(task, args));
            _queued.Set();
        }

        private void Run()
        {
            while (true)
            {
                Tuple<Delegate, object[]> task;
                while (!_tasks.TryDequeue(out task))
                {
                    WaitForTask();
                }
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

        /// <summary>
        /// Returns when a task may have been queued; on Windows, window messages that arrive
        /// meanwhile are dispatched.
        /// </summary>
        private void WaitForTask()
        {
            if (!IsWindows)
            {
                _queued.WaitOne();
                return;
            }
            var handles = new[] { _queued.SafeWaitHandle.DangerousGetHandle() };
            if (MsgWaitForMultipleObjectsEx(1, handles, Infinite, QsAllInput, MwmoInputAvailable) == 1)
            {
                Msg msg;
                while (PeekMessage(out msg, IntPtr.Zero, 0, 0, PmRemove))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                }
            }
        }

        #region user32

        private const uint Infinite = 0xFFFFFFFF;
        private const uint QsAllInput = 0x04FF;
        private const uint MwmoInputAvailable = 0x0004;
        private const uint PmRemove = 0x0001;

        [StructLayout(LayoutKind.Sequential)]
        private struct Msg
        {
            public IntPtr Hwnd;
            public uint Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint MsgWaitForMultipleObjectsEx(uint count, IntPtr[] handles, uint milliseconds, uint wakeMask, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PeekMessage(out Msg msg, IntPtr hwnd, uint filterMin, uint filterMax, uint remove);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool TranslateMessage(ref Msg msg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref Msg msg);

        #endregion
    }
}
