using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views
{
    /// <summary>
    /// The snapshot window: the screenshot over the whole screen. Hovering highlights the smallest
    /// detected region under the mouse, a click selects it and a drag marks a region of its own;
    /// the selected region can be moved and resized, and its Crop button crops the screenshot to it.
    /// </summary>
    public partial class SnapshotView : Window, ICroppable
    {
        private Point? dragStart;

        public SnapshotView()
        {
            InitializeComponent();
            Region.Visual = this;
            Region.CropEvent += (s, e) => AddRectangle(new Rect(Region.Left, Region.Top, Region.Width, Region.Height));
            Region.CancelEvent += (s, e) => UnselectElements();
        }

        private SnapshotViewModel Model
        {
            get { return (SnapshotViewModel)DataContext; }
        }

        public double Zoom
        {
            get { return 1; }
        }

        /// <summary>
        /// Crops the screenshot to the rectangle, which becomes the highlighted region.
        /// </summary>
        public void AddRectangle(Rect rect)
        {
            var region = Model.HighlightedRegion ?? new WindowRegion { Region = new AreaRegion() };
            region.Region.Left = (int)rect.Left;
            region.Region.Top = (int)rect.Top;
            region.Region.Width = (int)rect.Width;
            region.Region.Height = (int)rect.Height;
            Model.HighlightedRegion = region;
            if (region.IsValid()) Model.CroppedCommand.Execute(region);
        }

        public void UnselectElements()
        {
            Region.IsSelected = false;
            Region.Visibility = Visibility.Collapsed;
            Model.HighlightedRegion = null;
        }

        public void Scroll(Point scrollTo)
        {
        }

        private void ShowRegion(AreaRegion area)
        {
            Region.Visibility = Visibility.Visible;
            Region.Resize(area.Left, area.Top, area.Width, area.Height);
        }

        private void OnSurfaceMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Region.IsSelected) return;
            dragStart = e.GetPosition(Surface);
            Surface.CaptureMouse();
        }

        private void OnSurfaceMouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(Surface);
            if (dragStart.HasValue)
            {
                Model.HighlightedRegion = null;
                Region.Visibility = Visibility.Visible;
                Region.Resize(Math.Min(point.X, dragStart.Value.X), Math.Min(point.Y, dragStart.Value.Y),
                    Math.Abs(point.X - dragStart.Value.X), Math.Abs(point.Y - dragStart.Value.Y));
                return;
            }
            if (Region.IsSelected || Model.Regions == null) return;

            // The smallest detected region under the mouse is the innermost window there.
            var region = Model.Regions.Where(r => r.IsValid() && r.Contains(point))
                .OrderBy(r => r.Region.Width * r.Region.Height).FirstOrDefault();
            if (region == Model.HighlightedRegion) return;
            Model.HighlightedRegion = region;
            if (region == null) Region.Visibility = Visibility.Collapsed;
            else ShowRegion(region.Region);
        }

        private void OnSurfaceMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!dragStart.HasValue) return;
            Surface.ReleaseMouseCapture();
            var point = e.GetPosition(Surface);
            var dragged = Math.Abs(point.X - dragStart.Value.X) > 2 || Math.Abs(point.Y - dragStart.Value.Y) > 2;
            dragStart = null;
            if (!dragged && Model.HighlightedRegion == null) return;
            if (!dragged) ShowRegion(Model.HighlightedRegion.Region);
            Region.IsSelected = true;
        }
    }
}
