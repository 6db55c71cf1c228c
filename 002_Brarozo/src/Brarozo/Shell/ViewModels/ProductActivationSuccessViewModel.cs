/*
 * Confirms a finished activation: the message shows the expiry date for the pro edition and a
 * plain success text otherwise.
 */
using System;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.ViewModels
{
    internal class ProductActivationSuccessViewModel : Screen
    {
        public ProductActivationSuccessViewModel()
        {
            DisplayName = Strings.ProductActivationView_DisplayName;
        }

        public bool ShowTutorialLink { get; set; }

        public bool IsFirstTimeUse { get; set; }

        public bool IsProEdition { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string Message
        {
            // ExpirationDate is read only when IsProEdition is true, so a free activation can
            // leave it at its default.
            get { return IsProEdition ? string.Format(Strings.Message_Expire_Date_Text, ExpirationDate) : Strings.FreeActivationSucceeded; }
        }

        public void Close()
        {
            TryClose(true);
        }
    }
}
