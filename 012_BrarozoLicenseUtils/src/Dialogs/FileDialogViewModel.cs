/*
 * Holds the settings and outcome shared by the open and save file dialogs as a Caliburn Screen, so
 * a view model can be configured before a dialog wrapper copies its values into a Windows Forms
 * dialog and can carry the chosen file back. Each property is a virtual pair of a private field
 * and a setter that raises a change notification, and subclasses add their own dialog-specific
 * options in the same pattern. Nothing here validates or defaults a value, so every field starts
 * at its type default: false, null, or a null Result.
 */
namespace Brarozo.LicenseUtils.Dialogs
{
    using Caliburn.PresentationFramework.Screens;

    public abstract class FileDialogViewModel : Screen, IFileDialogViewModel
    {
        #region Implementation of IFileDialogViewModel

        /// <summary>
        /// Backing fields; each is written only by its own property setter, which keeps the stored
        /// value and the change notification in step.
        /// </summary>
        private bool _addExtension;
        private bool _checkFileExists;
        private bool _checkPathExists;
        private string _defaultExtension;
        private string _fileName;
        private System.Collections.Generic.IEnumerable<string> _fileNames;
        private string _filter;
        private string _initialDirectory;
        private string _title;
        /// <summary>
        /// Nullable so that the initial unset state, null, can be told apart from an explicit true
        /// or false.
        /// </summary>
        private bool? _result;

        public virtual bool AddExtension
        {
            get { return _addExtension; }
            set
            {
                _addExtension = value;
                // Raised on every assignment, even when the new value equals the old one, so bound
                // views always refresh.
                NotifyOfPropertyChange(() => AddExtension);
            }
        }

        public virtual bool CheckFileExists
        {
            get { return _checkFileExists; }
            set
            {
                _checkFileExists = value;
                NotifyOfPropertyChange(() => CheckFileExists);
            }
        }

        public virtual bool CheckPathExists
        {
            get { return _checkPathExists; }
            set
            {
                _checkPathExists = value;
                NotifyOfPropertyChange(() => CheckPathExists);
            }
        }

        public virtual string DefaultExtension
        {
            get { return _defaultExtension; }
            set
            {
                _defaultExtension = value;
                NotifyOfPropertyChange(() => DefaultExtension);
            }
        }

        public virtual string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                NotifyOfPropertyChange(() => FileName);
            }
        }

        public virtual System.Collections.Generic.IEnumerable<string> FileNames
        {
            get { return _fileNames; }
            set
            {
                _fileNames = value;
                NotifyOfPropertyChange(() => FileNames);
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

        public virtual string Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
            }
        }

        public virtual string InitialDirectory
        {
            get { return _initialDirectory; }
            set
            {
                _initialDirectory = value;
                NotifyOfPropertyChange(() => InitialDirectory);
            }
        }

        public virtual string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        #endregion Implementation of IFileDialogViewModel
    }
}
