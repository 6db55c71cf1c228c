using System.Windows.Controls;

namespace Brarozo.LicenseUtils.Views
{
    /// <summary>
    /// Interaction logic for ImportLicenseView.xaml
    /// </summary>
    public partial class ImportLicenseView : UserControl
    {
        /// <summary>
        /// Code-behind only; layout and bindings come from the XAML.
        /// </summary>
        public ImportLicenseView()
        {
            InitializeComponent();
        }
    }
}
