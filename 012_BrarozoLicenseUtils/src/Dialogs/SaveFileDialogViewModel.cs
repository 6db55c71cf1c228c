/*
 * Extends the shared file-dialog settings with save-only options: an overwrite prompt,
 * multi-dotted extension support and a filter index. Unlike the inherited properties, these three
 * are not virtual.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    public class SaveFileDialogViewModel : FileDialogViewModel, ISaveFileDialogViewModel
    {
        private bool _overwritePrompt;
        private bool _supportMultiDottedExtensions;
        private int _filterIndex;

        public bool OverwritePrompt
        {
            get { return _overwritePrompt; }
            set
            {
                _overwritePrompt = value;
                NotifyOfPropertyChange(() => OverwritePrompt);
            }
        }

        public bool SupportMultiDottedExtensions
        {
            get { return _supportMultiDottedExtensions; }
            set
            {
                _supportMultiDottedExtensions = value;
                NotifyOfPropertyChange(() => SupportMultiDottedExtensions);
            }
        }

        /// <summary>
        /// SaveFileDialog copies this into the dialog before showing and overwrites it with the
        /// dialog's FilterIndex afterwards, so after a dialog it holds the user's choice.
        /// </summary>
        public int FilterIndex
        {
            get { return _filterIndex; }
            set
            {
                _filterIndex = value;
                NotifyOfPropertyChange(() => FilterIndex);
            }
        }
    }
}
