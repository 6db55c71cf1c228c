/*
 * Resolves dialog wrappers from the Castle kernel, sets the supplied view model on each before
 * returning it, and releases them back to the kernel when the caller is done.
 */
using Castle.MicroKernel;

namespace Brarozo.Shell.Infrastructure.Dialogs
{
    /// <summary>
    /// Takes the dialogs from the container and hands each its view model.
    /// </summary>
    public class DialogFactory : IDialogFactory
    {
        private readonly IKernel _kernel;

        public DialogFactory(IKernel kernel)
        {
            _kernel = kernel;
        }

        public TDialog CreateFileDialog<TDialog, TViewModel>(TViewModel viewModel)
            where TDialog : FileDialog<TViewModel>
            where TViewModel : IFileDialogViewModel
        {
            var dialog = _kernel.Resolve<TDialog>();
            // Set before the dialog is returned because ShowDialog reads ViewModel immediately,
            // starting with the options it copies onto the Forms dialog.
            dialog.ViewModel = viewModel;
            return dialog;
        }

        public TDialog CreateFolderDialog<TDialog, TViewModel>(TViewModel viewModel)
            where TDialog : FolderDialog<TViewModel>
            where TViewModel : IOpenFolderDialogViewModel
        {
            var dialog = _kernel.Resolve<TDialog>();
            dialog.ViewModel = viewModel;
            return dialog;
        }

        public void Release(object dialog)
        {
            _kernel.ReleaseComponent(dialog);
        }
    }
}
