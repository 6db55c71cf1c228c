using System.Collections.Generic;
using System.ComponentModel;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    /// <summary>
    /// Interface for common file dialog.
    /// </summary>
    public interface IFileDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Open file name.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// These options mirror the standard file dialog options of the same names.
        /// DefaultExtension is added to a typed name only when AddExtension is set.
        /// </summary>
        bool AddExtension { get; set; }

        bool CheckFileExists { get; set; }

        bool CheckPathExists { get; set; }

        string DefaultExtension { get; set; }


        /// <summary>
        /// Filter string, in the format: "Text files (*.txt)|*.txt|XML fil (*.xml)|*.xml|All files (*.*)|*.*". Pairs are separated by |.
        /// </summary>
        string Filter { get; set; }

        /// <summary>
        /// Initial directory
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Title text
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Open file names. Compatible with winforms dialog.
        /// </summary>
        IEnumerable<string> FileNames { get; set; }

        /// <summary>
        /// Indicates whether the dialog box was accepted (for example, the user clicked Save or OK) or canceled (for example, the user clicked Cancel)
        /// </summary>
        bool? Result { get; set; }
    }
}
