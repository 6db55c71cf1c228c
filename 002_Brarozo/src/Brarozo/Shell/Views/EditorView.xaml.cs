using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for EditorView
    /// </summary>
    public partial class EditorView : Window
    {
        public EditorView()
        {
            // Builds the XAML tree; named elements like Board stay null until this runs.
            InitializeComponent();

            // The board's properties are bound here, through their property objects.
            Board.SetBinding(EditorBoard.CurrentScreenProperty, new MultiBinding
            {
                Bindings = { new Binding("CurrentDocument"), new Binding("CurrentDocument.SelectedObject") },
                Converter = new SelectedScreenConverter()
            });
            Board.SetBinding(EditorBoard.CurrentDrawingToolProperty, new Binding("SelectedDrawingTool") { Mode = BindingMode.TwoWay });
            Board.SetBinding(EditorBoard.WindowLeftProperty, new Binding("WindowLeft"));
            Board.SetBinding(EditorBoard.WindowTopProperty, new Binding("WindowTop"));
            Board.SetBinding(EditorBoard.IsFreeVersionProperty, new Binding("IsFreeVersion"));
        }

        /// <summary>
        /// A tool button names its drawing tool in its Tag.
        /// </summary>
        private void OnDrawingToolClick(object sender, RoutedEventArgs e)
        {
            ((EditorViewModel)DataContext).SelectDrawingTool((string)((FrameworkElement)sender).Tag);
            Board.Focus();
        }

        /// <summary>
        /// The board shows the document's selected screen: the one selected in the tree, or the
        /// screen of a selected step or note.
        /// </summary>
        private class SelectedScreenConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                var document = values[0] as DocumentViewModel;
                return document == null ? null : document.GetSelectedScreen();
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
