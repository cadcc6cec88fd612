/*
 * Produces an independent copy of a visual by writing it out as XAML text and parsing that text
 * back into new objects. The copy can then be placed elsewhere, because a WPF visual can have only
 * one parent.
 */
namespace Wpf.Toolkit.Converters {
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml;

    [ValueConversion(typeof(Visual), typeof(Visual))]
    public sealed class CloneVisualConverter : IValueConverter {
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var originalContent = value as Visual;
            // Values that are not visuals, including null, are passed through unchanged.
            if (originalContent == null)
                return value;

            // The copy carries only what XamlWriter can serialize from the live object tree.
            var savedContent = XamlWriter.Save(originalContent);
            var stringReader = new StringReader(savedContent);
            var xmlReader = XmlReader.Create(stringReader);
            return (Visual)XamlReader.Load(xmlReader);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        #endregion Methods
    }
}
