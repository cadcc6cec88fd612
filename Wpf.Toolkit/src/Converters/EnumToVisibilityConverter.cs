/*
 * Turns a bound enum value into MatchedValue when it equals the enum passed as the converter
 * parameter, and into NotMatchedValue otherwise.
 */
namespace Wpf.Toolkit.Converters {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(Enum), typeof(Visibility))]
    public sealed class EnumToVisibilityConverter : IValueConverter {
        #region Properties (2)

        public Visibility MatchedValue { get; set; }

        public Visibility NotMatchedValue { get; set; }

        #endregion Properties

        #region Constructors (1)

        public EnumToVisibilityConverter() {
            MatchedValue = Visibility.Visible;
            NotMatchedValue = Visibility.Collapsed;
        }

        #endregion Constructors
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Input that is not an enum, including null, yields null.
            if (!(value is System.Enum))
                return null;

            // Only a null parameter throws. A parameter that is not an enum passes this check and
            // never equals the value, so the result is NotMatchedValue.
            if (parameter == null && !(parameter is Enum))
                throw new ArgumentNullException("parameter");

            // object.Equals compares boxed enums by type and value, so a member of a different
            // enum type with the same number does not match.
            return object.Equals(value, parameter) ? MatchedValue : NotMatchedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        #endregion Methods
    }
}
