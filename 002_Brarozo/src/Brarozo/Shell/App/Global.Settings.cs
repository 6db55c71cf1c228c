/*
 * Holds the settings service and opens the settings window modally on a chosen tab, with only the
 * given sections enabled.
 */
using A;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.App
{
    internal static partial class Global
    {
        public static IOptionSettingsService SettingService { get; set; }

        /// <summary>
        /// Shows the settings window on a tab, with the given sections.
        /// </summary>
        public static bool? ShowSettings(int tab, SettingsSections section)
        {
            var viewModel = ViewModelFactory.Resolve<SettingsViewModel>();
            // The finally hands the view model back to the factory even if showing the dialog
            // throws; the dialog result, null, true or false, passes straight through.
            try
            {
                viewModel.TabIndex = tab;
                viewModel.DisableSettingsExcept(section);
                return Brarozo.Shell.Infrastructure.Utilities.WindowUtils.ShowDialog(viewModel);
            }
            finally
            {
                ViewModelFactory.Release(viewModel);
            }
        }
    }
}
