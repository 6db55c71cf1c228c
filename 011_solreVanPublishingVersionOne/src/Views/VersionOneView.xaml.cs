/*
 * Code-behind of a WPF window, whose InitializeComponent loads and wires its XAML markup.
 */
using System.Windows;

namespace solreVan.Publishing.VersionOne.Views
{
    public partial class VersionOneView : Window
    {
        public VersionOneView()
        {
            InitializeComponent();
        }
    }
}
