// Stand-in for Caliburn.Micro: binding a view to its view model by the names of its elements
// (ViewModelBinder, ConventionManager) and the View attached properties, written from what the
// parts call and replace and from what their views name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Which property of a named element a same-named view-model property binds to; the most
    /// derived element type listed wins.
    /// </summary>
    public static class ConventionManager
    {
        public static IValueConverter BooleanToVisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>
        /// Called for each convention binding before it is set.
        /// </summary>
        public static Action<Binding, DependencyProperty, PropertyInfo> ApplyValueConverter = (binding, bindableProperty, property) =>
        {
            if (bindableProperty == UIElement.VisibilityProperty && typeof(bool).IsAssignableFrom(property.PropertyType))
                binding.Converter = BooleanToVisibilityConverter;
        };

        private static readonly Dictionary<Type, DependencyProperty> ElementProperties = new Dictionary<Type, DependencyProperty>
        {
            { typeof(UIElement), UIElement.VisibilityProperty },
            { typeof(TextBlock), TextBlock.TextProperty },
            { typeof(TextBox), TextBox.TextProperty },
            { typeof(ToggleButton), ToggleButton.IsCheckedProperty },
            { typeof(RangeBase), RangeBase.ValueProperty },
            { typeof(Image), Image.SourceProperty },
            { typeof(ContentControl), View.ModelProperty },
            { typeof(ItemsControl), ItemsControl.ItemsSourceProperty },
            { typeof(HeaderedItemsControl), HeaderedItemsControl.HeaderProperty },
        };

        internal static void BindProperty(FrameworkElement element, PropertyInfo property, Type modelType)
        {
            var type = element.GetType();
            while (!ElementProperties.ContainsKey(type))
                type = type.BaseType;
            var bindableProperty = ElementProperties[type];

            // A ContentControl shows values and strings as they are, and view models through their
            // view.
            if (bindableProperty == View.ModelProperty && IsPlainValue(property.PropertyType))
                bindableProperty = ContentControl.ContentProperty;

            if (BindingOperations.GetBindingBase(element, bindableProperty) != null)
                return;

            var binding = new Binding(property.Name);
            if (property.CanWrite && property.GetSetMethod() != null && bindableProperty != View.ModelProperty && bindableProperty != ItemsControl.ItemsSourceProperty)
                binding.Mode = BindingMode.TwoWay;
            if (element is TextBox)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // A view model with IDataErrorInfo validates each property it binds.
            binding.ValidatesOnDataErrors = typeof(System.ComponentModel.IDataErrorInfo).IsAssignableFrom(modelType);

            ApplyValueConverter(binding, bindableProperty, property);
            element.SetBinding(bindableProperty, binding);

            if (bindableProperty == ItemsControl.ItemsSourceProperty)
                ConfigureItems((ItemsControl)element, property, modelType);
        }

        /// <summary>
        /// Items without a template (other than values or strings) show through their own views. A selector's selection binds to
        /// "Active", "Selected" or "Current" plus the singular of the list's name, if there is one.
        /// </summary>
        private static void ConfigureItems(ItemsControl items, PropertyInfo property, Type modelType)
        {
            var itemType = property.PropertyType.GetInterfaces().Concat(new[] { property.PropertyType })
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(x => x.GetGenericArguments()[0]).FirstOrDefault();
            if (items.ItemTemplate == null && items.ItemTemplateSelector == null && string.IsNullOrEmpty(items.DisplayMemberPath)
                && (itemType == null || !IsPlainValue(itemType)))
            {
                var tabs = items as TabControl;
                if (tabs == null)
                {
                    items.ItemTemplate = ModelTemplate();
                }
                else
                {
                    var header = new FrameworkElementFactory(typeof(TextBlock));
                    header.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
                    items.ItemTemplate = new DataTemplate { VisualTree = header };
                    if (tabs.ContentTemplate == null)
                        tabs.ContentTemplate = ModelTemplate();
                }
            }

            var selector = items as Selector;
            if (selector == null || BindingOperations.GetBindingBase(selector, Selector.SelectedItemProperty) != null)
                return;

            var singular = property.Name.EndsWith("ies") ? property.Name.Substring(0, property.Name.Length - 3) + "y"
                : property.Name.EndsWith("s") ? property.Name.Substring(0, property.Name.Length - 1) : property.Name;
            var selected = new[] { "Active", "Selected", "Current" }
                .Select(x => ViewModelBinder.FindProperty(modelType, x + singular))
                .FirstOrDefault(x => x != null);
            if (selected != null)
                selector.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { Mode = BindingMode.TwoWay });
        }

        private static bool IsPlainValue(Type type)
        {
            return type.IsValueType || type == typeof(string);
        }

        private static DataTemplate ModelTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentControl));
            content.SetBinding(View.ModelProperty, new Binding());
            content.SetValue(Control.IsTabStopProperty, false);
            return new DataTemplate { VisualTree = content };
        }
    }

    /// <summary>
    /// Sets the view's DataContext, binds its named elements (once per view) and attaches the view
    /// to the model. A named element binds to the same-named model property; a named button or
    /// menu item calls the same-named method when clicked, enabled by a "Can" property if there
    /// is one.
    /// </summary>
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty IsBoundProperty =
            DependencyProperty.RegisterAttached("IsBound", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        public static Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;

                if (!(bool)element.GetValue(IsBoundProperty))
                {
                    element.SetValue(IsBoundProperty, true);
                    var type = viewModel.GetType();
                    foreach (var named in NamedElements(element))
                        BindElement(named, type);
                }
            }

            (viewModel as ViewAware)?.AttachView(view, context);
        };

        private static void BindElement(FrameworkElement element, Type modelType)
        {
            var clickable = element is ButtonBase || element is MenuItem;
            var method = clickable ? modelType.GetMethods().FirstOrDefault(x => x.Name == element.Name && x.GetParameters().Length == 0) : null;
            if (method != null)
            {
                Message.SetAttach(element, string.Format("[Event Click] = [Action {0}]", method.Name));

                var guard = FindProperty(modelType, "Can" + method.Name);
                if (guard != null && BindingOperations.GetBindingBase(element, UIElement.IsEnabledProperty) == null)
                    element.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name));
                return;
            }

            var property = FindProperty(modelType, element.Name);
            if (property != null)
                ConventionManager.BindProperty(element, property, modelType);
        }

        /// <summary>
        /// The most derived public property of the name; hidden ones are not ambiguous.
        /// </summary>
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        /// <summary>
        /// Named elements of the view's own logical tree; a nested view is left to its own model.
        /// </summary>
        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var pending = new Queue<FrameworkElement>(new[] { root });
            while (pending.Count > 0)
            {
                var element = pending.Dequeue();
                if (element != root && !string.IsNullOrEmpty(element.Name))
                    yield return element;

                if (element != root && (element is UserControl || element is Window))
                    continue;

                foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<FrameworkElement>())
                    pending.Enqueue(child);
            }
        }
    }

    /// <summary>
    /// View.Model on a ContentControl shows the model through its located and bound view.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        internal static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            if (host == null)
                return;

            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }

            var view = ViewLocator.LocateForModel(e.NewValue, d, null);
            ViewModelBinder.Bind(e.NewValue, view, null);
            host.Content = view;
        }

        /// <summary>
        /// Runs the action when the element has loaded, or at once if it already has.
        /// </summary>
        internal static void WhenLoaded(object view, Action action)
        {
            var element = view as FrameworkElement;
            if (element == null)
                return;

            if (element.IsLoaded)
            {
                action();
                return;
            }

            RoutedEventHandler handler = null;
            handler = (s, e) =>
            {
                element.Loaded -= handler;
                action();
            };
            element.Loaded += handler;
        }

        /// <summary>
        /// Closes the window holding the view; a dialog is closed through its result when one is
        /// given.
        /// </summary>
        internal static void TryCloseWindow(object view, bool? dialogResult)
        {
            var element = view as DependencyObject;
            var window = element == null ? null : element as Window ?? Window.GetWindow(element);
            if (window == null)
                return;

            if (dialogResult.HasValue && (bool)window.GetValue(IsDialogProperty))
                window.DialogResult = dialogResult;
            else
                window.Close();
        }
    }
}
