using System.Windows;

// ReSharper disable once CheckNamespace
namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : Window
    {
        public UpdateView()
        {
            // Builds the layout declared in UpdateView.xaml; skipping it leaves the window empty.
            InitializeComponent();
        }
    }
}
