/*
 * Four dialog icon kinds, and a factory that builds file or folder dialogs around a given view
 * model.
 */
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Microsoft.Win32;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    public enum DialogIcon
    {
        Info,
        Error,
        Question,
        Warning
    }

    public interface IDialogFactory
    {
        /// <summary>
        /// TDialog must be a FileDialog of the same view model type passed in.
        /// </summary>
        TDialog CreateFileDialog<TDialog, TViewModel>(TViewModel viewModel) 
            where TDialog : FileDialog<TViewModel>
            where TViewModel : IFileDialogViewModel;
        
        TDialog CreateFolderDialog<TDialog, TViewModel>(TViewModel viewModel) 
            where TDialog : FolderDialog<TViewModel>
            where TViewModel :IOpenFolderDialogViewModel;

        /// <summary>
        /// Takes back any dialog the factory made, typed only as object.
        /// </summary>
        void Release(object dialog);
    }
}
