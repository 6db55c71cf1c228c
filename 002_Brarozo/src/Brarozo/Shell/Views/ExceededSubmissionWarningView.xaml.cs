using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class ExceededSubmissionWarningView : Window
    {
        public ExceededSubmissionWarningView()
        {
            InitializeComponent();
        }
    }
}
