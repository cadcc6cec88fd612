/*
 * Fires the trigger's actions whenever a chosen dependency property on the attached element
 * changes. Setting Property while attached, or attaching, calls Register, which replaces any
 * earlier PropertyChangeNotifier with one bound to the new property; detaching calls Unregister.
 * Each value change reaches OnPropertyValueChanged, which passes the change arguments on to the
 * actions.
 */
using System.Windows;
using System.Windows.Interactivity;
using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Triggers
{
    /// <summary>
    /// DependencyProperty Event Trigger
    /// </summary>
    public class DependencyPropertyEventTrigger : TriggerBase<UIElement>
    {
        /// <summary>
        /// Registered as an ordinary property of the trigger; GetProperty and SetProperty just read
        /// and write it on any DependencyObject.
        /// </summary>
        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register("Property", typeof(DependencyProperty), typeof(DependencyPropertyEventTrigger),
                new FrameworkPropertyMetadata(null, OnDependencyPropertyChanged));

        /// <summary>
        /// Property Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static DependencyProperty GetProperty(DependencyObject e)
        {
            return (DependencyProperty) e.GetValue(PropertyProperty);
        }

        /// <summary>
        /// Property Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <param name="v"></param>
        public static void SetProperty(DependencyObject e, DependencyProperty v)
        {
            e.SetValue(PropertyProperty, v);
        }


        public DependencyProperty Property
        {
            get { return GetProperty(this); }
            set { SetProperty(this, value); }
        }

        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DependencyPropertyEventTrigger) d).OnDependencyPropertyChanged(
                e.OldValue as DependencyProperty, e.NewValue as DependencyProperty);
        }

        private void OnDependencyPropertyChanged(DependencyProperty old, DependencyProperty @new)
        {
            // Before attachment there is no element to watch, and OnAttached picks up any value
            // set in the meantime.
            if (AssociatedObject == null) return;
            Register(@new);
        }

        private PropertyChangeNotifier _notifier;

        private void Register(DependencyProperty property)
        {
            // The previous notifier is dropped first so that at most one watcher raises actions; a
            // null property leaves the trigger watching nothing.
            Unregister();

            if (property != null)
            {
                _notifier = new PropertyChangeNotifier(AssociatedObject, property);
                _notifier.ValueChanged += OnPropertyValueChanged;
            }
        }

        private void Unregister()
        {
            if (_notifier != null)
            {
                _notifier.ValueChanged -= OnPropertyValueChanged;
                _notifier.Dispose();
                _notifier = null;
            }
        }

        private void OnPropertyValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DependencyPropertyChangedEventArgs, holding the old and new values, becomes the
            // parameter passed to every action.
            base.InvokeActions(e);
        }

        /// <summary>オーナーにアタッチされたときのイベントハンドラです。</summary>
        protected override void OnAttached()
        {
            var p = Property;
            Register(p);
            base.OnAttached();
        }

        /// <summary>オーナーからデタッチされたときのイベントハンドラです。</summary>
        protected override void OnDetaching()
        {
            // Unsubscribing and disposing clears the notifier's binding to the element.
            Unregister();
            base.OnDetaching();
        }
    }
}
