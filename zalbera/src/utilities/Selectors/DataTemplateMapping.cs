using System;
using System.Windows;
using System.Windows.Markup;

namespace zalbera.utilities.Selectors
{
    /// <summary>
    /// Holds a type or value to <see cref="DataTemplate"/> mapping configuration.
    /// </summary>
    [ContentProperty("DataTemplate")]
    public class DataTemplateMapping
    {
        /// <summary>
        /// Gets or sets the type details are in. Used when the View should be applied to a specific type.
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets or sets the value details are in. Used when the View should be applied to a value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> that will be applied on when the <see cref="DataType"/> is matched.
        /// </summary>
        public DataTemplate DataTemplate { get; set; }
    }
}
