/*
 * Lets a boolean control stand for one enum value, named in the binding parameter, by comparing
 * names in one direction and parsing the parameter in the other.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brarozo.LicenseUtils.Views.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Case-insensitive name match: TaskEnum.ImportLicense with the parameter
            // "importlicense" gives true.
            return value.ToString().ToLowerInvariant() == parameter.ToString().ToLowerInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked control returns DoNothing so the source keeps the value set by
            // whichever control was checked.
            if (value is bool && (bool)value)
                return Enum.Parse(targetType, parameter.ToString(), true);
            return Binding.DoNothing;
        }
    }
}
