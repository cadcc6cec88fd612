/*
 * Maps a boolean to one of two configurable Visibility values and back, with Visible for true and
 * Collapsed for false by default.
 */
namespace Wpf.Toolkit.Converters {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityExConverter : IValueConverter {
        #region Properties (2)

        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; }

        #endregion Properties

        #region Constructors (1)

        public BoolToVisibilityExConverter() {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        #endregion Constructors

        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any input that is not a bool, including null, yields null instead of a Visibility.
            return !(value is bool)
                ? null
                : ((bool)value ? TrueValue : FalseValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Matching uses the current property values. If both properties hold the same
            // Visibility, true wins, and a value matching neither gives null.
            if (object.Equals(value, TrueValue))
                return true;
            if (object.Equals(value, FalseValue))
                return false;
            return null;
        }

        #endregion Methods
    }
}
