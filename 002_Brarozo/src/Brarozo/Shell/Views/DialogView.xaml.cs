/*
 * Once loaded, the dialog reads its DialogViewModel to pick which button answers Enter and which
 * answers Escape.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : Window
    {
        public DialogView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must already be a DialogViewModel by Loaded, or this cast throws.
            var context = (ViewModels.DialogViewModel)this.DataContext;

            // OK wins over Yes as the Enter button and also takes focus.
            if (context.IsOK)
            {
                ButtonOK.IsDefault = true;
                ButtonOK.Focus();
            }
            else if (context.IsYes)
            {
                ButtonYes.IsDefault = true;
                ButtonYes.Focus();
            }
            // This is independent of the Enter choice, and Cancel wins over No for Escape.
            if (context.IsCancel)
            {
                ButtonCancel.IsCancel = true;
            }
            else if (context.IsNo)
            {
                ButtonNo.IsCancel = true;
            }

        }
    }
}
