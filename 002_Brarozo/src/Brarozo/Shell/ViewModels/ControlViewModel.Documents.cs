using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Properties;
using solreVan.Core.Coroutine;

namespace Brarozo.Shell.ViewModels
{
    internal partial class ControlViewModel
    {
        /// <summary>
        /// Asks for a document and opens it in a new editor.
        /// </summary>
        public void OpenDocument()
        {
            var dialog = _viewModelFactory.Resolve<IOpenFileDialogViewModel>();
            string filePath;
            try
            {
                dialog.Filter = "*" + Resources.ApplicationDocumentExtension + "|*" + Resources.ApplicationDocumentExtension;
                dialog.CheckFileExists = true;
                UnhooKeyPressEvent();
                if (WindowUtils.ShowDialog(dialog) != true) return;
                filePath = dialog.FileName;
            }
            finally
            {
                _viewModelFactory.Release(dialog);
                HookKeyPressEvent();
            }
            var editor = _viewModelFactory.Resolve<EditorViewModel>();
            Executor.Execute(editor.GetOpenFileCoroutine(filePath));
        }

        partial void OnHotKeyPressed(HotKeyId id)
        {
            if (id == HotKeyId.Open) OpenDocument();
        }
    }
}
