using System.Windows;

using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc.Views
{
    /// <summary>
    /// Interaction logic for HpqcManageFieldsView.xaml
    /// </summary>
    public partial class HpqcManageFieldsView : Window
    {
        public HpqcManageFieldsView()
        {
            InitializeComponent();
            // Caps the window at 70% of the height spanning all monitors, e.g. 1080 px gives 756
            // px.
            this.MaxHeight = System.Windows.SystemParameters.VirtualScreenHeight * 70 / 100;
        }
    }
}
