/*
 * Adds a MultiSelect switch to the common file dialog settings.
 */
using System.ComponentModel;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    public interface IOpenFileDialogViewModel : IFileDialogViewModel, INotifyPropertyChanged
    {
        bool MultiSelect { get; set; }   
    }
}
