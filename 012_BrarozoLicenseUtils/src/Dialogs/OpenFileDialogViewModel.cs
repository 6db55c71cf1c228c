/*
 * Extends the shared file-dialog settings with a multi-select flag, which the open-file dialog
 * copies into its Multiselect option; the setter notifies like the others.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    public class OpenFileDialogViewModel : FileDialogViewModel, IOpenFileDialogViewModel
    {
        #region Implementation of IOpenFileDialogViewModel
        
        private bool _multiSelect;

        public virtual bool MultiSelect
        {
            get { return _multiSelect; }
            set
            {
                _multiSelect = value;
                this.NotifyOfPropertyChange(() => MultiSelect);
            }
        }

        #endregion Implementation of IOpenFileDialogViewModel
    }
}
