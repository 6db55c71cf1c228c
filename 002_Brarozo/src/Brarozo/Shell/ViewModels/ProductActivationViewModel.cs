using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Shown at start when the licence check requires activation. Activate opens the activation
    /// window; closing with false (Cancel) ends the program.
    /// </summary>
    internal class ProductActivationViewModel : Screen
    {
        public ProductActivationViewModel()
        {
            DisplayName = Strings.ProductActivationView_DisplayName;
        }

        public string Message
        {
            get { return Strings.ProductActivationRequired; }
        }

        public void Activate()
        {
            if (App.Global.LicensingAgent.ShowActivation(false, GetView(null) as System.Windows.Window) == true)
            {
                TryClose(true);
            }
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
