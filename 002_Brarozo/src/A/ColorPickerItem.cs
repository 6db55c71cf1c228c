using System.Windows;
using System.Windows.Controls;
using Brarozo.Shell.Views.Controls;

namespace A
{
    /// <summary>
    /// One colour in a colour picker's list, made for the picker's kind (fill, border or text).
    /// </summary>
    internal class ColorPickerItem : ComboBoxItem
    {
        static ColorPickerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPickerItem), new FrameworkPropertyMetadata(typeof(ColorPickerItem)));
        }

        public ColorPickerItem(PickerType pickerType)
        {
            PickerType = pickerType;
        }

        public PickerType PickerType { get; private set; }
    }
}
