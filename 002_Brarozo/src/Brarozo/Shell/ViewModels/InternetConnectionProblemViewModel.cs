/*
 * Backs a connection-problem window whose only action closes it with true and then opens the proxy
 * section of the settings.
 */
using Brarozo.Shell.Services.Licensing;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
    public class InternetConnectionProblemViewModel : Brarozo.Shell.Infrastructure.CaliburnExtensions.BaseWindowViewModel<InternetConnectionProblemView>
    {
        public InternetConnectionProblemViewModel()
        {
            DisplayName = Strings.GoLiteFailView_DisplayName;
        }

        public void OpenProxySettings()
        {
            TryClose(true);
            App.Global.ShowSettings(4, global::A.SettingsSections.Proxy);
        }

    }
}
