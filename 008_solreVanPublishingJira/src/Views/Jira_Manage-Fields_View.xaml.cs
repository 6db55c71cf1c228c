/*
 * Opens the field management window with its height capped at 70 percent of the virtual screen.
 */
using System.Windows;

namespace solreVan.Publishing.Jira.Views {
    public partial class JiraManageFieldsView : Window {
        public JiraManageFieldsView() {
                        InitializeComponent();
            this.MaxHeight = SystemParameters.VirtualScreenHeight*70.0/100.0;
        }
              }
}
