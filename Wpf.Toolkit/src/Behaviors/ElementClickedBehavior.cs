/*
 * Turns any FrameworkElement into a click target that raises a bubbling Clicked routed event.
 * Mouse down captures the mouse to the element and shows a drop shadow. Mouse up releases capture,
 * removes the shadow and raises Clicked only when the pointer is still directly over the element,
 * so pressing and then moving away cancels the click. The IsEnabled property is copied onto the
 * element's own IsEnabled when the behavior attaches and whenever the property changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Wpf.Toolkit.Behaviors
{
    public sealed class ElementClickedBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Set on an accepted mouse down and cleared on mouse up, so a mouse up that did not follow
        /// a press handled by this behavior is ignored.
        /// </summary>
        private bool _isCaptured = false;

        /// <summary>
        /// A single effect instance, shared by every behavior, is assigned to the pressed element
        /// as the press indicator.
        /// </summary>
        private static readonly DropShadowEffect Effect = new DropShadowEffect
        {
            BlurRadius = 4,
            Color = Colors.GhostWhite,
            Direction = 0,
            ShadowDepth = 0,
            RenderingBias = RenderingBias.Performance
        };

        public static readonly RoutedEvent ClickedEvent = 
            EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ElementClickedBehavior));

        /// <summary>
        /// Handlers are stored on the associated element, so they can only be added or removed
        /// after the behavior is attached.
        /// </summary>
        public event RoutedEventHandler Clicked
        {
            add { AssociatedObject.AddHandler(ClickedEvent, value); }
            remove { AssociatedObject.RemoveHandler(ClickedEvent, value); }
        }

        private void RaiseClicked()
        {
            var routedEventArgs = new RoutedEventArgs(ClickedEvent, AssociatedObject);
            AssociatedObject.RaiseEvent(routedEventArgs);
        }

        // Using a DependencyProperty as the backing store for IsEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ElementClickedBehavior), 
                new FrameworkPropertyMetadata(true, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject e) { return (bool)e.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject e, bool v) { e.SetValue(IsEnabledProperty, v); }

        public bool IsEnabled
        {
            get { return GetIsEnabled(this); }
            set { SetIsEnabled(this, value); }
        }

        private static void OnIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var behavior = o as ElementClickedBehavior;
            if (behavior == null)
                return;

            // A null new value cannot be cast to bool, so it is ignored.
            var value = e.NewValue;
            if (value == null)
                return;

            var isVisible = (bool)value;
            behavior.OnIsEnabledChanged(isVisible);
        }

        /// <summary>
        /// Writes the name of the registered routed event to the console.
        /// </summary>
        public static void Initialize()
        {
            Console.WriteLine("ElementClickedBehavior.ClickedEvent.Name= {0}", ClickedEvent.Name);
        }

        private void OnIsEnabledChanged(bool isVisible)
        {
            // Changes made before attachment are not pushed here; OnAttached copies the current
            // value instead.
            if (AssociatedObject != null)
                AssociatedObject.IsEnabled = isVisible;
        }

        protected override void OnAttached()
        {
            AssociatedObject.MouseUp += OnMouseUp;
            AssociatedObject.MouseDown += OnMouseDown;
            AssociatedObject.IsEnabled = IsEnabled;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseUp -= OnMouseUp;
            AssociatedObject.MouseDown -= OnMouseDown;
            base.OnDetaching();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isCaptured || (e == null) || (e.MouseDevice == null))
                return;

            // NOTE:  Remove capture of mouse events and raise click
            _isCaptured = false;
            AssociatedObject.Effect = null;
            e.MouseDevice.Capture(null);

            // Releasing the button anywhere other than over the element ends the press without
            // raising Clicked.
            if (AssociatedObject == e.MouseDevice.DirectlyOver)
                RaiseClicked();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A disabled behavior neither captures the mouse nor shows the shadow, so its presses
            // never reach the click path.
            if (!IsEnabled || (e == null) || (e.MouseDevice == null))
                return;

            // NOTE:  Capture all mouse events and provide a visual indicator for convenience
            _isCaptured = true;
            e.MouseDevice.Capture(AssociatedObject);
            AssociatedObject.Effect = Effect;
        }
    }
}
