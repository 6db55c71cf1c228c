/*
 * Lets the user drag out a crop rectangle over a croppable canvas and hand it back to that canvas.
 * The adorner hosts one CropRegionControl, and the first render sizes it to the whole area. While
 * the left button is held, the region follows the rectangle between StartPoint and the pointer and
 * the owner is asked to scroll. Mouse up ends the selection; after that a double click or the
 * control's CropEvent passes the region to owner.AddRectangle, and its CancelEvent calls
 * owner.UnselectElements.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using A;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views.Editor
{
    internal class CropAdorner : System.Windows.Documents.Adorner
    {
        private Point? StartPoint;
        private Point? EndPoint;
        private bool _completeSelect;
        private readonly ICroppable owner;
        private readonly CropRegionControl thumbRef;
        private readonly VisualCollection visualChildren;
        private bool inited;

        /// <summary>
        /// The base cast means owner must be a Canvas as well as an ICroppable.
        /// </summary>
        public CropAdorner(ICroppable owner, Point? startPoint) : base((Canvas)owner)
        {
            this.owner = owner;
            StartPoint = startPoint;
            thumbRef = new CropRegionControl { Visual = owner, Left = 0, Top = 0 };
            thumbRef.CropEvent += OnCrop;
            thumbRef.CancelEvent += OnCancel;
            // Any change to the region re-runs ArrangeOverride so the control is placed at its new
            // bounds.
            thumbRef.ChangedRegionEvent += delegate { InvalidateArrange(); };

            visualChildren = new VisualCollection(this);
            visualChildren.Add(thumbRef);            
            Cursor = Cursors.Cross;
        }

        private void OnCrop(object sender, EventArgs e)
        {
            Crop();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            owner.UnselectElements();
        }

        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Filling the adorner with a transparent brush makes the whole area hit-testable, so
            // mouse events reach it even where nothing else is drawn.
            dc.DrawRectangle(new SolidColorBrush(Colors.Transparent), null, new Rect(RenderSize));            

            // This runs once; later renders leave the region as the user set it.
            if (!inited)
            {
                thumbRef.Left = 0;
                thumbRef.Top = 0;
                thumbRef.Width = RenderSize.Width;
                thumbRef.Height = RenderSize.Height;
                inited = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // 1. Prohibit dragging the selection range
            if (_completeSelect)
            {
                // Double click to crop action
                if (e.ClickCount < 2) return; 
                Crop();
            }
        }

        private void Crop()
        {
            // EndPoint is only set by a drag in OnMouseMove, so cropping before any drag does
            // nothing.
            if (StartPoint.HasValue && EndPoint.HasValue)
            {
                owner.AddRectangle(new Rect(thumbRef.Left, thumbRef.Top, thumbRef.Width, thumbRef.Height));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !_completeSelect)
            {
                // 1. Capture the mouse
                CaptureMouse();
                EndPoint = e.GetPosition(this);

                if (StartPoint.HasValue)
                {
                    // Min and Abs normalise the rectangle for drags in any direction. Example:
                    // start (50, 80) and pointer (20, 100) give Resize(20, 80, 30, 20).
                    thumbRef.Resize(Math.Min(EndPoint.Value.X, StartPoint.Value.X),
                                       Math.Min(EndPoint.Value.Y, StartPoint.Value.Y),
                                       Math.Abs(EndPoint.Value.X - StartPoint.Value.X),
                                       Math.Abs(EndPoint.Value.Y - StartPoint.Value.Y));

                    // Tell the parent the size information of the current clipping area
                    owner.Scroll(e.GetPosition((IInputElement)owner));
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // 1. Release the mouse
            ReleaseMouseCapture();

            // 2. Update resize flag          
            _completeSelect = true;
            // Any button release ends the selection, and after that OnMouseMove no longer resizes
            // the region.
            Cursor = Cursors.Arrow;

            // 3. Set size of crop view
            thumbRef.IsSelected = true;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // A NaN Width means the region has not been sized yet, so it fills the adorner;
            // otherwise it is placed at its own Left, Top and size.
            thumbRef.Arrange(double.IsNaN(thumbRef.Width) ? new Rect(arrangeBounds) : new Rect(thumbRef.Left, thumbRef.Top, thumbRef.Width, thumbRef.Height));            
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }


        // 1. When this function is called, we assume that the policy to remove the crop area
        //    has ben triggered.
        public void RemoveSelf()
        {
            // 1. Get this adorner's adorner layer.
            var layer = AdornerLayer.GetAdornerLayer((UIElement)owner);

            // If the owner has no adorner layer, there is nothing to remove.
            if (layer != null)
            {
                // 2. Unbind this adorner from the adorner layer.
                layer.Remove(this);
            }
        }

        public void CancelCrop()
        {
            // Only the region's selection is cleared; _completeSelect stays true, so dragging does
            // not start a new region.
            thumbRef.IsSelected = false;
        }
    }
}
