/*
 * Adds overwrite prompting, multi-dot extensions and a filter index to the common file dialog
 * settings.
 */
using System.ComponentModel;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    public interface ISaveFileDialogViewModel : IFileDialogViewModel,INotifyPropertyChanged
    {
        bool OverwritePrompt { get; set; }

        bool SupportMultiDottedExtensions { get; set; }

        int FilterIndex { get; set; }
    }
}
