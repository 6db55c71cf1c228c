using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class ExportSettingsView : Window
    {
        public ExportSettingsView()
        {
            InitializeComponent();
        }
    }
}
