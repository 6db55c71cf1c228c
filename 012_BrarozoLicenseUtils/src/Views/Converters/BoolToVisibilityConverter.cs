/*
 * Converts a boolean binding into a Visibility and back. False maps to Collapsed or Hidden
 * depending on CollapseWhenInvisible, which the parameterless constructor sets to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brarozo.LicenseUtils.Views.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    internal class BoolToVisibilityConverter : IValueConverter
    {
        #region Ctors

        public BoolToVisibilityConverter() : this(true) { }

        public BoolToVisibilityConverter(Boolean collapseWhenInvisible)
        {
            CollapseWhenInvisible = collapseWhenInvisible;
        }

        #endregion Ctors

        #region Members

        public Boolean CollapseWhenInvisible { get; set; }

        /// <summary>
        /// Collapsed removes the element from layout, while Hidden keeps its space but does not
        /// draw it.
        /// </summary>
        public Visibility FalseVisibility
        {
            get
            {
                return CollapseWhenInvisible ? Visibility.Collapsed : Visibility.Hidden;
            }
        }

        #endregion Members

        #region IValueConverter Implementations

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is treated like false; a non-bool value makes the cast throw.
            if (value == null) return FalseVisibility;
            return (bool)value ? Visibility.Visible : FalseVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true, so Hidden and Collapsed both give false, and null
            // gives true.
            return value == null || (Visibility)value == Visibility.Visible;
        }

        #endregion IValueConverter Implementations
    }
}
