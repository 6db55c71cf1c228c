/*
 * A WPF combo box that offers a fixed palette of colours and exposes the chosen one as the
 * bindable SelectedColor. When its template is applied it refills Items from the palette, dropping
 * fully transparent entries when PickerType is Text. Each item is wrapped in a ColorPickerItem
 * built with the current PickerType, and each selection change copies the selected Color into
 * SelectedColor.
 */
using Brarozo.Shell.Views.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace A
{
    internal class ColorPickerComboBox : ComboBox //uses ColorPickerItem object
    {
        /// <summary>
        /// Red until a selection is made; a selection writes this value, but writing it here does
        /// not move the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty
            = DependencyProperty.Register("SelectedColor",
                                          typeof(Color), typeof(ColorPickerComboBox),
                                          new FrameworkPropertyMetadata(Colors.Red));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Read only when the template is applied and when item containers are created.
        /// </summary>
        public static readonly DependencyProperty PickerTypeProperty
            = DependencyProperty.Register("PickerType",
                                          typeof(PickerType), typeof(ColorPickerComboBox),
                                          new UIPropertyMetadata(PickerType.Fill));

        public PickerType PickerType
        {
            get { return (PickerType)GetValue(PickerTypeProperty); }
            set { SetValue(PickerTypeProperty, value); }
        }

        /// <summary>
        /// The colours offered; the transparent one means no colour.
        /// </summary>
        private static readonly Color[] Palette =
        {
            Colors.Transparent, Colors.Black, Colors.White, Colors.Gray, Colors.Red, Colors.Orange,
            Colors.Yellow, Colors.LightYellow, Colors.Green, Colors.Blue, Colors.Purple, Colors.Brown
        };

        static ColorPickerComboBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPickerComboBox), new FrameworkPropertyMetadata(typeof(ColorPickerComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Clearing first keeps a second template application from adding the palette twice.
            Items.Clear();
            foreach (Color c in Palette)
            {
                // Alpha 0 marks the transparent "no colour" entry, so Text mode offers 11 of the
                // 12 colours.
                if (c.A == 0 && PickerType == PickerType.Text)
                    continue;

                Items.Add(c);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ColorPickerItem(PickerType);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items are plain Color values, so each one gets a new ColorPickerItem from
            // GetContainerForItemOverride.
            return item is ColorPickerItem;
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // When the selection is cleared, SelectedItem is null, so SelectedColor keeps its last
            // value.
            if (SelectedItem is Color)
                SelectedColor = (Color)SelectedItem;
        }
    }
}
