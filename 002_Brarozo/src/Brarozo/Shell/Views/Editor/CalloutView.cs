/*
 * Edits a callout annotation whose pointer tip is held in the Callout part's AnchorPoint, stored
 * as a fraction of the view's Width and Height and allowed to fall outside 0..1. UpdateAnchor
 * moves the PART_StrokeThumb_Left thumb onto that tip and runs after template application, size
 * changes and anchor drags. A resize first records undo state and the tip's absolute board
 * position, and DeltaResize then recomputes AnchorPoint so the tip stays put while the box
 * changes. DeltaMove drags only the tip, clamped to the editor board, and
 * UpdateTextBoxBorderDirection moves the text box above or below and left or right depending on
 * room and zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Expression.Controls;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views.Editor
{
    internal class CalloutView : Brarozo.Shell.Views.Editor.AnnotationView, IEditable
    {
        static CalloutView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CalloutView), new FrameworkPropertyMetadata(typeof(CalloutView)));
        }

        public CalloutView(CalloutViewModel vm) : base(vm)
        {
        }

        public CalloutViewModel CalloutViewModel
        {
            get { return (CalloutViewModel)UnderlyingAnnotation; }
        }

        Callout _callout;
        Thumb _calloutHook;
        Thumb _thumb;
        Point _mousePos;
        Border _textBoxBorder;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _callout = (Callout)Template.FindName("PART_Callout", this);
            _calloutHook = (Thumb)Template.FindName("PART_StrokeThumb_Left", this);
            _thumb = (Thumb)Template.FindName("PART_StrokeThumb_Right", this);

            // Releasing the mouse on the right stroke thumb gives keyboard focus back to
            // EditorBoard.
            _thumb.PreviewMouseUp += delegate { EditorBoard.Focus(); };
            _textBoxBorder = (Border)Template.FindName("PART_TextBoxBorder", this);

            UpdateAnchor();
        }

        void UpdateAnchor()
        {
            if (_calloutHook == null) return;  
            if (_callout == null) return;

            if (!DoubleUtils.GreaterThan(Height, 0) || !DoubleUtils.GreaterThan(Width, 0)) return; // This object must has been (being) deleted

            var sw = _callout.StrokeThickness;

            // Now, CalloutView leverage proxythumb as stroke drag handle, we need
            // to update the position of proxythumb

            var xOffset = _callout.AnchorPoint.X * Width;
            var yOffset = _callout.AnchorPoint.Y * Height;

            var newMargin = new Thickness();

            // An anchor left of the right edge is measured from the left; at or past the right
            // edge the thumb is right-aligned so a negative margin can push it outside. Example:
            // Width 200, AnchorPoint.X 0.25 and stroke 2 give a left margin of 50 - 2 = 48;
            // AnchorPoint.X 1.5 gives a right margin of 200 - 300 - 2 = -102.
            if (DoubleUtils.LessThan(_callout.AnchorPoint.X, 1)) 
            {
                _calloutHook.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                newMargin.Left = xOffset - sw;
            }
            else
            {
                _calloutHook.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                newMargin.Right = Width - xOffset - sw;
            }

            if (DoubleUtils.LessThan(_callout.AnchorPoint.Y, 1))
            {
                _calloutHook.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                newMargin.Top = yOffset - sw;
            }
            else
            {
                _calloutHook.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                newMargin.Bottom = Height - yOffset - sw;
            }

            // If any margin came out infinite, the thumb keeps its previous margin.
            if (double.IsInfinity(newMargin.Left)) return;
            if (double.IsInfinity(newMargin.Top)) return;
            if (double.IsInfinity(newMargin.Bottom)) return;
            if (double.IsInfinity(newMargin.Right)) return;

            _calloutHook.Margin = newMargin;
        }

        public override void HandleHeightChanged(double newHeight)
        {
            base.HandleHeightChanged(newHeight);
            UpdateAnchor();
        }

        public override void HandleWidthChanged(double newWidth)
        {
            base.HandleWidthChanged(newWidth);
            UpdateAnchor();
        }

        protected override void OnBeginResize()
        {
            // One undo checkpoint records position, size and anchor together, so undoing a resize
            // restores the box and its tip as one step.
            Global.Undo.ExecuteCheckpoint(() => {
                Global.Undo.RegisterChange(CalloutViewModel, () => CalloutViewModel.ActualLeft);
                Global.Undo.RegisterChange(CalloutViewModel, () => CalloutViewModel.ActualTop);
                Global.Undo.RegisterChange(CalloutViewModel, () => CalloutViewModel.ActualWidth);
                Global.Undo.RegisterChange(CalloutViewModel, () => CalloutViewModel.ActualHeight);
                Global.Undo.RegisterChange(CalloutViewModel, () => CalloutViewModel.AnchorPoint);
            });

            if (_callout == null) return;
            if (!DoubleUtils.GreaterThan(Height, 0) || !DoubleUtils.GreaterThan(Width, 0)) return;

            // _mousePos holds the tip's absolute position on the board at the start of the resize,
            // not the pointer's.
            _mousePos = new Point(_callout.AnchorPoint.X * Width + Left, _callout.AnchorPoint.Y * Height + Top);
        }

        public override void DeltaResize(double x, double y, double dx, double dy)
        {
            if (IsBeingResized)
            {
                if (_callout != null)
                {
                    // A zero new size would divide by zero, so the anchor falls back to the
                    // top-left corner.
                    if (dx == 0 || dy == 0)
                    {
                        _callout.AnchorPoint = new Point(0, 0);
                    }
                    else
                    {
                        // Inverts the formula from OnBeginResize, with x and y in place of Left
                        // and Top and dx and dy in place of Width and Height, which keeps the tip
                        // at the same board point. Example: tip at 150, x 100 and dx 200 give
                        // 0.25.
                        var x2 = (_mousePos.X - x) / dx;
                        var y2 = (_mousePos.Y - y) / dy;

                        _callout.AnchorPoint = new Point(x2, y2);
                    }
                }
            }

            base.DeltaResize(x, y, dx, dy);
        }        

        public override void DeltaMove(object sender, double horizontalChange, double verticalChange)
        {            
            if (_callout != null)
            {
                if (!DoubleUtils.GreaterThan(Height, 0) || !DoubleUtils.GreaterThan(Width, 0)) return;

                // Tip position in board coordinates, used to test against the board edges.
                var xOffset = _callout.AnchorPoint.X * Width + Left;
                var yOffset = _callout.AnchorPoint.Y * Height + Top;

                var newX = xOffset + horizontalChange;
                double x;

                // Past an edge the tip is pinned to that edge instead of moving by the full
                // change. Example: Left 50, Width 100 and AnchorPoint.X 0.5 put the tip at 100; a
                // change of -120 gives -20, so X becomes (0 - 50) / 100 = -0.5, the board's left
                // edge.
                if (DoubleUtils.LessThan(newX, 0)) x = (0 - Left)/Width;
                else if (DoubleUtils.GreaterThan(newX, EditorBoard.Width)) x = (EditorBoard.Width - Left)/Width;
                else x = _callout.AnchorPoint.X + horizontalChange/Width;

                var newY = yOffset + verticalChange;
                double y;

                if (DoubleUtils.LessThan(newY, 0)) y = (0 - Top)/Height;
                else if (DoubleUtils.GreaterThan(newY, EditorBoard.Height)) y = (EditorBoard.Height - Top)/Height;
                else y = _callout.AnchorPoint.Y + verticalChange/Height;

                // Only the anchor changes here; Left and Top stay as they are, which matches
                // OnBeginMove recording just AnchorPoint for undo.
                _callout.AnchorPoint = new Point(x, y);

                UpdateAnchor();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            AnnotationSelected();

            // Leaving Handled false lets the button-up continue routing to other handlers after
            // the selection is made.
            e.Handled = false;
        }

        protected override void OnBeginMove()
        {
            var model = (CalloutViewModel)UnderlyingAnnotation;

            Global.Undo.ExecuteCheckpoint(() => Global.Undo.RegisterChange(model, () => model.AnchorPoint));
        }

        public override void UpdateTextBoxBorderDirection()
        {
            if (_textBoxBorder == null) return;
            if (EditorBoard == null) return;

            var zoom = EditorBoard.Zoom;

            var height = _textBoxBorder.ActualHeight;
            var width = _textBoxBorder.ActualWidth;

            var margin = new Thickness { Left = 0 };

            // The text box goes below when there is less than its scaled height of room above the
            // view, or when the tip points above the box within the text box's width fraction;
            // otherwise it sits above.
            if (Top < height / zoom || (_callout != null && _callout.AnchorPoint.Y < 0 && _callout.AnchorPoint.X < width / zoom / Width))
            {
                _textBoxBorder.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                margin.Bottom = -height * (1 - 1 / zoom) - height / zoom - 10 * zoom;
            }
            else
            {
                _textBoxBorder.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Example: zoom 2 and height 40 give a top margin of -20 - 20 = -40.
                margin.Top = -height / zoom - 10 * zoom;
            }

            // If less than the scaled text box width remains between Left and the board's right
            // edge, the box is right-aligned so it opens leftwards.
            if ((EditorBoard.Width - Left) < (width / zoom))
            {
                _textBoxBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                margin.Left = -width / zoom;
                margin.Right = -width * (1 - 1 / zoom);
            }
            else
            {
                _textBoxBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                margin.Left = 0;
                margin.Right = -width / zoom;
            }

            _textBoxBorder.Margin = margin;
        }

        public void FocusText()
        {
            // The text box is looked up on every call; if the template has no such part, nothing
            // is focused.
            var textBox = (TextBox)Template.FindName("PART_textBox", this);
            if (textBox != null) textBox.Focus();
        }
    }
}
