/*
 * Code-behind for the wizard's final page view; the constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Brarozo.LicenseUtils.Views
{
    /// <summary>
    /// Interaction logic for FinishView.xaml
    /// </summary>
    public partial class FinishView : UserControl
    {
        #region Ctors and Core Overrides

        public FinishView()
        {
            InitializeComponent();
        }

        #endregion Ctors and Core Overrides
    }
}
