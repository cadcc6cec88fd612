/*
 * Computes a popup's offset along one axis from a reference length and the popup's size, as a
 * multi-binding converter. Left/Top pin the popup at zero, Right/Bottom line its far edge up with
 * the end of the reference, and Center centers it. The popup size is scaled by the screen DPI
 * factor from WpfExtension.
 */
namespace Wpf.Toolkit.Converters {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using Extensions;

    public sealed class AlignPopupConverter : IMultiValueConverter {
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // NOTE This is to bypass the first time when there's no window yet: "A value that  indicates that the binding has no value to provide."
            if (values.FirstOrDefault(v => v == DependencyProperty.UnsetValue) != null) {
                // FirstOrDefault returns the UnsetValue object itself when any input is unset, so
                // a non-null result means some binding has no value yet. NaN leaves the position
                // undetermined.
                return double.NaN;
            }

            // Both inputs must be boxed doubles, or the unboxing casts throw.
            var reference = (double)values[0];
            var popupSize = (double)values[1];
            // A null parameter gives the enum's default value, and a parameter of any other type
            // throws on the cast.
            var alignment = ((PopupAlignment?)parameter).GetValueOrDefault();

            var position = 0.0;
            switch (alignment) {
                case PopupAlignment.Left:
                case PopupAlignment.Top: position = 0; break;
                case PopupAlignment.Right:
                // Example with reference 200, popup 50 and scale 1.25: Right gives 200 - 62.5 =
                // 137.5, and Center gives 100 - 31.25 = 68.75. Math.Pow with exponent 1 returns
                // the factor unchanged.
                case PopupAlignment.Bottom: position = reference - popupSize * Math.Pow(WpfExtension.DpiScaleFactor, 1); break;
                case PopupAlignment.Center:
                default: position = reference / 2 - (popupSize / 2) * Math.Pow(WpfExtension.DpiScaleFactor, 1); break;
            }

            return position;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        #endregion Methods
    }
}
