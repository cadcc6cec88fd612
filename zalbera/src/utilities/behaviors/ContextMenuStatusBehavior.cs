using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Windows.Interactivity;

namespace zalbera.utilities.behaviors
{
    /// <summary>
    /// Implements a behavior that specifies whether the current context menu is open.
    /// </summary>
    /// <seealso cref="System.Windows.Interactivity.Behavior&lt;System.Windows.Controls.Menu&gt;" />
    public class ContextMenuStatusBehavior : Behavior<Menu>
    {
        /// <summary>
        /// Gets whether the context menu is open.
        /// </summary>
        /// <param name="e">The e.</param>
        public static bool GetIsOpen(DependencyObject e)
        {
            // The unboxing cast depends on the registered bool type. An object that never had the
            // value set reads the default, false.
            return (bool)e.GetValue(IsOpenProperty);
        }

        /// <summary>
        /// Sets whether the context menu is open.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="v">if set to <c>true</c> [v].</param>
        public static void SetIsOpen(DependencyObject e, bool v)
        {
            e.SetValue(IsOpenProperty, v);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpen
        {
            get { return GetIsOpen(this); }
            set { SetIsOpen(this, value); }
        }

        /// <summary>
        /// The is open property
        /// </summary>
        public static DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen",
            typeof(bool), typeof(ContextMenuStatusBehavior),
            new FrameworkPropertyMetadata(false, OnIsOpenChanged));

        /// <summary>
        /// Only changes on a ContextMenuStatusBehavior instance are forwarded. Other objects
        /// carrying the value are ignored.
        /// </summary>
        private static void OnIsOpenChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var behavior = o as ContextMenuStatusBehavior;
            if (behavior == null)
                return;
            var value = e.NewValue;
            if (value == null)
                return;
            behavior.OnIsOpenChanged((bool)value);
        }

        private void OnIsOpenChanged(bool value)
        {
            Console.WriteLine("ContextMenuStatusBehavior.IsOpen= {0}", value);
        }

        /// <summary>
        /// Keyed by the OriginalSource of each submenu event. Values are only ever true, because
        /// closing removes the key.
        /// </summary>
        private readonly Dictionary<object, bool> _openedMenus = new Dictionary<object, bool>();

        protected override void OnAttached()
        {
            // The handlers sit on the Menu, so SubmenuOpened and SubmenuClosed events bubbling up
            // from nested items reach them. Events already marked handled are not received.
            AssociatedObject.AddHandler(MenuItem.SubmenuOpenedEvent,
                new RoutedEventHandler(OnSubmenuOpened));
            AssociatedObject.AddHandler(MenuItem.SubmenuClosedEvent,
                new RoutedEventHandler(OnSubmenuClosed));
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // RemoveHandler matches by target and method, so a new delegate instance removes the
            // one added in OnAttached.
            AssociatedObject.RemoveHandler(MenuItem.SubmenuOpenedEvent,
                new RoutedEventHandler(OnSubmenuOpened));
            AssociatedObject.RemoveHandler(MenuItem.SubmenuClosedEvent,
                new RoutedEventHandler(OnSubmenuClosed));
            base.OnDetaching();
        }

        private void OnSubmenuOpened(object sender, RoutedEventArgs e)
        {
            var menu = e.OriginalSource;
            if (menu != null)
            {
                _openedMenus[menu] = true;
            }
            // IsOpen stays true while any submenu has opened without a matching close.
            IsOpen = _openedMenus.Any(x => x.Value);
        }

        private void OnSubmenuClosed(object sender, RoutedEventArgs e)
        {
            var menu = e.OriginalSource;
            if (menu != null)
            {
                // A close with no recorded open leaves the dictionary unchanged.
                _openedMenus.Remove(menu);
            }
            IsOpen = _openedMenus.Any(x => x.Value);
        }
    }
}
