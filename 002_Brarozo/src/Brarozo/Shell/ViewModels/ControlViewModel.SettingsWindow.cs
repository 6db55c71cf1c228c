using A;
using Brarozo.Shell.App;

namespace Brarozo.Shell.ViewModels
{
    internal partial class ControlViewModel
    {
        public void ShowSettings()
        {
            Global.ShowSettings(0, SettingsSections.All);
        }
    }
}
