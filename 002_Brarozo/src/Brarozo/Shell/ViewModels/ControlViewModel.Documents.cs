using System.Collections.Generic;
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
        /// open it in a new editor; SelectedArea and Region first crop it (SnapshotView), and a
        /// snapshot left without a choice drops the capture.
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

            bool snapshot = action == CaptureAction.SelectedArea || action == CaptureAction.Region;
            IList<WindowRegion> regions = null;
            var view = (Window)GetView(null);
            view.Hide();
            try
            {
                CapturingService.Start(Enumerable.Empty<string>());
                CapturingService.Capture(action);
                if (snapshot) regions = CapturingService.GetWindowRegions();
            }
            finally
            {
                view.Show();
            }
            if (snapshot && !Snapshot(action, regions))
            {
                CapturingService.Discard();
                return;
            }
            OpenCapture(CapturingService.Stop());
        }

        /// <summary>
        /// Shows the screen just taken (SnapshotView) to pick an area or window of it; a crop takes
        /// the screen's place in the session. False when nothing was picked (Escape). A scroll
        /// direction keeps the screen as taken: no scrolling capture is made.
        /// </summary>
        private bool Snapshot(CaptureAction action, IList<WindowRegion> regions)
        {
            var snapshot = _viewModelFactory.Resolve<SnapshotViewModel>();
            try
            {
                // Record keeps the screen's capture time, which goes back with the crop.
                snapshot.Document = DocumentModelMapper.ToViewModel(CapturingService.LoadFromPointOnward(CapturingService.OutputPath, 1, CaptureAction.Record));
                snapshot.SnapshotMode = action;
                snapshot.Regions = regions;
                if (WindowUtils.ShowDialog(snapshot) != true) return false;
                if (snapshot.CaptureOrientation == null) CapturingService.ReplaceLastScreen(DocumentModelMapper.ToModel(snapshot.Document).Screens.Single());
                return true;
            }
            finally
            {
                _viewModelFactory.Release(snapshot);
            }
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
