namespace Brarozo.LicenseUtils.Dialogs
{
    using System.Windows.Forms;

    /// <summary>
    /// Shows a Windows Forms file dialog set up from the view model, then writes the user's answer
    /// and chosen file names back to it.
    /// </summary>
    public abstract class FileDialog<TViewModel> where TViewModel : IFileDialogViewModel
    {
        public TViewModel ViewModel { get; set; }

        protected abstract System.Windows.Forms.FileDialog Dialog { get; }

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
            ViewModel.FileName = Dialog.FileName;
            ViewModel.FileNames = Dialog.FileNames;
        }
    }
}
