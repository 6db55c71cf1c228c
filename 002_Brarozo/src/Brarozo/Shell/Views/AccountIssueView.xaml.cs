using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class AccountIssueView : Window
    {
        public AccountIssueView()
        {
            InitializeComponent();
        }
    }
}
