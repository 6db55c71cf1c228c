using System.Windows;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views
{
    public partial class ActivationView : Window
    {
        public ActivationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ActivationViewModel)DataContext).PasswordChanged(PasswordBox);
        }
    }
}
