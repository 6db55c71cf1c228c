using System.Collections.Generic;

namespace Brarozo.LicenseUtils.Dialogs
{
    /// <summary>
    /// Settings and answer of an open or save file dialog; the dialog wrappers copy the settings
    /// onto the Windows Forms dialog and write the answer back.
    /// </summary>
    public interface IFileDialogViewModel
    {
        bool AddExtension { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        string DefaultExtension { get; set; }
        string FileName { get; set; }
        IEnumerable<string> FileNames { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        string Title { get; set; }
        bool? Result { get; set; }
    }
}
