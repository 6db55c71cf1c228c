/*
 * Maps an attachment option to visibility for a one-way binding. The parameter must be an array of
 * AttachmentOptionEnum values.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace solreVan.Publishing.Generic
{
    [ValueConversion(typeof(AttachmentOptionEnum), typeof(Visibility))]
    public class AttachmentOptionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var attachOption = (AttachmentOptionEnum)value;
            var conditions = (AttachmentOptionEnum[])parameter;
            var canShow = false;
            foreach (var condition in conditions)
            {
                if (condition == attachOption)
                {
                    canShow = true;
                    break;
                }
            }

            // The result is Visible when the bound option is one of the listed options. Otherwise
            // it is Collapsed, which includes an empty array.
            return canShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
