using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace A
{
    /// <summary>
    /// Scrolling host of the board (EditorBoard), which must be its direct content: Zoom scales the board,
    /// and KeepPointInView keeps a board point under the mouse in view while drawing or cropping.
    /// </summary>
    internal class ZoomControl : ScrollViewer
    {
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(ZoomControl), new UIPropertyMetadata(1.0, OnZoomChanged));

        public ZoomControl()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// The mouse position in the visible part of the board.
        /// </summary>
        public Point ViewportPoint
        {
            get { return Mouse.GetPosition(this); }
        }

        /// <summary>
        /// Scrolls just enough for the board point to be visible.
        /// </summary>
        public void KeepPointInView(Point point)
        {
            double x = point.X * Zoom, y = point.Y * Zoom;
            if (x < HorizontalOffset) ScrollToHorizontalOffset(x);
            else if (x > HorizontalOffset + ViewportWidth) ScrollToHorizontalOffset(x - ViewportWidth);
            if (y < VerticalOffset) ScrollToVerticalOffset(y);
            else if (y > VerticalOffset + ViewportHeight) ScrollToVerticalOffset(y - ViewportHeight);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ApplyZoom();
        }

        private static void OnZoomChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomControl)sender).ApplyZoom();
        }

        private void ApplyZoom()
        {
            var board = Content as FrameworkElement;
            if (board != null) board.LayoutTransform = new ScaleTransform(Zoom, Zoom);
        }
    }
}
