using System.Windows;
using System.Windows.Media;

namespace Brarozo.Shell.Services
{
    /// <summary>
    /// The screen DPI the program runs at, read from its main window.
    /// </summary>
    internal static class ApplicationService
    {
        public static Size ApplicationDpi
        {
            get
            {
                DpiScale dpi = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
                return new Size(dpi.PixelsPerInchX, dpi.PixelsPerInchY);
            }
        }
    }
}
