using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views.Controls
{
    /// <summary>
    /// One screen in the thumbnail strip; every thumbnail takes the same width, so an index gives
    /// the scroll offset.
    /// </summary>
    internal class ScreenThumbnail : ListBoxItem
    {
        public const double ThumbnailWidth = 120;

        static ScreenThumbnail()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScreenThumbnail), new FrameworkPropertyMetadata(typeof(ScreenThumbnail)));
        }

        /// <summary>
        /// The screen handles its own Ctrl and Shift selection.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ((ScreenViewModel)DataContext).OnMouseDown();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            ((ScreenViewModel)DataContext).OnMouseUp();
        }
    }
}
