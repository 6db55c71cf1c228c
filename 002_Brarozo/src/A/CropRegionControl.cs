/*
 * Implements a selectable crop rectangle that is positioned on a Canvas and can be moved and
 * resized. Move and Resize keep its position and size inside the parent's actual bounds through
 * the SetClamped helpers, then raise ChangedRegionEvent. A double-click or the auto snapshot
 * button raises CropEvent, and the quick snapshot button raises CancelEvent. IsSelected,
 * IsBeingMoved and IsBeingResized all drive UpdateAdorners, which hides the resize adorner or
 * places it using the zoom of the bound Visual. OnApplyTemplate has to run first, because it looks
 * up the template parts that the handlers and adorner logic use.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views.Controls;
namespace A
{
    internal class CropRegionControl : Control, IMovable, IResizable
    {
        private Button _autoSnapshotRegionButton;
        private Button _quickSnapshotRegionButton;

        private Border _bottomLeftResizeGrip;

        private Popup _manualMoveRegionAdorner;
        private Border _resizingAdorner;

        public event EventHandler<EventArgs> CropEvent;

        public event EventHandler<EventArgs> CancelEvent;

        public event EventHandler<EventArgs> ChangedRegionEvent;

        /// <summary>
        /// The change callback calls UpdateAdorners, so selecting shows the resize adorner and
        /// deselecting hides it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(CropRegionControl), new FrameworkPropertyMetadata(false, IsSelectedPropertyChanged));
        public static readonly DependencyProperty VisualProperty = DependencyProperty.Register("Visual", typeof(ICroppable), typeof(CropRegionControl), new UIPropertyMetadata(null));

        private bool _isBeingMoved;

        private bool _isBeingResized;

        static CropRegionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CropRegionControl), new FrameworkPropertyMetadata(typeof(CropRegionControl)));
        }

        /// <summary>
        /// A double-click raises the same CropEvent as the auto snapshot button.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (CropEvent != null)
                CropEvent(this, EventArgs.Empty);
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public ICroppable Visual
        {
            get { return (ICroppable)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }

        /// <summary>
        /// Keeps left within 0 and parent.ActualWidth minus Width. For example, -5 becomes 0, and
        /// with a 500-wide parent and Width 100, 450 becomes 400. The right-edge check runs last,
        /// so it wins when the region is wider than the parent. Without a FrameworkElement parent,
        /// only the zero floor applies.
        /// </summary>
        private void SetClampedLeft(double left)
        {
            var parent = Parent as FrameworkElement;
            if (DoubleUtils.LessThan(left, 0))
                left = 0;
            if (null != parent)
            {
                if (DoubleUtils.GreaterThan(left + this.Width, parent.ActualWidth))
                    left = parent.ActualWidth - this.Width;
            }
            Canvas.SetLeft(this, left);
        }

        private void SetClampedTop(double top)
        {
            var parent = Parent as FrameworkElement;
            if (DoubleUtils.LessThan(top, 0))
                top = 0;
            if (null != parent)
            {
                if (DoubleUtils.GreaterThan(top + this.Height, parent.ActualHeight))
                    top = parent.ActualHeight - this.Height;
            }
            Canvas.SetTop(this, top);
        }

        /// <summary>
        /// Reads Left, so it relies on SetClampedLeft having already placed the region. Only the
        /// right overflow is trimmed, and no lower bound is applied.
        /// </summary>
        private void SetClampedWidth(double width)
        {
            var parent = Parent as FrameworkElement;
            if (null != parent)
            {
                if (Left + width > parent.ActualWidth)
                    width = parent.ActualWidth - Left;
            }
            this.Width = width;
        }

        private void SetClampedHeight(double height)
        {
            var parent = Parent as FrameworkElement;
            if (null != parent)
            {
                if (DoubleUtils.GreaterThan(Top + height, parent.ActualHeight))
                    height = parent.ActualHeight - Top;
            }
            this.Height = height;
        }

        /// <summary>
        /// A negative left or top shrinks the size by the overshoot, so the opposite edge stays
        /// where it was. For example, left -10 with width 110 becomes left 0 with width 100.
        /// Position is set before size because the width and height clamps read the new Left and
        /// Top.
        /// </summary>
        public void Resize(double left, double top, double width, double height)
        {
            if (DoubleUtils.LessThan(left, 0))
                width += left;

            if (DoubleUtils.LessThan(top, 0))
                height += top;

            SetClampedLeft(left);
            SetClampedTop(top);
            SetClampedWidth(width);
            SetClampedHeight(height);

            if (ChangedRegionEvent != null)
                ChangedRegionEvent(this, EventArgs.Empty);

            if (_manualMoveRegionAdorner != null)
            {
                // Keeps the move popup matching the new size, placed 5 units below the region's
                // top.
                _manualMoveRegionAdorner.PlacementRectangle = new Rect(0, 5, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Only the position is clamped and the size is kept, so a drag past an edge slides the
        /// region along that edge instead of shrinking it.
        /// </summary>
        public void Move(double deltaX, double deltaY)
        {
            SetClampedLeft(Left + deltaX);
            SetClampedTop(Top + deltaY);

            if (ChangedRegionEvent != null)
                ChangedRegionEvent(this, EventArgs.Empty);
        }

        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        /// <summary>
        /// The setter calls UpdateAdorners only when the value actually changes. IsBeingResized
        /// below works the same way.
        /// </summary>
        public bool IsBeingMoved
        {
            get { return _isBeingMoved; }
            set { if (_isBeingMoved != value) { _isBeingMoved = value; UpdateAdorners(); } }
        }

        public bool IsBeingResized
        {
            get { return _isBeingResized; }
            set { if (_isBeingResized != value) { _isBeingResized = value; UpdateAdorners(); } }
        }

        /// <summary>
        /// The template must provide both buttons, because their Click handlers are attached
        /// without null checks. The grip and adorner parts may be missing, which leaves those
        /// fields null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _autoSnapshotRegionButton = (Button)Template.FindName("PART_AutoSnapshotRegionButton", this);
            _quickSnapshotRegionButton = (Button)Template.FindName("PART_QuickSnapshotRegionButton", this);
            _bottomLeftResizeGrip = (Border)Template.FindName("PART_BottomLeftResizeGrip", this);

            _manualMoveRegionAdorner = (Popup)Template.FindName("PART_ManualMoveRegionAdorner", this);
            _resizingAdorner = (Border)Template.FindName("PART_ResizingAdorner", this);

            //Events
            _autoSnapshotRegionButton.Click += _autoSnapshotRegionButtonClick;
            _quickSnapshotRegionButton.Click += _quickSnapshotRegionButtonClick;

        }
        public void BeginInteraction()
        {
        }

        public void EndInteraction()
        {
        }

        public void CancelInteraction()
        {
        }

        /// <summary>
        /// Returns early until the template has supplied the resizing adorner, so property changes
        /// before that point are harmless.
        /// </summary>
        public virtual void UpdateAdorners()
        {
            if (null == _resizingAdorner)
                return;
            if (IsBeingResized || IsBeingMoved || !IsSelected)
            {
                _resizingAdorner.Visibility = Visibility.Hidden;
            }
            else
            {
                _resizingAdorner.Visibility = Visibility.Visible;

                UpdateResizeAdorners();
            }
        }

        /// <summary>
        /// Visual must be set, because its Zoom divides every offset. Negative margins push the
        /// adorner outside the region, scaled so it keeps the same on-screen size.
        /// </summary>
        public virtual void UpdateResizeAdorners()
        {
            var zoom = Visual.Zoom;

            //get windowheight compared to grip size
            var windowHeight = _resizingAdorner.ActualHeight;
            var gripWidth = _resizingAdorner.ActualWidth;

            var parent = Parent as FrameworkElement;

            if (null == parent || null == _resizingAdorner)
                return;

            var thickness = new Thickness();
            thickness.Top = 0;

            //bottom (scaling + extra portion if overflowing)
            if (Top + Height >= parent.ActualHeight - windowHeight / zoom)
            {
                thickness.Bottom = ( -windowHeight * (1 - 1 / zoom));
            }
            else
            {
                thickness.Bottom = (-windowHeight * (1 - 1 / zoom)) - windowHeight / zoom;
            }

            //set up alignment and left right margins
            if (Left + Width < (gripWidth) / zoom)
            {
                _resizingAdorner.HorizontalAlignment = HorizontalAlignment.Left;
                thickness.Left = 0;
                thickness.Right = -gripWidth / zoom;
            }
            else
            {
                _resizingAdorner.HorizontalAlignment = HorizontalAlignment.Right;
                thickness.Left = -gripWidth / zoom;
                thickness.Right = -gripWidth * (1 - 1 / zoom);
            }

            _resizingAdorner.Margin = thickness;
        }
        /// <summary>
        /// Returning null turns off layout clipping, so adorners that extend past the control's
        /// bounds through negative margins remain drawn.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        /// <summary>
        /// Explicit IResizable members forward to the framework's MinHeight and MinWidth.
        /// </summary>
        double IResizable.MinHeight
        {
            get { return MinHeight; }
        }

        double IResizable.MinWidth
        {
            get { return MinWidth; }
        }

        private static void IsSelectedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) { ((CropRegionControl)sender).UpdateAdorners(); }

        private void _autoSnapshotRegionButtonClick(object sender, RoutedEventArgs e) { if (CropEvent != null) CropEvent(this, EventArgs.Empty); }

        private void _quickSnapshotRegionButtonClick(object sender, RoutedEventArgs e) { if (CancelEvent != null) CancelEvent(this, EventArgs.Empty); }
    }
}
