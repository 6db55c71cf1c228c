/*
 * Offers retry, close, or a switch to offline activation after an online activation fails, passing
 * the entered e-mail and code on to the offline dialog.
 */
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The licence service could not be reached during a pro activation. Retry closes with true,
    /// Close with false; OfflineActivation opens the offline activation dialog.
    /// </summary>
    internal class ProductActivationFailViewModel : Screen
    {
        private readonly Infrastructure.CaliburnExtensions.IViewModelFactory viewModelFactory;

        public ProductActivationFailViewModel(Infrastructure.CaliburnExtensions.IViewModelFactory viewModelFactory)
        {
            this.viewModelFactory = viewModelFactory;
            DisplayName = Strings.WarningDialog_DisplayName;
        }

        public string Email { get; set; }

        public string ActivationCode { get; set; }

        public void Retry()
        {
            TryClose(true);
        }

        public void OfflineActivation()
        {
            // The dialog resolved here is released in the finally block, even if showing it
            // throws.
            var viewModel = viewModelFactory.Resolve<OfflineActivationViewModel>();
            viewModel.Email = Email;
            viewModel.ActivationCode = ActivationCode;
            try
            {
                // Only a confirmed offline request closes this window, with false, the same result
                // as Close; a cancelled offline dialog leaves it open.
                if (Infrastructure.Utilities.WindowUtils.ShowDialog(viewModel) == true)
                {
                    TryClose(false);
                }
            }
            finally
            {
                viewModelFactory.Release(viewModel);
            }
        }

        public void Close()
        {
            TryClose(false);
        }
    }
}
