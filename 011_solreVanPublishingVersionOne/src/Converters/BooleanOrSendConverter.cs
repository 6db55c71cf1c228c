/*
 * Converts between a string and a boolean for WPF bindings. Convert yields true only for "true" in
 * any letter case, and false for null, empty or any other text. ConvertBack turns a boolean back
 * into "true" or "false".
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace solreVan.Publishing.VersionOne.Converters
{
    [ValueConversion(typeof (Color), typeof (String))]
    public class BooleanOrSendConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast and ends as false, while a value of any other type
            // throws InvalidCastException.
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
            var val = (bool) value;

            if (val)
                return "true";

            return "false";
        }

        #endregion
    }
}
