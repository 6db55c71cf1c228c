/*
 * Code-behind for a wizard page view that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brarozo.LicenseUtils.Views
{
    /// <summary>
    /// Interaction logic for DeactivateOfflineView.xaml
    /// </summary>
    public partial class DeactivateOfflineView : UserControl
    {
        public DeactivateOfflineView()
        {
            InitializeComponent();
        }
    }
}
