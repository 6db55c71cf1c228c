using System;
using System.Windows.Data;

namespace solreVan.Publishing.Generic
{
    [ValueConversion(typeof(AttachmentOptionEnum), typeof(bool))]
    public class AttachmentOptionToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Radio button helper: true when the bound option equals ConverterParameter, which must be
        /// an AttachmentOptionEnum.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var option = (AttachmentOptionEnum) value;
            return option == (AttachmentOptionEnum) parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked button returns DoNothing (a null would set the first option) so that it
            // does not overwrite the option chosen by another button.
            if ((bool)value)
            {
                return (AttachmentOptionEnum) parameter;
            }
            return Binding.DoNothing;
        }
    }
}
