using System.Windows;

namespace solreVan.Publishing.Jira.Views {
    public partial class JiraView : Window {
        public JiraView() {
          
            InitializeComponent();
            // With SizeToContent, the window grows until 70% of the virtual screen height.
            this.MaxHeight = SystemParameters.VirtualScreenHeight*70.0/100.0;
            // A project or issue type picked by the user reloads its details through the view model.
            Projects.SelectionChanged += (s, e) => (DataContext as ViewModels.JiraViewModel)?.LoadProjectDetails();
            IssueTypes.SelectionChanged += (s, e) => (DataContext as ViewModels.JiraViewModel)?.LoadIssueTypeDetails();
        }
    }
}
