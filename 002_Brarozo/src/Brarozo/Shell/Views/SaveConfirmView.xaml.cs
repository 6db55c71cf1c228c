using System.Windows;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for SaveConfirmView.xaml
    /// </summary>
    public partial class SaveConfirmView : Window
    {
        public SaveConfirmView()
        {
            InitializeComponent();
        }
    }
}
