/*
 * Folder picker state: start folder, description, selected path and new-folder button; Result is
 * nullable, so it can stay unset.
 */
using System.ComponentModel;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    public interface IOpenFolderDialogViewModel : INotifyPropertyChanged
    {
        string InitialDirectory { get; set; }

        string Description { get; set; }

        string SelectedPath { get; set; }

        bool ShowNewFolderButton { get; set; }

        bool? Result { get; set; }

    }
}
