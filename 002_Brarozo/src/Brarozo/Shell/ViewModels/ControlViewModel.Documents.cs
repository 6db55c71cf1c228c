using System.Linq;
using System.Windows;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;

namespace Brarozo.Shell.ViewModels
{
    internal partial class ControlViewModel
    {
        /// <summary>
        /// Takes the screens of a capture; the container sets it.
        /// </summary>
        public ICapturingService CapturingService { get; set; }

        /// <summary>
        /// Asks for a document and opens it in a new editor.
        /// </summary>
        public void OpenDocument()
        {
            var dialog = _viewModelFactory.Resolve<IOpenFileDialogViewModel>();
            string filePath;
            try
            {
                dialog.Filter = "*" + AppUtils.DocumentExtension + "|*" + AppUtils.DocumentExtension;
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
            Executor.Execute(editor.GetOpenFileCoroutine(filePath), editor.OnError);
        }

        /// <summary>
        /// The bar's main button captures in the mode chosen in the settings.
        /// </summary>
        public void Capture()
        {
            Capture(Global.AppSettings.DefaultCaptureAction);
        }

        public void CaptureRecord()
        {
            Capture(CaptureAction.Record);
        }

        public void CaptureDesktop()
        {
            Capture(CaptureAction.Desktop);
        }

        public void CaptureRegion()
        {
            Capture(CaptureAction.Region);
        }

        public void CaptureLastActiveWindow()
        {
            Capture(CaptureAction.LastActiveWindow);
        }

        public void CaptureSelectedArea()
        {
            Capture(CaptureAction.SelectedArea);
        }

        /// <summary>
        /// Record asks for the applications (ProcessPickerView) and starts a session that the Snap,
        /// Note, Pause and Stop keys drive. The other modes take one screen with the bar hidden and
        /// open it in a new editor.
        /// </summary>
        private void Capture(CaptureAction action)
        {
            if (action == CaptureAction.Record)
            {
                var picker = _viewModelFactory.Resolve<ProcessPickerViewModel>();
                try
                {
                    picker.Load(Global.AppSettings.SelectedProcessNames);
                    if (WindowUtils.ShowDialog(picker) != true) return;
                    Global.AppSettings.SelectedProcessNames = picker.SelectedNames;
                }
                finally
                {
                    _viewModelFactory.Release(picker);
                }
                CapturingService.Start(Global.AppSettings.SelectedProcessNames);
                return;
            }

            var view = (Window)GetView(null);
            view.Hide();
            try
            {
                CapturingService.Start(Enumerable.Empty<string>());
                CapturingService.Capture(action);
            }
            finally
            {
                view.Show();
            }
            OpenCapture(CapturingService.Stop());
        }

        /// <summary>
        /// Opens the session's screens in a new editor, only the last ones when the settings keep
        /// a number of them.
        /// </summary>
        private void OpenCapture(string outputPath)
        {
            var editor = _viewModelFactory.Resolve<EditorViewModel>();
            Executor.Execute(editor.GetOpenCapturedSessionCoroutine(outputPath, Global.AppSettings.KeepScreens ? Global.AppSettings.LastScreensKept : 0), editor.OnError);
        }

        /// <summary>
        /// Asks for a note (NoteView) and adds it to the session's last screen.
        /// </summary>
        private void TakeNote()
        {
            var note = _viewModelFactory.Resolve<NoteViewModel>();
            try
            {
                if (WindowUtils.ShowDialog(note) == true) CapturingService.AddNote(note.NoteText);
            }
            finally
            {
                _viewModelFactory.Release(note);
            }
        }

        partial void OnHotKeyPressed(HotKeyId id)
        {
            switch (id)
            {
                case HotKeyId.Open:
                    OpenDocument();
                    break;
                case HotKeyId.Record:
                    CaptureRecord();
                    break;
                case HotKeyId.Snap:
                    CapturingService.Capture(CaptureAction.Record);
                    break;
                case HotKeyId.Note:
                    TakeNote();
                    break;
                case HotKeyId.Pause:
                    CapturingService.Pause();
                    break;
                case HotKeyId.Stop:
                    if (CapturingService.OutputPath != null) OpenCapture(CapturingService.Stop());
                    break;
            }
        }
    }
}
