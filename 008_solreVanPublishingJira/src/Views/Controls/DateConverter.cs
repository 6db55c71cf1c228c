/*
 * Converts nullable dates to text and back for WPF bindings, using the binding parameter as the
 * format pattern.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace solreVan.Publishing.Jira.Views.Controls {
    public class DateConverter : IValueConverter {
        public object Convert(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture) {
            DateTime? theDate = value as DateTime?;
            if (theDate != null) {
                string datePattern = parameter as String;
                // A null parameter gives the default date format; the culture argument is ignored,
                // so the current culture applies.
                return theDate.Value.ToString(datePattern);
            }
            return null;
        }

        public object ConvertBack(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture) {
            try {
                string strValue = value as String;
                // Empty text returns null and clears the date; text that cannot be parsed returns
                // UnsetValue, so the bound source is left unchanged.
                if (!String.IsNullOrEmpty(strValue)) {
                    DateTime result = DateTime.Parse(strValue);
                    return result;
                }
                return null;
            } catch {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
