using System.Windows;

using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc.Views
{
    /// <summary>
    /// Interaction logic for HpqcView.xaml
    /// </summary>
    public partial class HpqcView : Window
    {
        public HpqcView()
        {
            InitializeComponent();
            // Same cap as the manage-fields window: 70% of the virtual screen height.
            this.MaxHeight = System.Windows.SystemParameters.VirtualScreenHeight * 70 / 100;
        }
    }
}
