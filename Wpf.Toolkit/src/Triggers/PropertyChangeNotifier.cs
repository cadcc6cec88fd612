using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Wpf.Toolkit.Triggers
{
    /// <summary>
    ///     Notify changes in a property's value through a change handler.
    /// </summary>
    /// <remarks>
    ///     This allows you to use the DP's metadata changed handler with
    ///     DPs which already have a change handler defined in their metadata,
    ///     with DPs for which you can't normally add a change handler, such
    ///     as an inherited or read-only property, or with a property on a
    ///     source you otherwise don't control.
    /// </remarks>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        /// <summary>
        /// DependencyProperty Definition
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier),
                new FrameworkPropertyMetadata(null, OnValueChanged));

        /// <summary>
        /// Held weakly, so Source can report null once the watched object has been collected.
        /// </summary>
        private readonly WeakReference _source;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangeNotifier" /> class.
        /// </summary>
        /// <param name="source">
        ///     The object to be watched for changes.
        /// </param>
        /// <param name="path">
        ///     The property to watch.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <i>source</i> or <i>property</i> is <c>null</c>.
        /// </exception>
        public PropertyChangeNotifier(DependencyObject source, string path)
            : this(source, new PropertyPath(path))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangeNotifier" /> class.
        /// </summary>
        /// <param name="source">
        ///     The object to be watched for changes.
        /// </param>
        /// <param name="property">
        ///     The property to watch.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <i>source</i> or <i>property</i> is <c>null</c>.
        /// </exception>
        public PropertyChangeNotifier(DependencyObject source, DependencyProperty property)
            : this(source, new PropertyPath(property))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangeNotifier" /> class.
        /// </summary>
        /// <param name="source">
        ///     The object to be watched for changes.
        /// </param>
        /// <param name="property">
        ///     The property to watch.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <i>source</i> or <i>property</i> is <c>null</c>.
        /// </exception>
        public PropertyChangeNotifier(DependencyObject source, PropertyPath property)
        {
            // Both arguments are checked before any binding is built.
            if (null == source)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (null == property)
            {
                throw new ArgumentNullException(nameof(property));
            }
            _source = new WeakReference(source);
            // One-way binding from the watched property into Value, so every change of the source
            // passes through OnValueChanged. Setting the binding already copies the current value,
            // but no one can have subscribed to ValueChanged yet, so that first change is not
            // reported.
            var binding = new Binding
            {
                Path = property,
                Mode = BindingMode.OneWay,
                Source = source
            };

            // Bind to the specified property
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        /// <summary>
        /// Property Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static object GetValueProperty(DependencyObject e)
        {
            return e.GetValue(ValueProperty);
        }

        /// <summary>
        /// Property Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <param name="v"></param>
        public static void SetValueProperty(DependencyObject e, object v)
        {
            e.SetValue(ValueProperty, v);
        }

        [Bindable(true)]
        public object Value
        {
            get { return GetValueProperty(this); }
            set { SetValueProperty(this, value); }
        }

        /// <summary>
        ///     Notification that the value of the target property has changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ValueChanged;
        /// <summary>
        /// Static metadata callback that forwards to the notifier whose Value changed.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyChangeNotifier)d).OnValueChanged(e);
        }

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // Notify listener of the change
            RaiseValueChangedEvent(e);
        }

        /// <summary>
        ///     Object on which this notifier is watching for changes.
        /// </summary>
        /// <remarks>
        ///     This may return <c>null</c> if the <see cref="Source" />
        ///     has been reclaimed by the garbage collector.
        /// </remarks>
        public DependencyObject Source
        {
            get
            {
                // Any exception from the weak reference is reported as a missing source. A target
                // collected after the IsAlive check still yields null through the cast.
                try
                {
                    return _source.IsAlive ? _source.Target as DependencyObject : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private void RaiseValueChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            // Raised with this notifier as sender. The change arguments are passed on unchanged.
            var handler = ValueChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        ///     Called to release the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Clear our bindings, so we don't leak.
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
