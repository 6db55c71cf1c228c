// Stand-in for GongSolutions.Wpf.DragDrop's DragDrop attached properties, DropInfo and
// DropTargetAdorners: an ItemsControl marked IsDragSource drags its selected item; one marked
// IsDropTarget hands its DropHandler the insertion index under the mouse on DragOver and Drop, and
// shows the adorner the handler chose.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Setting either flag first unhooks its handlers and hooks them again only when true, so
    /// repeated sets never double them. A press on an item records its position in one static field
    /// shared by all sources. A move past the system drag distance with the button held clears it
    /// and drags the selected item, or a new object when nothing is selected. Each DragOver swaps
    /// the old adorner for a new one.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static Point? dragStart;
        private static Adorner adorner;

        public static bool GetIsDragSource(UIElement element) { return (bool)element.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement element, bool value) { element.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement element) { return (bool)element.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement element, bool value) { element.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(UIElement element) { return (IDropTarget)element.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement element, IDropTarget value) { element.SetValue(DropHandlerProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += SourceMouseDown;
            element.PreviewMouseMove += SourceMouseMove;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= TargetDragOver;
            element.PreviewDragLeave -= TargetDragLeave;
            element.PreviewDrop -= TargetDrop;
            if (!(bool)e.NewValue) return;
            element.PreviewDragOver += TargetDragOver;
            element.PreviewDragLeave += TargetDragLeave;
            element.PreviewDrop += TargetDrop;
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on an item starts a drag, not one on a scroll bar or empty space.
            var itemsControl = sender as ItemsControl;
            dragStart = itemsControl != null && ItemsControl.ContainerFromElement(itemsControl, (DependencyObject)e.OriginalSource) != null
                ? e.GetPosition(itemsControl) : (Point?)null;
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed) return;
            var delta = e.GetPosition(itemsControl) - dragStart.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            dragStart = null;
            var selector = itemsControl as System.Windows.Controls.Primitives.Selector;
            var data = selector != null && selector.SelectedItem != null ? selector.SelectedItem : new object();
            System.Windows.DragDrop.DoDragDrop(itemsControl, data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        private static void TargetDragOver(object sender, DragEventArgs e)
        {
            // With no DropHandler set, this stub ignores the drag and leaves it unhandled, unlike
            // GongSolutions, which falls back to its default drop handler.
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null) return;

            var dropInfo = new DropInfo((ItemsControl)sender, e);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;

            RemoveAdorner();
            if (dropInfo.Effects == DragDropEffects.None || dropInfo.DropTargetAdorner == null) return;
            var layer = AdornerLayer.GetAdornerLayer((UIElement)sender);
            if (layer == null) return;
            adorner = (Adorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, (UIElement)sender, dropInfo);
            layer.Add(adorner);
        }

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null) return;

            var dropInfo = new DropInfo((ItemsControl)sender, e);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None) handler.Drop(dropInfo);
            e.Handled = true;
        }

        private static void RemoveAdorner()
        {
            if (adorner == null) return;
            var layer = VisualTreeHelper.GetParent(adorner) as AdornerLayer;
            if (layer != null) layer.Remove(adorner);
            adorner = null;
        }
    }

    /// <summary>
    /// Where a drop falls: before the item under the mouse, or after it when the mouse is past its
    /// middle (along the direction the items flow); after the last item over empty space.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(ItemsControl target, DragEventArgs e)
        {
            TargetControl = target;
            Effects = DragDropEffects.None;
            InsertIndex = target.Items.Count;

            var container = ItemsControl.ContainerFromElement(target, (DependencyObject)e.OriginalSource) as FrameworkElement;
            if (container == null) return;

            var panel = VisualTreeHelper.GetParent(container);
            var orientation = panel == null ? null : panel.GetType().GetProperty("Orientation");
            IsHorizontal = orientation != null && Equals(orientation.GetValue(panel, null), Orientation.Horizontal);

            var position = e.GetPosition(container);
            var pastMiddle = IsHorizontal ? position.X > container.ActualWidth / 2 : position.Y > container.ActualHeight / 2;
            InsertIndex = target.ItemContainerGenerator.IndexFromContainer(container) + (pastMiddle ? 1 : 0);
        }

        public ItemsControl TargetControl { get; private set; }

        public bool IsHorizontal { get; private set; }

        public int InsertIndex { get; private set; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }

    public static class DropTargetAdorners
    {
        /// <summary>A line across the target at the insertion point.</summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    public class DropTargetInsertionAdorner : Adorner
    {
        private readonly DropInfo dropInfo;

        public DropTargetInsertionAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement)
        {
            this.dropInfo = (DropInfo)dropInfo;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var target = dropInfo.TargetControl;
            var count = target.Items.Count;
            if (count == 0) return;

            // The line runs along the near edge of the item at the insertion index, or the far
            // edge of the last item when inserting at the end.
            var atEnd = dropInfo.InsertIndex >= count;
            var container = target.ItemContainerGenerator.ContainerFromIndex(atEnd ? count - 1 : dropInfo.InsertIndex) as FrameworkElement;
            if (container == null) return;

            var bounds = container.TransformToAncestor(target).TransformBounds(new Rect(0, 0, container.ActualWidth, container.ActualHeight));
            var pen = new Pen(SystemColors.HighlightBrush, 2);
            if (dropInfo.IsHorizontal)
            {
                var x = atEnd ? bounds.Right : bounds.Left;
                drawingContext.DrawLine(pen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
            }
            else
            {
                var y = atEnd ? bounds.Bottom : bounds.Top;
                drawingContext.DrawLine(pen, new Point(bounds.Left, y), new Point(bounds.Right, y));
            }
        }
    }
}
