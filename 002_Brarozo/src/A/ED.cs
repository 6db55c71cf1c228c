using System.Windows;
using System.Windows.Controls;
using Brarozo.Shell.Views.Controls;

namespace A
{
    /// <summary>
    /// One colour in a colour picker's list, made for the picker's kind (fill, border or text).
    /// </summary>
    internal class ED : ComboBoxItem
    {
        static ED()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ED), new FrameworkPropertyMetadata(typeof(ED)));
        }

        public ED(PickerType pickerType)
        {
            PickerType = pickerType;
        }

        public PickerType PickerType { get; private set; }
    }
}
