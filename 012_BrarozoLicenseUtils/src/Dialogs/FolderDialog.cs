namespace Brarozo.LicenseUtils.Dialogs
{
    using System.Windows.Forms;

    /// <summary>
    /// Shows a Windows Forms folder dialog set up from the view model, then writes the user's
    /// answer and chosen folder back to it.
    /// </summary>
    public abstract class FolderDialog<TViewModel> where TViewModel : IOpenFolderDialogViewModel
    {
        public TViewModel ViewModel { get; set; }

        protected abstract System.Windows.Forms.FolderBrowserDialog Dialog { get; }

        /// <summary>
        /// Subclasses copy the view model's settings onto their dialog.
        /// </summary>
        protected virtual void BindDialogToViewModel()
        {
        }

        public virtual void ShowDialog()
        {
            BindDialogToViewModel();
            ViewModel.Result = Dialog.ShowDialog() == DialogResult.OK;
            ViewModel.SelectedPath = Dialog.SelectedPath;
        }
    }
}
