using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class ForgotPasswordView : Window
    {
        public ForgotPasswordView()
        {
            InitializeComponent();
        }
    }
}
