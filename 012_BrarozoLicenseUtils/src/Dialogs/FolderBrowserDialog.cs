/*
 * Adapts the Windows Forms folder browser to an open-folder view model, copying the description,
 * the new-folder button flag and the starting path into the one dialog instance each wrapper
 * creates.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    using System.Windows.Forms;

    public class FolderBrowserDialog : FolderDialog<IOpenFolderDialogViewModel>
    {
        private readonly System.Windows.Forms.FolderBrowserDialog _dialog;

        public FolderBrowserDialog()
        {
            _dialog = new System.Windows.Forms.FolderBrowserDialog();
        }

        protected override System.Windows.Forms.FolderBrowserDialog Dialog
        {
            get { return _dialog; }
        }

        protected override void BindDialogToViewModel()
        {
            base.BindDialogToViewModel();

            _dialog.Description = ViewModel.Description;
            _dialog.ShowNewFolderButton = ViewModel.ShowNewFolderButton;

            // A null or empty directory is skipped, so the dialog keeps whatever SelectedPath it
            // already holds instead of being cleared.
            if (!string.IsNullOrEmpty(ViewModel.InitialDirectory))
            {
                _dialog.SelectedPath = ViewModel.InitialDirectory;
            }
        }
    }
}
