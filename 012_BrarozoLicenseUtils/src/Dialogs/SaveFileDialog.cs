/*
 * Adapts the Windows Forms save-file dialog to a save-file view model: options flow from the view
 * model into one dialog instance when binding, and the chosen filter index flows back after the
 * dialog is shown.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    using System.Windows.Forms;

    public class SaveFileDialog : FileDialog<ISaveFileDialogViewModel>
    {
        private readonly System.Windows.Forms.SaveFileDialog _dialog;

        public SaveFileDialog()
        {
            _dialog = new System.Windows.Forms.SaveFileDialog();
        }

        public override void ShowDialog()
        {
            base.ShowDialog();

            // Copied back after base.ShowDialog returns so the view model learns which filter the
            // user picked; it is the only value this override writes back.
            ViewModel.FilterIndex = _dialog.FilterIndex;
        }

        protected override System.Windows.Forms.FileDialog Dialog
        {
            get { return _dialog; }
        }

        protected override void BindDialogToViewModel()
        {
            base.BindDialogToViewModel();

            _dialog.AddExtension = ViewModel.AddExtension;
            _dialog.CheckFileExists = ViewModel.CheckFileExists;
            _dialog.CheckPathExists = ViewModel.CheckPathExists;
            _dialog.DefaultExt = ViewModel.DefaultExtension;
            _dialog.FileName = ViewModel.FileName;
            _dialog.Filter = ViewModel.Filter;
            _dialog.FilterIndex = ViewModel.FilterIndex;
            _dialog.InitialDirectory = ViewModel.InitialDirectory;
            _dialog.Title = ViewModel.Title;
            // Always enabled, whatever the view model holds; there is no view-model option for it.
            _dialog.AutoUpgradeEnabled = true;
            _dialog.OverwritePrompt = ViewModel.OverwritePrompt;
            _dialog.SupportMultiDottedExtensions = ViewModel.SupportMultiDottedExtensions;
        }
    }
}
