using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            // Loads the XAML layout; the window needs no other setup.
            InitializeComponent(); 
        }

        
    }
}
