/*
 * Lets callers attach message handlers to a WPF window's native message loop. Each window gets a
 * container kept in a static dictionary. Adding the first handler hooks the window's HwndSource,
 * or waits for SourceInitialized if no native window exists yet, and removing the last handler
 * unhooks it. Handlers get the HookReady message when the hook attaches or when they join an
 * active hook, and HookRemoved when taken off. Inside the hook, handlers run in order until one
 * returns true, and add and remove calls are moved onto the window's dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Win32;

namespace Wpf.Toolkit.Extensions
{
    public static class WindowExtension
    {
        /// <summary>
        /// Handlers receive this value, with zero wParam and lParam, to learn that the hook is live
        /// for them; HookRemoved below is sent the same way on removal.
        /// </summary>
        public static readonly uint WindowMessageHookReady = UserApi.RegisterWindowMessage("Wpf.Toolkit.Extensions.WindowMessage.HookReady");

        public static readonly uint WindowMessageHookRemoved = UserApi.RegisterWindowMessage("Wpf.Toolkit.Extensions.WindowMessage.HookRemoved");

        private class WindowContainer
        {
            private readonly List<Func<Window, uint, IntPtr, IntPtr, bool>> _messageHandlers = new List<Func<Window, uint, IntPtr, IntPtr, bool>>();

            /// <summary>
            /// Snapshot read by WindowMessageProc without the lock; it is set to null on every list
            /// change so the next message rebuilds it, and a loop already running keeps its older
            /// copy.
            /// </summary>
            private List<Func<Window, uint, IntPtr, IntPtr, bool>> _cachedHandlers;

            internal WindowContainer(Window window)
            {
                Window = window;
                Handle = IntPtr.Zero;
            }

            internal bool IsRegistered { get; private set; }

            private Window Window { get; set; }

            private IntPtr Handle { get; set; }

            internal void AddMessageHandler(Func<Window, uint, IntPtr, IntPtr, bool> handler)
            {
                Dispatcher dispatcher = Window.Dispatcher;
                // Off the UI thread, the call re-enters itself through a blocking Invoke, so list
                // changes and hook calls always happen on the window's dispatcher thread.
                if (dispatcher.CheckAccess() == false)
                {
                    dispatcher.Invoke(new Action<Func<Window, uint, IntPtr, IntPtr, bool>>(AddMessageHandler), handler);
                    return;
                }

                lock (_messageHandlers)
                {
                    // An equal delegate already in the list is ignored, so a handler added twice
                    // still sees each message once.
                    if (_messageHandlers.Contains(handler))
                        return;

                    _messageHandlers.Add(handler);
                    _cachedHandlers = null;

                    // A handler joining an active hook gets HookReady at once; otherwise
                    // RegisterHook sends it to all handlers when the hook attaches.
                    if (IsRegistered)
                        handler(Window, WindowMessageHookReady, IntPtr.Zero, IntPtr.Zero);
                    else
                        RegisterHook();
                }
            }

            internal void RemoveMessageHandler(Func<Window, uint, IntPtr, IntPtr, bool> handler)
            {
                Dispatcher dispatcher = Window.Dispatcher;
                if (dispatcher.CheckAccess() == false)
                {
                    dispatcher.Invoke(new Action<Func<Window, uint, IntPtr, IntPtr, bool>>(RemoveMessageHandler), handler);
                    return;
                }

                lock (_messageHandlers)
                {
                    if (_messageHandlers.Contains(handler) == false)
                        return;

                    _messageHandlers.Remove(handler);
                    _cachedHandlers = null;

                    // Queued with BeginInvoke rather than called directly, so the removed handler
                    // hears HookRemoved after this call returns and the lock is released.
                    dispatcher.BeginInvoke(handler, Window, WindowMessageHookRemoved, IntPtr.Zero, IntPtr.Zero);

                    // Detaches only when the list is now empty, through the count guard in
                    // UnregisterHook.
                    UnregisterHook();
                }
            }

            private void RegisterHook()
            {
                lock (_messageHandlers)
                {
                    // A non-zero Handle means the hook is already attached; with no handlers there
                    // is nothing to hook.
                    if (IsRegistered || Handle != IntPtr.Zero || _messageHandlers.Count == 0)
                        return;

                    var source = PresentationSource.FromVisual(Window) as System.Windows.Interop.HwndSource;
                    // No native window yet, so registration is retried from OnSourceInitialized.
                    if (source == null)
                    {
                        Window.SourceInitialized += OnSourceInitialized;
                        return;
                    }

                    // Drops a subscription left by an earlier deferred attempt, if one exists.
                    Window.SourceInitialized -= OnSourceInitialized;

                    // Every current handler hears HookReady before the hook starts delivering
                    // messages.
                    foreach (Func<Window, uint, IntPtr, IntPtr, bool> func in _messageHandlers)
                        func(Window, WindowMessageHookReady, IntPtr.Zero, IntPtr.Zero);

                    source.AddHook(WindowMessageProc);

                    Handle = source.Handle;
                    IsRegistered = true;
                }
            }

            private void UnregisterHook()
            {
                lock (_messageHandlers)
                {
                    if (IsRegistered == false || Handle == IntPtr.Zero || _messageHandlers.Count > 0)
                        return;

                    var source = PresentationSource.FromVisual(Window) as System.Windows.Interop.HwndSource;
                    if (source == null)
                    {
                        // The native window is gone and its hook with it.
                        Handle = IntPtr.Zero;
                        IsRegistered = false;
                        return;
                    }

                    source.RemoveHook(WindowMessageProc);

                    Handle = IntPtr.Zero;
                    IsRegistered = false;
                }
            }

            /// <summary>
            /// Runs once the native window exists: it unsubscribes itself, then retries
            /// registration now that an HwndSource can be found.
            /// </summary>
            private void OnSourceInitialized(object sender, EventArgs args)
            {
                lock (_messageHandlers)
                {
                    Window.SourceInitialized -= OnSourceInitialized;
                    RegisterHook();
                }
            }

            private IntPtr WindowMessageProc(IntPtr handle, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                // The usual path takes no lock. Only a null snapshot is rebuilt under the lock,
                // and with no handlers the message passes through with handled left false.
                List<Func<Window, uint, IntPtr, IntPtr, bool>> cachedHandlers = _cachedHandlers;
                if (cachedHandlers == null)
                {
                    lock (_messageHandlers)
                    {
                        if (_messageHandlers.Count == 0)
                            return IntPtr.Zero;

                        cachedHandlers = _cachedHandlers = _messageHandlers.ToList();
                    }
                }

                foreach (Func<Window, uint, IntPtr, IntPtr, bool> handler in cachedHandlers)
                {
                    try
                    {
                        // Each handler's result overwrites handled. The first true ends the loop,
                        // so later handlers never see that message. A throwing handler is logged
                        // and the loop goes on.
                        handled = handler(Window, (uint)message, wParam, lParam);
                    }
                    catch (Exception x)
                    {
                        Log.Error("Wpf.Toolkit", "WindowContainer.WindowMessageProc  EXCEPTION  {0}", x);
                    }

                    if (handled)
                        break;
                }

                // Zero is always returned; whether WPF treats the message as consumed rests only
                // on handled.
                return IntPtr.Zero;
            }
        }

        private readonly static object Sync = new object();

        /// <summary>
        /// Maps each window to its container. GetContainer creates an entry on first use, and
        /// RemoveContainer drops it only when the hook is not registered.
        /// </summary>
        private readonly static Dictionary<Window, WindowContainer> Containers = new Dictionary<Window, WindowContainer>();

        private static WindowContainer GetContainer(this Window window)
        {
            lock (Containers)
            {
                WindowContainer container = null;
                if (Containers.TryGetValue(window, out container) == false)
                {
                    container = new WindowContainer(window);
                    Containers[window] = container;
                }

                return container;
            }
        }

        private static void SetContainer(this Window window, WindowContainer container)
        {
            lock (Containers)
            {
                Containers[window] = container;
            }
        }

        private static void RemoveContainer(this Window window)
        {
            lock (Containers)
            {
                WindowContainer container = null;
                if (Containers.TryGetValue(window, out container) == false || container == null)
                    return;

                // A container whose hook is still attached stays, so the window's remaining
                // handlers keep their list.
                if (container.IsRegistered)
                    return;

                Containers.Remove(window);
            }
        }

        /// <summary>
        /// Returns zero for a null window or one without an HwndSource, such as before
        /// SourceInitialized.
        /// </summary>
        public static IntPtr Handle(this Window window)
        {
            if (window == null)
                return IntPtr.Zero;

            var source = PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource;
            if (source != null)
                return source.Handle;

            return IntPtr.Zero;
        }

        public static void AddMessageHandler(this Window window, Func<Window, uint, IntPtr, IntPtr, bool> handler)
        {
            if (window == null)
                return;

            WindowContainer container = window.GetContainer();
            container.AddMessageHandler(handler);

            window.SetContainer(container);
        }

        public static void RemoveMessageHandler(this Window window, Func<Window, uint, IntPtr, IntPtr, bool> handler)
        {
            if (window == null)
                return;

            WindowContainer container = window.GetContainer();
            container.RemoveMessageHandler(handler);

            // After removal, the entry is dropped once the container is no longer registered, so a
            // later add starts with a fresh container.
            window.RemoveContainer();
        }
    }
}
