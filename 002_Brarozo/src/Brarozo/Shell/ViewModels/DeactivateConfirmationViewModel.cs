/*
 * Backs a confirmation dialog that shows a machine's name, ID, OS version, activation code and
 * expiration date, and closes with true on Confirmed or with false on Cancel.
 */
using System;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    internal class DeactivateConfirmationViewModel : Screen
    {
        public DeactivateConfirmationViewModel()
        {
            DisplayName = Strings.WarningView_DisplayName;
        }

        public string ComputerName{ get; set; }

        public string ComputerID{ get; set; }

        public string OSVersion { get; set; }

        public string ActivationCode { get; set; }

        public DateTime ExpirationDate { get; set; }

        public void Cancel()
        {
            TryClose(false);
        }

        public void Confirmed()
        {
            TryClose(true);
        }
    }
}
