/*
 * Creates file or folder dialog objects around a view model the caller supplies; generic
 * constraints pair each dialog type with its view-model contract.
 */
using System;
using Brarozo.LicenseUtils.Dialogs;

namespace Brarozo.LicenseUtils.Factories
{
    public interface IDialogFactory
    {
        T CreateFileDialog<T, TViewModel>(TViewModel viewModel)
            where T : FileDialog<TViewModel>
            where TViewModel : IFileDialogViewModel;

        T CreateFolderDialog<T, TViewModel>(TViewModel viewModel)
            where T : FolderDialog<TViewModel>
            where TViewModel : IOpenFolderDialogViewModel;

        void Release(Object dialog);
    }
}
