using System.Windows;

namespace Brarozo.Shell.Views
{
    public partial class InternetConnectionProblemView : Window
    {
        public InternetConnectionProblemView()
        {
            InitializeComponent();
        }
    }
}
