using System.Windows;

namespace solreVan.Publishing.Jira.Views {
    public partial class JiraView : Window {
        public JiraView() {
          
            InitializeComponent();
            // With SizeToContent, the window grows until 70% of the virtual screen height.
            this.MaxHeight = SystemParameters.VirtualScreenHeight*70.0/100.0;
        }
    }
}
