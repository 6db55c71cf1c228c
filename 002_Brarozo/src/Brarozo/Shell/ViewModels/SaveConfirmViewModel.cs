/*
 * Backs a save confirmation window that stores the user's choice in Result, for the caller to read
 * after the window closes. Result is reset to Cancel each time a view attaches, so closing the
 * window without a button reports Cancel. The discard text depends on IsDocumentModified, which
 * has to be set before the view attaches.
 */
using System.Linq.Expressions;
using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
    internal class SaveConfirmViewModel : BaseWindowViewModel<SaveConfirmView>
    {
        private string discardString;

        public SaveConfirmViewModel()
        {
            DisplayName = Strings.DisplayName_Text;
        }

        public SaveConfirmResult Result { get; set; }

        public string DiscardString
        {
            set
            {
                if (discardString != value)
                {
                    discardString = value;
                    NotifyOfPropertyChange(() => DiscardString);
                }
            }

            get { return discardString; }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            Result = SaveConfirmResult.Cancel;

            // A modified document gets the discard text, and an unmodified one gets the
            // discard-addition text.
            if (IsDocumentModified)
            {
                DiscardString = Strings.DiscardString;
            }
            else
            {
                DiscardString = Strings.DiscardAddition;
            }
        }

        public void Save()
        {
            Result = SaveConfirmResult.Save;
            TryClose();
        }

        public void Discard()
        {
            // Discard and Append disable the window's close before closing, which Save and Cancel
            // do not do.
            Brarozo.Shell.Infrastructure.Utilities.WindowUtils.DisableClose(View);
            Result = SaveConfirmResult.Discard;
            TryClose();
        }

        public void Append()
        {
            Brarozo.Shell.Infrastructure.Utilities.WindowUtils.DisableClose(View);
            Result = SaveConfirmResult.Append;
            TryClose();
        }

        public void Cancel()
        {
            Result = SaveConfirmResult.Cancel;
            TryClose();
        }

        /// <summary>
        /// This is read only in OnViewAttached, so changing it later does not change DiscardString.
        /// </summary>
        public bool IsDocumentModified { get; set; }
    }
}
