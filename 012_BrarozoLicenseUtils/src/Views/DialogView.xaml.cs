/*
 * Dialog window code-behind that, once loaded, reads the bound DialogViewModel to choose which
 * button answers Enter and which answers Escape.
 */
using System.Windows.Controls;
using System.Windows;
using Brarozo.LicenseUtils.ViewModels;

namespace Brarozo.LicenseUtils.Views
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

        /// <summary>
        /// OK takes Enter ahead of Yes, and Cancel takes Escape ahead of No, matching the button
        /// sets the view model can expose.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast assumes the DataContext was set to a DialogViewModel before Loaded fires.
            var dialog = (DialogViewModel)DataContext;
            if (dialog.IsOK)
            {
                OK.IsDefault = true;
                OK.Focus();
            }
            else if (dialog.IsYes)
            {
                Yes.IsDefault = true;
                Yes.Focus();
            }

            if (dialog.IsCancel)
            {
                Cancel.IsCancel = true;
            }
            else if (dialog.IsNo)
            {
                No.IsCancel = true;
            }
        }
    }
}
