/*
 * Last wizard page, holding only a change-notifying message for its view. MainViewModel treats an
 * active instance of this type as the finished state, which enables Finish and disables Previous
 * and Cancel.
 */
using Caliburn.PresentationFramework;

namespace Brarozo.LicenseUtils.ViewModels
{
    internal class FinishViewModel : WizardViewModelBase
    {
        private string _message;

        #region Members

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    NotifyOfPropertyChange(() => Message);
                }
            }
        }

        #endregion Members

        #region Ctors and Core Overrides

        public FinishViewModel()
        {
            DisplayName = "Congratulation!";
        }

        #endregion Ctors and Core Overrides
    }
}
