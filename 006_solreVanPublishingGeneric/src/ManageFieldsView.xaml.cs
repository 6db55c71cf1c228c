/*
 * Code-behind for a WPF view: loads its XAML, then caps its height.
 */
#region NameSpace Preferences
using System.Windows;
#endregion

namespace solreVan.Publishing.Generic
{
    /// <summary>
    /// Interaction logic for Managefieldsview.xaml
    /// </summary>
    public partial class ManageFieldsView
    {
        #region Constructor Method
        public ManageFieldsView()
        {
            this.InitializeComponent();
            // The cap is 70% of the all-monitor virtual screen height, e.g. 1080 gives 756.
            this.MaxHeight = SystemParameters.VirtualScreenHeight * 70 / 100;
        }
        #endregion
    }
}
