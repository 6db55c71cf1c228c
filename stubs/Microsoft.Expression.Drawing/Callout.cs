// Stand-in for Microsoft.Expression.Drawing's Callout: a rectangle with a pointer whose tip is
// AnchorPoint, given as a fraction of the shape's own width and height (so (0.5, 1.5) lies half
// a height below the bottom edge). It is drawn as a plain WPF shape with Fill, Stroke and
// StrokeThickness.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Controls
{
    public class Callout : Shape
    {
        public static readonly DependencyProperty AnchorPointProperty = DependencyProperty.Register(
            "AnchorPoint", typeof(Point), typeof(Callout),
            new FrameworkPropertyMetadata(new Point(0, 1.25), FrameworkPropertyMetadataOptions.AffectsRender));

        public Point AnchorPoint
        {
            get { return (Point)GetValue(AnchorPointProperty); }
            set { SetValue(AnchorPointProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get { return CreateGeometry(RenderSize, AnchorPoint); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = Stroke == null ? null : new Pen(Stroke, StrokeThickness);
            drawingContext.DrawGeometry(Fill, pen, DefiningGeometry);
        }

        /// <summary>
        /// The box and a pointer from its centre, a fifth of the box's smaller side wide at the
        /// base, to the anchor.
        /// </summary>
        private static Geometry CreateGeometry(Size size, Point anchor)
        {
            var box = new RectangleGeometry(new Rect(size));
            var centre = new Point(size.Width / 2, size.Height / 2);
            var tip = new Point(anchor.X * size.Width, anchor.Y * size.Height);
            var half = System.Math.Min(size.Width, size.Height) / 10;
            var along = tip - centre;
            if (along.Length == 0) return box;
            along.Normalize();
            var across = new Vector(-along.Y, along.X) * half;

            var pointer = new StreamGeometry();
            using (var context = pointer.Open())
            {
                context.BeginFigure(centre + across, true, true);
                context.LineTo(tip, true, true);
                context.LineTo(centre - across, true, true);
            }

            return Geometry.Combine(box, pointer, GeometryCombineMode.Union, null);
        }
    }
}
