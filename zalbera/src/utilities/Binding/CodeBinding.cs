/*
 * Lets code read and watch a bound value without a UI element. CodeBinding<T> is a
 * DependencyObject whose Value dependency property is the target of a WPF binding. Each change to
 * Value goes through the registered callback to OnValuePropertyChanged, which raises the change
 * events. Constructors either take a ready BindingBase or build a Binding from a source and a
 * path, and remember that source behind a WeakReference. The non-generic CodeBinding fixes T to
 * object and adds its own ValueChanged2 with untyped values. An attached CodeBindings list lets
 * bindings be stored on any DependencyObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace zalbera.utilities.Binding
{
    public class CodeBinding<T> : DependencyObject
    {
        public event EventHandler ValueChanged;

        public event CodeBindingValueChangedEventHandler ValueChanged2;

        public delegate void CodeBindingValueChangedEventHandler(CodeBinding<T> binding, T oldValue, T newValue);

        /// <summary>
        /// A source is recorded only when the argument is a Binding with an explicit Source, so for
        /// a binding that relies on ElementName or DataContext, PropertySource stays null.
        /// </summary>
        public CodeBinding(BindingBase bindingBase)
        {
            BindingOperations.SetBinding(this, ValueProperty, bindingBase);

            System.Windows.Data.Binding binding = bindingBase as System.Windows.Data.Binding;
            if (binding != null && binding.Source != null)
            {
                _propertySource = new WeakReference(binding.Source);
            }
        }

        public CodeBinding(T source, string propertyPath,
            BindingMode bindingMode = BindingMode.OneWay)
            : this(source, new PropertyPath(propertyPath), bindingMode)
        {
        }

        public CodeBinding(DependencyObject propertySource, DependencyProperty property,
           BindingMode bindingMode = BindingMode.OneWay)
            : this(propertySource, new PropertyPath(property), bindingMode)
        {
        }

        public CodeBinding(object source, PropertyPath propertyPath,
           BindingMode bindingMode = BindingMode.OneWay)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (propertyPath == null)
                throw new ArgumentNullException("propertyPath");

            // Because of the WeakReference, PropertySource returns null once the source object has
            // been collected.
            _propertySource = new WeakReference(source);
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding
            {
                Source = source,
                Path = propertyPath
            };
            // A source that is neither a DependencyObject nor INotifyPropertyChanged cannot report
            // changes, so the requested mode is replaced by OneTime: for example, a plain object
            // with TwoWay requested is read once and never written back.
            binding.Mode = (source is DependencyObject || source is INotifyPropertyChanged
                ? bindingMode
                : BindingMode.OneTime);

            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        private readonly WeakReference _propertySource;
        public object PropertySource
        {
            get
            {
                return _propertySource != null ? _propertySource.Target : null;
            }
        }

        /// <summary>
        /// Value starts at default(T); the static callback casts the sender back to
        /// CodeBinding&lt;T&gt; and routes each change to the instance, where derived classes can
        /// hook in by override.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(T), typeof(CodeBinding<T>), new FrameworkPropertyMetadata(default(T),
               (d, e) => ((CodeBinding<T>)d).ValuePropertyChanged(e)));

        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            OnValuePropertyChanged(e);
        }

        /// <summary>
        /// ValueChanged fires first, then ValueChanged2 with the old and new values cast to T.
        /// </summary>
        protected virtual void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);

            if (ValueChanged2 != null)
                ValueChanged2(this, (T)e.OldValue, (T)e.NewValue);
        }

        [Bindable(true)]
        public T Value
        {
            get
            {
                return (T)GetValue(ValueProperty);
            }
            set
            {
                // With a TwoWay binding this writes through to the source; with OneWay, setting a
                // local value replaces the binding, as is usual in WPF.
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Registered as IList&lt;CodeBinding&gt;, the same type the accessors below use.
        /// </summary>
        public static readonly DependencyProperty CodeBindingsProperty =
           DependencyProperty.RegisterAttached("CodeBindings", typeof(IList<CodeBinding>), typeof(CodeBinding<T>),
           new UIPropertyMetadata(null));

        /// <summary>
        /// The attached property is a static field of a generic class, so each closed type such as
        /// CodeBinding&lt;object&gt; and CodeBinding&lt;int&gt; has its own separate CodeBindings
        /// slot.
        /// </summary>
        public static IList<CodeBinding> GetCodeBindings(DependencyObject obj)
        {
            return (IList<CodeBinding>)obj.GetValue(CodeBindingsProperty);
        }

        public static void SetCodeBindings(DependencyObject obj, IList<CodeBinding> value)
        {
            obj.SetValue(CodeBindingsProperty, value);
        }
    }

    public sealed class CodeBinding : CodeBinding<object>
    {
        /// <summary>
        /// This event hides the base ValueChanged2 of the same name; a subscriber reached through a
        /// CodeBinding reference gets this one, while one reached through CodeBinding&lt;object&gt;
        /// gets the base one.
        /// </summary>
        public event CodeBindingValueChangedEventHandler ValueChanged2;

        public delegate void CodeBindingValueChangedEventHandler(CodeBinding binding, object oldValue, object newValue);

        public CodeBinding(object source, string propertyPath,
            BindingMode bindingMode = BindingMode.OneWay)
            : base(source, propertyPath, bindingMode)
        {
        }

        public CodeBinding(BindingBase binding)
            : base(binding)

        {

        }

        public CodeBinding(DependencyObject propertySource, DependencyProperty property,
           BindingMode bindingMode = BindingMode.OneWay)
            : base(propertySource, property, bindingMode)
        {
        }

        public CodeBinding(object source, PropertyPath propertyPath,
           BindingMode bindingMode = BindingMode.OneWay)
            : base(source, propertyPath, bindingMode)
        {
        }

        /// <summary>
        /// Calling base first raises ValueChanged and the base ValueChanged2 before this class's
        /// ValueChanged2, so both kinds of subscriber are notified.
        /// </summary>
        protected override void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValuePropertyChanged(e);

            if (ValueChanged2 != null)
                ValueChanged2(this, e.OldValue, e.NewValue);
        }
    }
}
