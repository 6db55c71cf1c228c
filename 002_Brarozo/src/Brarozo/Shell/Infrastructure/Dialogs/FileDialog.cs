/*
 * Adapts Windows Forms file and folder dialogs to view models. ShowDialog copies the model's
 * options onto the dialog, shows it modally, stores in Result whether the user pressed OK, and
 * only on OK copies the chosen names or folder back. Each concrete class creates its Forms dialog
 * lazily through Dialog and reuses it on later shows, extending the copy steps for its own
 * options.
 */
using System.Windows.Forms;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    /// <summary>
    /// A Windows Forms file dialog driven by its view model: the model's options are copied onto
    /// the dialog before it is shown, and the chosen names and the result back onto the model.
    /// </summary>
    public abstract class FileDialog<TViewModel> where TViewModel : IFileDialogViewModel
    {
        /// <summary>
        /// Must be set before ShowDialog; DialogFactory does this when it creates the dialog.
        /// </summary>
        public TViewModel ViewModel { get; set; }

        protected abstract System.Windows.Forms.FileDialog Dialog { get; }

        protected virtual void BindDialogToViewModel()
        {
            Dialog.AddExtension = ViewModel.AddExtension;
            Dialog.CheckFileExists = ViewModel.CheckFileExists;
            Dialog.CheckPathExists = ViewModel.CheckPathExists;
            Dialog.DefaultExt = ViewModel.DefaultExtension;
            Dialog.FileName = ViewModel.FileName;
            Dialog.Filter = ViewModel.Filter;
            Dialog.InitialDirectory = ViewModel.InitialDirectory;
            Dialog.Title = ViewModel.Title;
        }

        protected virtual void BindViewModelToDialog()
        {
            ViewModel.FileName = Dialog.FileName;
            // FileNames holds every chosen file and FileName the first, so a single choice gives
            // one element in both.
            ViewModel.FileNames = Dialog.FileNames;
        }

        public bool? ShowDialog()
        {
            BindDialogToViewModel();
            // Result is always true or false after a show, never null, though its type allows
            // null.
            ViewModel.Result = Dialog.ShowDialog() == DialogResult.OK;
            // On cancel the copy-back is skipped, so the model keeps the names it held before the
            // dialog opened.
            if (ViewModel.Result == true) BindViewModelToDialog();
            return ViewModel.Result;
        }
    }

    /// <summary>
    /// The folder dialog counterpart of FileDialog.
    /// </summary>
    public abstract class FolderDialog<TViewModel> where TViewModel : IOpenFolderDialogViewModel
    {
        public TViewModel ViewModel { get; set; }

        protected abstract System.Windows.Forms.FolderBrowserDialog Dialog { get; }

        protected virtual void BindDialogToViewModel()
        {
            Dialog.Description = ViewModel.Description;
            Dialog.ShowNewFolderButton = ViewModel.ShowNewFolderButton;
            // An empty initial directory keeps the dialog's own default selection.
            if (!string.IsNullOrEmpty(ViewModel.InitialDirectory)) Dialog.SelectedPath = ViewModel.InitialDirectory;
        }

        public bool? ShowDialog()
        {
            BindDialogToViewModel();
            ViewModel.Result = Dialog.ShowDialog() == DialogResult.OK;
            // The chosen path is copied only after OK; on cancel SelectedPath keeps its earlier
            // value.
            if (ViewModel.Result == true) ViewModel.SelectedPath = Dialog.SelectedPath;
            return ViewModel.Result;
        }
    }

    public class OpenFileDialog : FileDialog<IOpenFileDialogViewModel>
    {
        /// <summary>
        /// Made when first shown.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog _dialog;

        protected override System.Windows.Forms.FileDialog Dialog
        {
            // The same Forms dialog serves every show of this wrapper, so options not rewritten by
            // the binding keep their earlier values.
            get { return _dialog ?? (_dialog = new System.Windows.Forms.OpenFileDialog()); }
        }

        protected override void BindDialogToViewModel()
        {
            base.BindDialogToViewModel();
            // _dialog is read directly, which relies on the base call above having gone through
            // Dialog and so created it; moving this line before that call would leave _dialog null
            // on the first show.
            _dialog.Multiselect = ViewModel.MultiSelect;
        }
    }

    public class SaveFileDialog : FileDialog<ISaveFileDialogViewModel>
    {
        /// <summary>
        /// Made when first shown.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog _dialog;

        protected override System.Windows.Forms.FileDialog Dialog
        {
            get { return _dialog ?? (_dialog = new System.Windows.Forms.SaveFileDialog()); }
        }

        protected override void BindDialogToViewModel()
        {
            base.BindDialogToViewModel();
            // As in OpenFileDialog, the base call must run first so that _dialog exists.
            _dialog.OverwritePrompt = ViewModel.OverwritePrompt;
            _dialog.SupportMultiDottedExtensions = ViewModel.SupportMultiDottedExtensions;
            // FilterIndex counts from 1; 0 keeps the dialog's first type.
            if (ViewModel.FilterIndex > 0) _dialog.FilterIndex = ViewModel.FilterIndex;
        }

        protected override void BindViewModelToDialog()
        {
            base.BindViewModelToDialog();
            // Copies back the filter the user ended on, after OK only; as it is above 0, the next
            // show with the same model opens on that file type.
            ViewModel.FilterIndex = _dialog.FilterIndex;
        }
    }

    public class FolderBrowserDialog : FolderDialog<IOpenFolderDialogViewModel>
    {
        /// <summary>
        /// Made when first shown.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog _dialog;

        protected override System.Windows.Forms.FolderBrowserDialog Dialog
        {
            // Reused across shows, so with an empty InitialDirectory the dialog opens on the
            // folder picked last time.
            get { return _dialog ?? (_dialog = new System.Windows.Forms.FolderBrowserDialog()); }
        }
    }
}
