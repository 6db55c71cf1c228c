using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class RegisterSuccessView : Window
    {
        public RegisterSuccessView()
        {
            InitializeComponent();
        }
    }
}
