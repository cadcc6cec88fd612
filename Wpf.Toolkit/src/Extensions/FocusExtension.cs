using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CSharp.Toolkit.Logging;

namespace Wpf.Toolkit.Extensions
{
    /// <summary>
    /// Directly setting focus to a control is difficult because:
    /// 1)  For FrameworkElement derived objects, we need to ensure and dependent
    ///     properties are set, e.g. Focusable, IsEnabled, IsVisible, IsEnabled, etc.
    ///     
    ///     To simply syntall "UIElement.Focus()" wrapps all these checks in an one call.
    ///     
    /// 2) Keyboard focus is found on FocusScope-derived objects, of which FrameworkElement 
    ///     is one.
    ///         a)  To set Keyboard Focus directly to a FocusScope, you simply:
    ///                 myFocus.Focus();
    ///         
    ///         b) To set Keyboard Focus to a control in a FocusScope, you would normally do:
    ///             1)  Get the FocusScope and focus to the containing scope e.g.
    ///                     myFocus.GetFocusScope().Focus()
    ///             
    /// 
    ///             2)  Then set the KeyboardFocus withinthat scope:
    ///                     FocusManager.SetFocusedElement(focusScope, this);
    ///         
    ///     To simply this operations, two methods are provided.
    /// Here are a few ways to set focus on an object, 
    /// 
    /// Resources:
    ///     https://msdn.microsoft.com/en-us/library/system.windows.uielement.focus%28v=vs.110%29.aspx
    ///     https://msdn.microsoft.com/en-us/library/system.windows.input.focusmanager.setfocusedelement%28v=vs.110%29.aspx
    ///     https://social.msdn.microsoft.com/Forums/vstudio/en-US/f943074e-86fc-48db-9250-7f365a564a0a/force-focus-on-combobox-in-wpf?forum=wpf
    /// </summary>
    public static class FocusExtension
    {
        /// <summary>
        /// Tells whether the element can currently receive focus
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsFocusable(this UIElement element)
        {
            // Every condition must hold, and a FrameworkElement must also be initialized and
            // loaded. A null element gives false.
            FrameworkElement fe = element as FrameworkElement;

            return
                (element != null) &&
                element.Focusable &&
                element.IsMeasureValid &&
                element.IsEnabled &&
                element.IsVisible && 
               (fe == null || (fe.IsInitialized && fe.IsLoaded));
        }

        /// <summary>
        /// Method to focus the UIElement, which can also be a FrameworkElement
        /// </summary>
        /// <param name="element"></param>
        public static void SetFocus(this UIElement element)
        {
            // Always-true predicate, so the queued attempt runs unconditionally.
            element.SetFocus(() => true);
        }

        /// <summary>
        /// Method to focus the UIElement, which can also be a FrameworkElement
        /// with a predicate which allows the operation to fail 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="predicate"></param>
        public static void SetFocus(this UIElement element, Func<bool> predicate)
        {
            if (element == null)
            {
                return;
            }

            FrameworkElement fe = element as FrameworkElement;

            // The focus scope is looked up now, at call time, not when the queued work runs.
            DependencyObject scope = FocusManager.GetFocusScope(element);

            if (fe == null)
            {
                // Queued at Background priority, so work at higher priorities such as layout and
                // render runs first. The call returns before focus moves.
                element.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<UIElement, DependencyObject, Func<bool>>(InternalSetFocus), element, scope, predicate);
            }
            else
            {
                // The FrameworkElement overload is used so that an element that is not yet loaded
                // falls back to its scope.
                element.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<FrameworkElement, DependencyObject, Func<bool>>(InternalSetFocus), fe, scope, predicate);
            }
        }

        /// <summary>
        /// Set focus with a delay
        /// Sometimes timing can impact moving your Focus around 
        /// 
        /// SetFocus comes in three flavors:
        /// 1)  UIElement extendion method
        /// 2)  UIElement extension method with predicate to control whether to attempt or not, which is a Func'1 delegate.
        /// 3)  UIELement with Delay
        /// </summary>
        /// <param name="element"></param>
        /// <param name="delay"></param>
        public static void SetFocus(this UIElement element, TimeSpan delay)
        {
            if (element == null)
            {
                return;
            }

            // A zero or negative delay takes the undelayed queued path instead of starting a
            // timer.
            if (delay <= TimeSpan.Zero)
            {
                element.SetFocus();
            }
            else
            {
                // The element is always focused when the timer fires. No predicate or loaded check
                // applies on this path.
                HandleFocusDelay.Execute(element, delay);
            }
        }

        /// <summary>
        /// Set focus with a predicate wrapper.  A very useful implementation method.
        /// </summary>
        /// <param name="fe"></param>
        /// <param name="scope"></param>
        /// <param name="predicate"></param>
        private static void InternalSetFocus(FrameworkElement fe, DependencyObject scope, Func<bool> predicate)
        {
            try
            {
                // The predicate is checked when the queued work runs, not when it was queued, so
                // it can cancel an attempt that has become stale.
                if (fe == null || !predicate())
                {
                    return;
                }

                // Until the element is loaded, focus goes to its scope instead. A scope that is
                // not a UIElement gives null, and nothing is focused. The predicate is called a
                // second time in the next step.
                UIElement uie = fe.IsLoaded ? fe : scope as UIElement;

                //
                // Focus the element, or its scope if the element is not loaded yet
                InternalSetFocus(uie, scope, predicate);
            }
            catch (Exception)
            {
                // Logged and swallowed. This runs from the dispatcher queue, where an exception
                // would not reach the caller of SetFocus.
                Log.WriteAlways(Log.MessageType.EXCEPTION, "FocusExtension.InternalSetFocus  EXECPTION  to= {0}  scope= {1}", WpfExtension.GetDebugName(fe), WpfExtension.GetDebugName(scope));
            }
        }

        /// <summary>
        /// Key Focus Element Setter
        /// </summary>
        /// <param name="uie"></param>
        /// <param name="scope"></param>
        /// <param name="predicate"></param>
        private static void InternalSetFocus(UIElement uie, DependencyObject scope, Func<bool> predicate)
        {
            try
            {
                if (uie == null || !predicate())
                {
                    return;
                }

                // The scope's focused element is set first, so logical focus is updated even if
                // keyboard focus is refused.
                if (scope != null)
                {
                    //
                    // Change the focus element in that focus scope
                    //
                    FocusManager.SetFocusedElement(scope, uie);
                }


                // Focus() applies the element's own focusability checks. Keyboard.Focus then
                // requests keyboard focus directly.
                uie.Focus();
                Keyboard.Focus(uie);

            }
            catch (Exception)
            {
                Log.WriteAlways(Log.MessageType.EXCEPTION, "FocusExtension.InternalSetFocus  EXECPTION  to= {0}  scope= {1}", WpfExtension.GetDebugName(uie), WpfExtension.GetDebugName(scope));
            }
        } // End of method InternalSetFocus()


        //
        // Internal Class - HandleFocusDelay
        //
        private class HandleFocusDelay
        {
            /// <summary>
            /// Shared by requests from every dispatcher thread, which is why Add and Remove lock
            /// it. Each request stays listed from construction until its timer fires.
            /// </summary>
            private static readonly List<HandleFocusDelay> _FocusDelays;
            private readonly UIElement _element;

            /// <summary>
            /// Creates and starts a delayed focus request
            /// </summary>
            public static void Execute(UIElement element, TimeSpan delay)
            {
                new HandleFocusDelay(element).Execute(delay);
            }

            /// <summary>
            /// Default Constructor / Initializer
            /// </summary>
            static HandleFocusDelay()
            {
                _FocusDelays = new List<HandleFocusDelay>();
            }

            /// <summary>
            /// Add the delay request to the pending list
            /// </summary>
            /// <param name="focusDelay"></param>
            private static void Add(HandleFocusDelay focusDelay)
            {
                lock (_FocusDelays)
                {
                    _FocusDelays.Add(focusDelay);
                }
            }

            /// <summary>
            /// Remove the delay from here
            /// </summary>
            /// <param name="focusDelay"></param>
            private static void Remove(HandleFocusDelay focusDelay)
            {
                lock (_FocusDelays)
                {
                    _FocusDelays.Remove(focusDelay);
                }
            }

            /// <summary>
            /// Private constructor - now Execute to execute the delay request just setup
            /// </summary>
            /// <param name="element"></param>
            private HandleFocusDelay(UIElement element)
            {
                // Listed before the timer is created and removed only in OnTimerExpired.
                Add(this);
                _element = element;
            }

            /// <summary>
            /// Starts the timer that sets the focus once the delay expires
            /// </summary>
            /// <param name="delay"></param>
            private void Execute(TimeSpan delay)
            {
                // The timer runs on the element's own dispatcher, so its handler runs on the
                // thread that owns the element. Background priority lets pending layout finish
                // first.
                DispatcherTimer timer = new DispatcherTimer(delay, DispatcherPriority.Background, OnTimerExpired, _element.Dispatcher);
                timer.Start();
            }

            /// <summary>
            /// Handled timer expiration
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnTimerExpired(object sender, EventArgs e)
            {
                try
                {
                    if ( _element == null )
                    {
                        return;
                    }

                    // Unlike the undelayed path, the scope is looked up when the timer fires.
                    DependencyObject scope = FocusManager.GetFocusScope(_element);
                    if (scope != null)
                    {
                        FocusManager.SetFocusedElement(scope, _element);
                        
                    }

                    _element.Focus();
                    Keyboard.Focus(_element);
                }
                catch
                {
                    //
                    // SIlent Mode !!!
                    //
                }
                finally
                {
                    ((DispatcherTimer)sender).Stop();
                    // Stopping the timer makes it fire only once. Stopping and removal happen even
                    // when focusing throws.
                    Remove(this);
                }

            } //End of method OnTimerExpired

        } //End of Internal Class FocusDelay

    } //End of Extension Class FocusExtension
}
