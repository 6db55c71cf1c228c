/*
 * Code-behind of a WPF window, whose InitializeComponent loads and wires its XAML markup.
 */
using System.Windows;

namespace solreVan.Publishing.Jira.Views {
    public partial class JiraCustomFieldView : Window {
        public JiraCustomFieldView() {
            InitializeComponent();
        }
    }
}
