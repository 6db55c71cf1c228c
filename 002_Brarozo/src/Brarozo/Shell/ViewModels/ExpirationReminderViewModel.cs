/*
 * A dialog model that states how many licence days remain and offers a purchase page. The caller
 * sets DaysToBeExpired before showing it and reads DoNotDisplayAgain after it closes.
 */
using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Tells how many days the licence has left; the caller reads DoNotDisplayAgain afterwards.
    /// </summary>
    internal class ExpirationReminderViewModel : Screen
    {
        public ExpirationReminderViewModel()
        {
            DisplayName = Strings.WarningDialog_DisplayName;
        }

        public int DaysToBeExpired { get; set; }

        public bool DoNotDisplayAgain { get; set; }

        public string Message
        {
            // The second format argument pluralises the day word: 1 gives an empty suffix, 5 gives
            // "s".
            get { return string.Format(Strings.ExpirationReminder_Text, DaysToBeExpired, DaysToBeExpired == 1 ? string.Empty : "s"); }
        }

        public void Purchase()
        {
            WindowUtils.ShowOnBrowser(OnlineUrl.PurchasePage);
        }

        public void Close()
        {
            TryClose(true);
        }
    }
}
