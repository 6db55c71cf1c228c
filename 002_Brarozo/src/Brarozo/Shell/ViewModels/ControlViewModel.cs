using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using A;
using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The floating capture bar (ControlView), the program's main window. It owns the six
    /// system-wide hot keys. The bar's other commands sit in the halves of this class that come
    /// with settings, licensing and documents.
    /// </summary>
    internal partial class ControlViewModel : Screen
    {
        /// <summary>
        /// The ids the hot keys are registered under; WM_HOTKEY carries them back in wParam.
        /// </summary>
        internal enum HotKeyId
        {
            Record = 1,
            Open,
            Stop,
            Pause,
            Note,
            Snap
        }

        private readonly IViewModelFactory _viewModelFactory;
        private bool _hooked;

        public ControlViewModel(IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// The bar window's handle, which receives the hot-key messages; zero until it is shown.
        /// </summary>
        private IntPtr Handle
        {
            get
            {
                var view = GetView(null) as Window;
                return view == null ? IntPtr.Zero : new WindowInteropHelper(view).Handle;
            }
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                UnhooKeyPressEvent();
                UnregisterHotKeys();
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Registers the hot keys from the settings again, after they were changed. A key that
        /// another program holds is skipped.
        /// </summary>
        public void ResetHotKeys()
        {
            if (Handle == IntPtr.Zero) return;
            UnregisterHotKeys();
            var settings = Global.AppSettings;
            Register(HotKeyId.Record, settings.RecordHotKey);
            Register(HotKeyId.Open, settings.OpenHotKey);
            Register(HotKeyId.Stop, settings.StopHotKey);
            Register(HotKeyId.Pause, settings.PauseHotKey);
            Register(HotKeyId.Note, settings.NoteHotKey);
            Register(HotKeyId.Snap, settings.SnapHotKey);
        }

        /// <summary>
        /// Starts handling hot-key presses (WM_HOTKEY) sent to the bar's window.
        /// </summary>
        public void HookKeyPressEvent()
        {
            if (_hooked || Handle == IntPtr.Zero) return;
            HwndSource.FromHwnd(Handle).AddHook(WndProc);
            _hooked = true;
        }

        /// <summary>
        /// Stops handling hot-key presses, e.g. while a file dialog is open.
        /// </summary>
        public void UnhooKeyPressEvent()
        {
            if (!_hooked || Handle == IntPtr.Zero) return;
            var source = HwndSource.FromHwnd(Handle);
            if (source != null) source.RemoveHook(WndProc);
            _hooked = false;
        }

        /// <summary>
        /// Closes every other window, each asking to save its document. An editor kept open stops
        /// the exit.
        /// </summary>
        public void Exit()
        {
            var view = GetView(null);
            foreach (Window window in Application.Current.Windows.Cast<Window>().ToList())
            {
                if (window != view) window.Close();
            }
            // Only the bar is left when every other window agreed to close.
            if (Application.Current.Windows.Count <= 1)
            {
                Global.Shutdown();
            }
        }

        /// <summary>
        /// Ends the program without prompts, so the downloaded update can install.
        /// </summary>
        public void CloseAndInstall()
        {
            Global.ShouldShutdown = true;
            Global.Shutdown();
        }

        partial void OnHotKeyPressed(HotKeyId id);

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == HotKeyHost.WmHotKey)
            {
                OnHotKeyPressed((HotKeyId)wParam.ToInt32());
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void Register(HotKeyId id, Models.HotKey hotKey)
        {
            if (hotKey != null) HotKeyHost.RegisterHotKey(Handle, (int)id, hotKey.ModifierKeys, hotKey.Key);
        }

        private void UnregisterHotKeys()
        {
            if (Handle == IntPtr.Zero) return;
            foreach (HotKeyId id in Enum.GetValues(typeof(HotKeyId))) HotKeyHost.UnregisterHotKey(Handle, (int)id);
        }
    }
}
