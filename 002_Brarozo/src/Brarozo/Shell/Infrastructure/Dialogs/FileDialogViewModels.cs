using System.Collections.Generic;
using Caliburn.PresentationFramework.Screens;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    /// <summary>
    /// The options and answer of an open or save file dialog; FileDialog copies them to and from
    /// the Windows Forms dialog.
    /// </summary>
    public abstract class FileDialogViewModel : Screen, IFileDialogViewModel
    {
        public bool AddExtension { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public string DefaultExtension { get; set; }

        public string FileName { get; set; }

        public IEnumerable<string> FileNames { get; set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Null until the dialog has been shown.
        /// </summary>
        public bool? Result { get; set; }
    }

    public class OpenFileDialogViewModel : FileDialogViewModel, IOpenFileDialogViewModel
    {
        public bool MultiSelect { get; set; }
    }

    public class SaveFileDialogViewModel : FileDialogViewModel, ISaveFileDialogViewModel
    {
        public bool OverwritePrompt { get; set; }

        public bool SupportMultiDottedExtensions { get; set; }

        public int FilterIndex { get; set; }
    }

    public class OpenFolderDialogViewModel : Screen, IOpenFolderDialogViewModel
    {
        public string InitialDirectory { get; set; }

        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? Result { get; set; }
    }
}
