/*
 * Backs a warning dialog that offers a retry (closes with true), a cancel (closes with false), or
 * the proxy settings, which open while the dialog stays open.
 */
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    internal class GoLiteFailViewModel : Screen
    {
        public GoLiteFailViewModel()
        {
            DisplayName = Strings.WarningDialog_DisplayName;
        }

        public void TryAgain()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public void OpenProxySettings()
        {
            App.Global.ShowSettings(4, global::A.SettingsSections.Proxy);
        }
    }
}
