using System;
using System.Windows;
using solreVan.Publishing.Contracts.Dialogs;

namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// What the shell offers a publisher: its window, progress, dialogs, messages and Dropbox.
    /// Every member may be called from a background thread; ExecuteOnUIThread returns only after
    /// the action has run.
    /// </summary>
    public interface IPublishingContext
    {
        Window Owner { get; }

        void ShowProgressIndicator(Window owner, string message = null);

        void HideProgressIndicator(Window owner = null);

        void ExecuteOnUIThread(Action action);

        bool? ShowDialog(object viewModel);

        string[] OpenFile(OpenFileDialogParameter parameter);

        SaveAsDialogResult PromptSaveAsDialog(string initialFileName = null, string saveAsDialogTitle = "Save solreVan Defect Document As", string filter = null);

        MessageBoxResult Error(string message);

        MessageBoxResult Inform(string message);

        void ShowProxyAuthenticationScreen();

        bool IsDropboxConnected { get; }

        string UploadToDropbox(string filePath, string folder);

        void DeleteFromDropbox(string path);
    }
}
