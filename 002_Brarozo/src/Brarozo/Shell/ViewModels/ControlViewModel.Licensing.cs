/*
 * Shows the About dialog modally and releases its view model back to the factory in a finally
 * block, so the release happens even if showing the dialog throws.
 */
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.ViewModels
{
    internal partial class ControlViewModel
    {
        public void ShowAbout()
        {
            var viewModel = _viewModelFactory.Resolve<AboutViewModel>();
            try
            {
                WindowUtils.ShowDialog(viewModel);
            }
            finally
            {
                _viewModelFactory.Release(viewModel);
            }
        }
    }
}
