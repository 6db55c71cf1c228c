using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The licence service could not be reached during a deactivation. Retry closes with true;
    /// OfflineDeactivation closes with false and leaves ChooseToDeactivateOffline set.
    /// </summary>
    internal class ProductDeactivationFailViewModel : Screen
    {
        public ProductDeactivationFailViewModel()
        {
            DisplayName = Strings.WarningDialog_DisplayName;
        }

        public bool ChooseToDeactivateOffline { get; private set; }

        public void Retry()
        {
            TryClose(true);
        }

        public void OfflineDeactivation()
        {
            ChooseToDeactivateOffline = true;
            TryClose(false);
        }

        public void Close()
        {
            TryClose(false);
        }
    }
}
