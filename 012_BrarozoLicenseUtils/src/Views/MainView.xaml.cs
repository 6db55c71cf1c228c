using System.Windows;

namespace Brarozo.LicenseUtils.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        /// <summary>
        /// Code-behind only; layout and bindings come from the XAML.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
