/*
 * Replaces Caliburn's ApplyValueConverter convention with a lookup keyed by the bound dependency
 * property; only Visibility has an entry, where a bool view-model property gets the
 * boolean-to-visibility converter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro.Toolkit.Conventions
{
    internal class ValueConverterManager
    {
        private static readonly Dictionary<DependencyProperty, Action<Binding, PropertyInfo>> ApplyMapping;

        /// <summary>
        /// Calling it runs the static constructor, which installs the hook.
        /// </summary>
        public static void Initialize()
        {
        }

        static ValueConverterManager()
        {
            ApplyMapping = new Dictionary<DependencyProperty, Action<Binding, PropertyInfo>>
                               {
                                   { UIElement.VisibilityProperty, OnVisibilityProperty }
                               };

            ConventionManager.ApplyValueConverter = OnApplyValueConverter;
        }

        private static void OnApplyValueConverter(Binding binding, DependencyProperty bindableProperty, PropertyInfo property)
        {
            Action<Binding, PropertyInfo> action;

            // Properties without an entry return here, so this hook sets no converter for them.
            if (ApplyMapping.TryGetValue(bindableProperty, out action) == false) return;

            action(binding, property);
        }

        private static void OnVisibilityProperty(Binding binding, PropertyInfo property)
        {
            // Only bool itself passes this check; a bool? property is left without a converter.
            if (typeof (bool).IsAssignableFrom(property.PropertyType))
            {
                binding.Converter = ConventionManager.BooleanToVisibilityConverter;
                return;
            }
        }
    }
}
