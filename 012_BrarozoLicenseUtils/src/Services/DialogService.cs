namespace Brarozo.LicenseUtils.Services
{
    using System.Windows;
    using Caliburn.Core;
    using Caliburn.PresentationFramework.ApplicationModel;
    using Dialogs;
    using Factories;
    using ViewModels;

    /// <summary>
    /// Shows file, folder and message dialogs through factories, releasing every created object
    /// after use so the container can dispose it.
    /// </summary>
    internal class DialogService : IDialogService
    {
        private readonly IDialogFactory _dialogFactory;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IWindowManager _windowManager;

        public DialogService(
            IDialogFactory dialogFactory, IViewModelFactory viewModelFactory, IWindowManager windowManager)
        {
            _dialogFactory = dialogFactory;
            _viewModelFactory = viewModelFactory;
            _windowManager = windowManager;
        }

        public virtual void ShowOpenFileDialog(IOpenFileDialogViewModel model)
        {
            // The factory receives the model, yet ViewModel is still assigned explicitly so the
            // binding always uses this exact instance.
            var dialog = _dialogFactory.CreateFileDialog<OpenFileDialog, IOpenFileDialogViewModel>(model);
            dialog.ViewModel = model;
            dialog.ShowDialog();
            // Release must follow ShowDialog; the call blocks until the user closes the dialog,
            // and results are already written to the model.
            _dialogFactory.Release(dialog);
        }

        public virtual void ShowSaveFileDialog(ISaveFileDialogViewModel model)
        {
            var dialog = _dialogFactory.CreateFileDialog<SaveFileDialog, ISaveFileDialogViewModel>(model);
            dialog.ViewModel = model;
            dialog.ShowDialog();
            _dialogFactory.Release(dialog);
        }

        public void ShowOpenFolderDialog(IOpenFolderDialogViewModel model)
        {
            var dialog = _dialogFactory.CreateFolderDialog<FolderBrowserDialog, IOpenFolderDialogViewModel>(model);
            dialog.ViewModel = model;
            dialog.ShowDialog();
            _dialogFactory.Release(dialog);
        }
        
        /// <summary>
        /// Shows message dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that is selected by user.</returns>
        public MessageBoxResult Show(string message, string caption, MessageBoxButton button, DialogIcon icon)
        {
            // A fresh view model is created for each message so no state from an earlier dialog
            // leaks in.
            DialogViewModel dialogViewModel = _viewModelFactory.Create<DialogViewModel>();
            dialogViewModel.DisplayName = caption;
            dialogViewModel.Message = message;
            dialogViewModel.Button = button;
            dialogViewModel.Icon = icon;

            // ShowDialog blocks until the window closes, so Result below holds the button the user
            // chose.
            _windowManager.ShowDialog(dialogViewModel);
            // The result is captured before Release, because the released view model may be
            // disposed.
            MessageBoxResult result = dialogViewModel.Result;

            _viewModelFactory.Release(dialogViewModel);

            return result;
        }

        /// <summary>
        /// Shows the error dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that is selected by user.</returns>
        public MessageBoxResult ShowError(string message)
        {
            // Error, information and warning dialogs offer OK only, while confirmation offers Yes,
            // No and Cancel, so callers must handle Cancel separately.
            return Show(message, "Error", MessageBoxButton.OK, DialogIcon.Error);
        }

        /// <summary>
        /// Shows the confirmation dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that is selected by user.</returns>
        public MessageBoxResult ShowConfirmation(string message)
        {
            return Show(message, "Confirmation", MessageBoxButton.YesNoCancel, DialogIcon.Question);
        }

        /// <summary>
        /// Shows the information dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that is selected by user.</returns>
        public MessageBoxResult ShowInformation(string message)
        {
            return Show(message, "Information", MessageBoxButton.OK, DialogIcon.Info);
        }

        /// <summary>
        /// Shows the warning dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value that is selected by user.</returns>
        public MessageBoxResult ShowWarning(string message)
        {
            return Show(message, "Warning", MessageBoxButton.OK, DialogIcon.Warning);
        }
    }
}
