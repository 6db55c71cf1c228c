using System.Windows;
using System.Windows.Threading;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.App
{
    /// <summary>
    /// The program's shared state, filled by the start (ShellApplication). The members whose types
    /// come with another part of the program sit in the other halves of this class.
    /// </summary>
    internal static partial class Global
    {
        private static readonly AppSettings _appSettings = new AppSettings();

        /// <summary>
        /// The one settings object; OptionSettingsService.Initialize fills it from the stored
        /// settings.
        /// </summary>
        public static AppSettings AppSettings
        {
            get { return _appSettings; }
        }

        public static IViewModelFactory ViewModelFactory { get; set; }

        /// <summary>
        /// The control bar's model, shown by the start; its view is the main window.
        /// </summary>
        public static ControlViewModel ControlViewModel { get; set; }

        public static ControlView ControlView
        {
            get { return ControlViewModel == null ? null : (ControlView)ControlViewModel.GetView(null); }
        }

        public static Dispatcher Dispatcher
        {
            get { return Application.Current.Dispatcher; }
        }

        /// <summary>
        /// Set before Shutdown, so that windows closing on the way out skip their save prompts.
        /// </summary>
        public static bool ShouldShutdown { get; set; }

        public static void Shutdown()
        {
            Application.Current.Shutdown();
        }
    }
}
