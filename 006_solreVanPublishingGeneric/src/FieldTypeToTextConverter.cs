using System;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Generic
{
     [ValueConversion(typeof(Enum),typeof(string))]
    public class FieldTypeToTextConverter : IValueConverter
    {
        /// <summary>
        /// Binds to the whole FieldViewModel, not the enum, despite the declared source type;
        /// DDICTXT shows as "SingleSelect" and other types show their enum name.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fieldView = (FieldViewModel)value;
            if (fieldView.FieldType == FieldType.DDICTXT)
            {
                return "SingleSelect";
            }
            // Kinds share values under several names, where ToString may give any of them; the first
            // declared name of the kind is shown.
            return typeof(FieldType).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (FieldType)f.GetValue(null) == fieldView.FieldType).Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
