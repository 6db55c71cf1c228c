using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class DeactivateConfirmationView : Window
    {
        public DeactivateConfirmationView()
        {
            InitializeComponent();
        }
    }
}
