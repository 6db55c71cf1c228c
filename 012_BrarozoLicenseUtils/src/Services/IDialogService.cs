/*
 * Declares the dialog icon set and a service contract for showing open-file, save-file and folder
 * dialogs and WPF message boxes.
 */
using System.Windows;
using Brarozo.LicenseUtils.Dialogs;

namespace Brarozo.LicenseUtils.Services
{
    public enum DialogIcon
    {
        Info,
        Error,
        Question,
        Warning
    }

    internal interface IDialogService
    {
        void ShowOpenFileDialog(IOpenFileDialogViewModel model);
        void ShowSaveFileDialog(ISaveFileDialogViewModel model);
        void ShowOpenFolderDialog(IOpenFolderDialogViewModel model);
        /// <summary>
        /// The only member where the caller picks the caption, the button set and the icon.
        /// </summary>
        MessageBoxResult Show(string message, string caption, MessageBoxButton button, DialogIcon icon);
        MessageBoxResult ShowError(string message);
        MessageBoxResult ShowConfirmation(string message);
        MessageBoxResult ShowInformation(string message);
        MessageBoxResult ShowWarning(string message);
    }
}
