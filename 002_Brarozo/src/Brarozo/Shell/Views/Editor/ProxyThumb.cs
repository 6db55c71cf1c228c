using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using A;

namespace Brarozo.Shell.Views.Editor
{
    /// <summary>
    /// What a drag of a proxy thumb does to its target.
    /// </summary>
    public enum ProxyThumbKind
    {
        Move,
        Resize,
        Anchor
    }

    /// <summary>
    /// A thumb in a template that hands its drags to the control it belongs to (its templated
    /// parent when that is movable or resizable, else its data context): a Move thumb moves it, a Resize thumb moves the edges
    /// its alignment names (Stretch moves both edges of that axis, Center neither), and an Anchor
    /// thumb moves one anchor of a two-point annotation.
    /// </summary>
    public class ProxyThumb : Thumb
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(ProxyThumbKind), typeof(ProxyThumb), new UIPropertyMetadata(ProxyThumbKind.Move));

        public ProxyThumb()
        {
            DragStarted += (s, e) => SetDragging(true);
            DragDelta += (s, e) => OnDelta(e.HorizontalChange, e.VerticalChange);
            DragCompleted += (s, e) => SetDragging(false);
        }

        public ProxyThumbKind Kind
        {
            get { return (ProxyThumbKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        /// <summary>
        /// A thumb in an adorner's chrome acts on the adorned control, its data context.
        /// </summary>
        private object Target
        {
            get { return TemplatedParent is IMovable || TemplatedParent is IResizable ? TemplatedParent : DataContext; }
        }

        private void SetDragging(bool dragging)
        {
            var target = Target;
            if (Kind == ProxyThumbKind.Anchor && target is IAnchorMovable) ((IAnchorMovable)target).IsAnchorBeingMoved = dragging;
            else if (Kind == ProxyThumbKind.Resize && target is IResizable) ((IResizable)target).IsBeingResized = dragging;
            else if (Kind == ProxyThumbKind.Move && target is IMovable) ((IMovable)target).IsBeingMoved = dragging;
        }

        private void OnDelta(double horizontalChange, double verticalChange)
        {
            var target = Target;
            if (Kind == ProxyThumbKind.Anchor && target is IAnchorMovable)
            {
                ((IAnchorMovable)target).MoveAnchor(this, horizontalChange, verticalChange);
            }
            else if (Kind == ProxyThumbKind.Move && target is AnnotationView)
            {
                ((AnnotationView)target).DeltaMove(this, horizontalChange, verticalChange);
            }
            else if (Kind == ProxyThumbKind.Move && target is IMovable)
            {
                ((IMovable)target).Move(horizontalChange, verticalChange);
            }
            else if (Kind == ProxyThumbKind.Resize && target is IResizable)
            {
                var r = (IResizable)target;
                var x = ResizeEdges(HorizontalAlignment == HorizontalAlignment.Left, HorizontalAlignment == HorizontalAlignment.Right,
                    HorizontalAlignment == HorizontalAlignment.Stretch, r.Left, r.Width, r.MinWidth, horizontalChange);
                var y = ResizeEdges(VerticalAlignment == VerticalAlignment.Top, VerticalAlignment == VerticalAlignment.Bottom,
                    VerticalAlignment == VerticalAlignment.Stretch, r.Top, r.Height, r.MinHeight, verticalChange);
                if (target is AnnotationView) ((AnnotationView)target).DeltaResize(x.X, y.X, x.Y, y.Y);
                else r.Resize(x.X, y.X, x.Y, y.Y);
            }
        }

        /// <summary>
        /// The new start and length of one axis: the near edge keeps the far edge in place, the
        /// far edge keeps the start, both move the whole span; the length never drops below min.
        /// </summary>
        private static Point ResizeEdges(bool near, bool far, bool both, double start, double length, double min, double change)
        {
            if (near)
            {
                var newLength = Math.Max(min, length - change);
                return new Point(start + length - newLength, newLength);
            }
            if (far) return new Point(start, Math.Max(min, length + change));
            return new Point(both ? start + change : start, length);
        }
    }
}
