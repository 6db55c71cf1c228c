using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class AccountNotActivatedAtFirstTimeUseView : Window
    {
        public AccountNotActivatedAtFirstTimeUseView()
        {
            InitializeComponent();
        }
    }
}
