using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class ExpirationReminderView : Window
    {
        public ExpirationReminderView()
        {
            InitializeComponent();
        }
    }
}
