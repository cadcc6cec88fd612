/*
 * Converts an enum value to visibility for WPF bindings: the element is shown when the value
 * equals the member named by the string parameter and hidden otherwise, and converting back
 * returns that named member whatever the incoming value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace zalbera.services.converters
{
    public class EnumVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            var parameterString = parameter as string;
            if( parameterString == null ) return DependencyProperty.UnsetValue;

            // Values that are not named members of their enum, such as a cast integer, produce no
            // value rather than Hidden.
            if( !Enum.IsDefined( value.GetType(), value ) ) return DependencyProperty.UnsetValue;
            return ( Enum.Parse( value.GetType(), parameterString ).Equals( value ) ) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            var parameterString = parameter as string;
            if( parameterString == null ) return DependencyProperty.UnsetValue;
            return Enum.Parse( targetType, parameterString );
        }
    }
}
