using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views.Editor
{
    /// <summary>
    /// Shows an annotation's ColorViewModel as a Color or a brush, and turns a picked Color back
    /// into a ColorViewModel. No colour gives the binding's fallback.
    /// </summary>
    internal class ColorViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as ColorViewModel;
            if (model == null) return DependencyProperty.UnsetValue;
            var color = Color.FromArgb(model.A, model.R, model.G, model.B);
            return targetType == typeof(Color) ? (object)color : new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color)value;
            return new ColorViewModel { A = color.A, R = color.R, G = color.G, B = color.B };
        }
    }
}
