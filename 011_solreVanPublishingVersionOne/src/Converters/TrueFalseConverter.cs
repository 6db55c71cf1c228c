/*
 * Maps "true", in any letter case, to true and every other string, null or empty to false;
 * ConvertBack writes a boolean back as "true" or "false".
 */
using System;
using System.Windows.Data;

namespace solreVan.Publishing.VersionOne.Converters
{
    internal class TrueFalseConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (string) value;

            if (!string.IsNullOrEmpty(val))
            {
                if (val.ToLower() == "true")
                    return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a bool; null or any other type throws here.
            var val = (bool) value;

            if (val)
                return "true";

            return "false";
        }

        #endregion
    }
}
