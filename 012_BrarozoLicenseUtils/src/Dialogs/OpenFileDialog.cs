/*
 * Wraps one Windows Forms open-file dialog per instance, exposes it to the generic base through
 * Dialog, and copies each view-model option onto it when binding.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    using System.Windows.Forms;

    public class OpenFileDialog : FileDialog<IOpenFileDialogViewModel>
    {
        private readonly System.Windows.Forms.OpenFileDialog _openFileDialog;

        public OpenFileDialog()
        {
            _openFileDialog = new System.Windows.Forms.OpenFileDialog();
        }
        
        protected override System.Windows.Forms.FileDialog Dialog
        {
            get { return _openFileDialog; }
        }

        protected override void BindDialogToViewModel()
        {
            // Base binding runs first, so the assignments below win for any property that both
            // set.
            base.BindDialogToViewModel();

            _openFileDialog.AddExtension = ViewModel.AddExtension;
            _openFileDialog.CheckFileExists = ViewModel.CheckFileExists;
            _openFileDialog.CheckPathExists = ViewModel.CheckPathExists;
            _openFileDialog.DefaultExt = ViewModel.DefaultExtension;
            _openFileDialog.FileName = ViewModel.FileName;
            _openFileDialog.Filter = ViewModel.Filter;
            _openFileDialog.InitialDirectory = ViewModel.InitialDirectory;
            // MultiSelect is read from the open-file view model, which is why this wrapper is
            // typed to IOpenFileDialogViewModel rather than the shared file-dialog settings.
            _openFileDialog.Multiselect = ViewModel.MultiSelect;
            _openFileDialog.Title = ViewModel.Title;
        }
    }
}
