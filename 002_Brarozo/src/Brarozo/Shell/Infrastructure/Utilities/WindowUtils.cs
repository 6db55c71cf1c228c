using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Caliburn.Core.Configuration;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.ViewModels;
using solreVan.Core.Coroutine;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// Windows, dialogs and message boxes of the shell. Models are shown through the window
    /// manager, so each finds its view by name; the window manager also picks each dialog's owner.
    /// </summary>
    public static class WindowUtils
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_NOACTIVATE = 0x8000000;
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool revert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr menu, uint item, uint enable);

        private static IWindowManager WindowManager
        {
            get { return CaliburnFramework.Resolve<IWindowManager>(); }
        }

        #region Models as windows

        /// <summary>
        /// Shows a model as a modal dialog and returns its dialog result.
        /// </summary>
        public static bool? ShowDialog(object viewModel)
        {
            return WindowManager.ShowDialog(viewModel);
        }

        /// <summary>
        /// Shows a model in a window of its own, without waiting for it.
        /// </summary>
        public static void ShowWindow(object viewModel)
        {
            WindowManager.Show(viewModel);
        }

        #endregion

        #region Message boxes

        public static MessageBoxResult ShowMessage(string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, DialogIcon icon = DialogIcon.Info)
        {
            var dialogViewModel = Global.ViewModelFactory.Resolve<DialogViewModel>();
            try
            {
                dialogViewModel.DisplayName = caption ?? Application.Current.MainWindow?.Title;
                dialogViewModel.MessageText = message;
                dialogViewModel.Button = button;
                dialogViewModel.Icon = icon;
                WindowManager.ShowDialog(dialogViewModel);
                return dialogViewModel.Result;
            }
            finally
            {
                Global.ViewModelFactory.Release(dialogViewModel);
            }
        }

        /// <summary>
        /// The owner is the caller's window, which the window manager gives the message box as
        /// the active window.
        /// </summary>
        public static MessageBoxResult ShowMessage(object owner, string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, DialogIcon icon = DialogIcon.Info)
        {
            return ShowMessage(message, caption, button, icon);
        }

        public static MessageBoxResult ShowError(string message)
        {
            return ShowMessage(message, null, MessageBoxButton.OK, DialogIcon.Error);
        }

        public static MessageBoxResult ShowWarning(string message)
        {
            return ShowMessage(message, null, MessageBoxButton.OK, DialogIcon.Warning);
        }

        public static MessageBoxResult ShowConfirm(string message, MessageBoxButton button = MessageBoxButton.YesNo)
        {
            return ShowMessage(message, null, button, DialogIcon.Question);
        }

        #endregion

        #region Busy and wait

        /// <summary>
        /// A coroutine step that shows the wait cursor and disables the view until
        /// ResetMouseCursorToDefault. A disabled view refuses to close.
        /// </summary>
        public static IResult WaitCursorResult(object view, string message)
        {
            return new ActionResult(context => SetBusy(view, true, message), false);
        }

        /// <summary>
        /// A coroutine step that ends the wait started by WaitCursorResult.
        /// </summary>
        public static IResult GetHideProgressResult(object view)
        {
            return new ActionResult(context => SetBusy(view, false, null), false);
        }

        public static void ResetMouseCursorToDefault(object view)
        {
            SetBusy(view, false, null);
        }

        private static ProgressViewModel _progress;

        /// <summary>
        /// While busy the view is disabled and the progress window shows the message at the mouse.
        /// </summary>
        private static object SetBusy(object view, bool busy, string message)
        {
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;
            var element = view as UIElement;
            if (element != null) element.IsEnabled = !busy;
            if (_progress != null)
            {
                _progress.TryClose();
                _progress = null;
            }
            if (busy)
            {
                _progress = new ProgressViewModel { Message = message };
                ShowWindow(_progress);
            }
            return null;
        }

        /// <summary>
        /// While in the modal state every window of the program is disabled, as under a message
        /// box raised from outside them.
        /// </summary>
        public static void EnterModalState()
        {
            foreach (Window window in Application.Current.Windows) window.IsEnabled = false;
        }

        public static void ExitModalState()
        {
            foreach (Window window in Application.Current.Windows) window.IsEnabled = true;
        }

        #endregion

        #region Browser

        /// <summary>
        /// Opens a URL in the default browser.
        /// </summary>
        public static void ShowOnBrowser(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        #endregion

        #region Window tweaks

        /// <summary>
        /// Brings a window to the front and activates it.
        /// </summary>
        public static void ActivateWindow(Window window)
        {
            if (window == null) return;
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }

        /// <summary>
        /// Clicking the window no longer takes the focus from the window in front.
        /// </summary>
        public static void DoNotActivate(Window window)
        {
            SetStyle(window, GWL_EXSTYLE, WS_EX_NOACTIVATE, true);
        }

        /// <summary>
        /// Shown as a tool window: no task bar button and no Alt+Tab entry.
        /// </summary>
        public static void RemoveFromAltTab(Window window)
        {
            SetStyle(window, GWL_EXSTYLE, WS_EX_TOOLWINDOW, true);
        }

        public static void SetMinimizeButtonVisibility(Window window, bool visible)
        {
            SetStyle(window, GWL_STYLE, WS_MINIMIZEBOX, visible);
        }

        /// <summary>
        /// Greys out the close item of the window's system menu and its close button.
        /// </summary>
        public static void DisableClose(Window window)
        {
            if (window == null) return;
            var handle = new WindowInteropHelper(window).EnsureHandle();
            EnableMenuItem(GetSystemMenu(handle, false), SC_CLOSE, MF_GRAYED);
        }

        /// <summary>
        /// Places the window's top-left corner at the mouse, kept inside the screen.
        /// </summary>
        public static void MoveOnMouse(Window window)
        {
            var position = System.Windows.Forms.Cursor.Position;
            window.SetTop(position.Y);
            window.SetLeft(position.X);
        }

        /// <summary>
        /// Takes the caption and the sizing frame off the window, so it covers just its own area.
        /// </summary>
        public static void RemoveParentBorder(this Window window)
        {
            SetStyle(window, GWL_STYLE, 0xC00000 | 0x40000, false);
        }

        private static void SetStyle(Window window, int index, int flag, bool on)
        {
            if (window == null) return;
            var handle = new WindowInteropHelper(window).EnsureHandle();
            var style = GetWindowLong(handle, index);
            SetWindowLong(handle, index, on ? style | flag : style & ~flag);
        }

        #endregion

        #region File and folder dialogs

        public static bool? ShowDialog(IOpenFileDialogViewModel viewModel)
        {
            return ShowFileDialog<OpenFileDialog, IOpenFileDialogViewModel>(viewModel);
        }

        public static bool? ShowDialog(ISaveFileDialogViewModel viewModel)
        {
            return ShowFileDialog<SaveFileDialog, ISaveFileDialogViewModel>(viewModel);
        }

        public static bool? ShowDialog(IOpenFolderDialogViewModel viewModel)
        {
            var dialogFactory = CaliburnFramework.Resolve<IDialogFactory>();
            var dialog = dialogFactory.CreateFolderDialog<FolderBrowserDialog, IOpenFolderDialogViewModel>(viewModel);
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                dialogFactory.Release(dialog);
            }
        }

        /// <summary>
        /// Asks for the file to save a document as, offering the given file types. Null when
        /// cancelled. The plain save dialog offers no image quality, so the default one is given.
        /// </summary>
        public static SaveAsDialogResult ShowSaveAsDialog(string fileName, string filter, string title = null)
        {
            var viewModel = Global.ViewModelFactory.Resolve<ISaveFileDialogViewModel>();
            try
            {
                viewModel.FileName = fileName;
                viewModel.Filter = filter;
                viewModel.Title = title;
                viewModel.AddExtension = true;
                viewModel.OverwritePrompt = true;
                if (ShowDialog(viewModel) != true || string.IsNullOrEmpty(viewModel.FileName)) return null;
                return new SaveAsDialogResult { FileName = viewModel.FileName, ImageQuality = Models.ImageQuality.Medium.ToString() };
            }
            finally
            {
                Global.ViewModelFactory.Release(viewModel);
            }
        }

        private static bool? ShowFileDialog<TDialog, TViewModel>(TViewModel viewModel)
            where TDialog : FileDialog<TViewModel>
            where TViewModel : IFileDialogViewModel
        {
            var dialogFactory = CaliburnFramework.Resolve<IDialogFactory>();
            var dialog = dialogFactory.CreateFileDialog<TDialog, TViewModel>(viewModel);
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                dialogFactory.Release(dialog);
            }
        }

        #endregion
    }
}
