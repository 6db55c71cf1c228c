/*
 * Holds the settings and outcome for the folder browser as a Caliburn Screen: description,
 * new-folder button, starting directory, selected path and a nullable result, each raising a
 * change notification on every set. It does not derive from the file-dialog view model, so it
 * declares its own InitialDirectory and Result.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    using Caliburn.PresentationFramework.Screens;

    public class OpenFolderDialogViewModel : Screen, IOpenFolderDialogViewModel
    {
        private string _initialDirectory;
        private string _description;
        private string _selectedPath;
        private bool _showNewFolderButton;
        private bool? _result;

        public virtual string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public virtual string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                NotifyOfPropertyChange(() => SelectedPath);
            }
        }

        public virtual bool ShowNewFolderButton
        {
            get { return _showNewFolderButton; }
            set
            {
                _showNewFolderButton = value;
                NotifyOfPropertyChange(() => ShowNewFolderButton);
            }
        }

        public virtual bool? Result
        {
            get { return _result; }
            set
            {
                _result = value;
                NotifyOfPropertyChange(() => Result);
            }
        }

        /// <summary>
        /// Unlike the other properties here it is not virtual, so a subclass cannot override it.
        /// </summary>
        public string InitialDirectory
        {
            get { return _initialDirectory; }
            set
            {
                _initialDirectory = value;
                NotifyOfPropertyChange(() => InitialDirectory);
            }
        }
    }
}
