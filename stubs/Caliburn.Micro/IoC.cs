// Stand-in for Caliburn.Micro: service location (IoC), UI-thread execution (Execute), logging
// hooks (LogManager, ILog), the assembly list (AssemblySource) and ExtensionMethods, written
// from what the parts call.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// The bootstrapper sets the hooks to its container.
    /// </summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => Activator.CreateInstance(service);
        public static Func<Type, IEnumerable<object>> GetAllInstances = service => new[] { Activator.CreateInstance(service) };
        public static Action<object> BuildUp = instance => { };

        public static T Get<T>()
        {
            return (T)GetInstance(typeof(T), null);
        }
    }

    /// <summary>
    /// Runs work on the dispatcher the bootstrapper started on; with none (no application),
    /// everything runs at once on the calling thread. The dispatcher calls sit in methods of their
    /// own, compiled only once there is a dispatcher (Mono's WindowsBase lacks them).
    /// </summary>
    public static class Execute
    {
        private static Dispatcher _dispatcher;

        internal static void InitializeWithDispatcher()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Blocks until the action has run on the UI thread.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (_dispatcher == null)
                action();
            else
                InvokeOnDispatcher(action);
        }

        /// <summary>
        /// Queues the action at the given priority and returns at once.
        /// </summary>
        public static void Dispatch(DispatcherPriority priority, Action action)
        {
            if (_dispatcher == null)
                action();
            else
                BeginInvokeOnDispatcher(priority, action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOnDispatcher(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BeginInvokeOnDispatcher(DispatcherPriority priority, Action action)
        {
            _dispatcher.BeginInvoke(priority, action);
        }
    }

    public interface ILog
    {
        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(Exception exception);
    }

    public static class LogManager
    {
        private class NullLog : ILog
        {
            public void Info(string format, params object[] args)
            {
            }

            public void Warn(string format, params object[] args)
            {
            }

            public void Error(Exception exception)
            {
            }
        }

        private static readonly ILog Null = new NullLog();

        public static Func<Type, ILog> GetLog = type => Null;
    }

    /// <summary>
    /// The assemblies searched for views; the bootstrapper fills it from SelectAssemblies.
    /// </summary>
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// The simple name, without version, culture or key.
        /// </summary>
        public static string GetAssemblyName(this Assembly assembly)
        {
            return assembly.GetName().Name;
        }
    }
}
