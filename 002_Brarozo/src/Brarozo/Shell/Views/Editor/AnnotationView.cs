using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using A;
using Brarozo.Shell.App;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Controls;

namespace Brarozo.Shell.Views.Editor
{
    /// <summary>
    /// The control of one annotation on the board (EditorBoard): it sits on the board's canvas, mirrors its
    /// position and size into the annotation's view model (relative to the screenshot), and is
    /// selected, moved, resized and deleted through the board. Its template's proxy thumbs drive
    /// the moves and resizes; a part named PART_Border shows while it is selected.
    /// </summary>
    internal class AnnotationView : Control, IMovable, IResizable
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(AnnotationView), new UIPropertyMetadata(false, OnIsSelectedChanged));

        private bool isBeingMoved;
        private bool isBeingResized;
        private ArrowPointAdorner anchorAdorner;
        private AdornerLayer anchorLayer;

        public AnnotationView(AnnotationViewModel annotation)
        {
            UnderlyingAnnotation = annotation;
            DataContext = annotation;
            Focusable = true;

            // A redrawn board drops its controls; their anchor adorners go with them.
            Unloaded += delegate
            {
                if (anchorAdorner == null) return;
                anchorLayer.Remove(anchorAdorner);
                anchorAdorner = null;
            };
        }

        public AnnotationViewModel UnderlyingAnnotation { get; private set; }

        /// <summary>
        /// The board this annotation is drawn on, or null while it is on no board.
        /// </summary>
        public EditorBoard EditorBoard
        {
            get { return Parent as EditorBoard; }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The stacking order on the board, kept in the view model so that it is saved.
        /// </summary>
        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set
            {
                Panel.SetZIndex(this, value);
                UnderlyingAnnotation.ZIndex = value;
            }
        }

        public double Left
        {
            get { return Canvas.GetLeft(this); }
        }

        public double Top
        {
            get { return Canvas.GetTop(this); }
        }

        public virtual bool IsBeingMoved
        {
            get { return isBeingMoved; }
            set
            {
                if (isBeingMoved == value) return;
                isBeingMoved = value;
                if (value) OnBeginMove(); else OnEndMove();
                SetBorderVisibility();
                SetAnchorVisibility();
            }
        }

        public bool IsBeingResized
        {
            get { return isBeingResized; }
            set
            {
                if (isBeingResized == value) return;
                isBeingResized = value;
                if (value) OnBeginResize();
                SetBorderVisibility();
                SetAnchorVisibility();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            SetBorderVisibility();
        }

        /// <summary>
        /// Places the annotation on the board and writes the new bounds into its view model.
        /// </summary>
        public void Resize(double left, double top, double width, double height)
        {
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            SetWidth(width);
            SetHeight(height);

            var board = EditorBoard;
            if (board == null) return;
            UnderlyingAnnotation.ActualLeft = left - board.ScreenPosition.X;
            UnderlyingAnnotation.ActualTop = top - board.ScreenPosition.Y;
            UnderlyingAnnotation.ActualWidth = width;
            UnderlyingAnnotation.ActualHeight = height;
            UpdateTextBoxBorderDirection();
        }

        public virtual void SetWidth(double width)
        {
            Width = width;
            HandleWidthChanged(width);
        }

        public virtual void SetHeight(double height)
        {
            Height = height;
            HandleHeightChanged(height);
        }

        public virtual void HandleWidthChanged(double newWidth)
        {
        }

        public virtual void HandleHeightChanged(double newHeight)
        {
        }

        /// <summary>
        /// Keeps a text box that belongs to the annotation inside the board.
        /// </summary>
        public virtual void UpdateTextBoxBorderDirection()
        {
        }

        public virtual void Move(double deltaX, double deltaY)
        {
            Resize(Left + deltaX, Top + deltaY, Width, Height);
        }

        /// <summary>
        /// A drag of a move thumb.
        /// </summary>
        public virtual void DeltaMove(object sender, double horizontalChange, double verticalChange)
        {
            Move(horizontalChange, verticalChange);
        }

        /// <summary>
        /// A drag of a resize thumb, with the new bounds.
        /// </summary>
        public virtual void DeltaResize(double x, double y, double dx, double dy)
        {
            Resize(x, y, dx, dy);
        }

        protected virtual void OnBeginMove()
        {
            var model = UnderlyingAnnotation;
            Global.Undo.ExecuteCheckpoint(() =>
            {
                Global.Undo.RegisterChange(model, () => model.ActualLeft);
                Global.Undo.RegisterChange(model, () => model.ActualTop);
            });
        }

        protected virtual void OnEndMove()
        {
        }

        protected virtual void OnBeginResize()
        {
            var model = UnderlyingAnnotation;
            Global.Undo.ExecuteCheckpoint(() =>
            {
                Global.Undo.RegisterChange(model, () => model.ActualLeft);
                Global.Undo.RegisterChange(model, () => model.ActualTop);
                Global.Undo.RegisterChange(model, () => model.ActualWidth);
                Global.Undo.RegisterChange(model, () => model.ActualHeight);
            });
        }

        /// <summary>
        /// Selects this annotation on its board, which deselects the others.
        /// </summary>
        public void AnnotationSelected()
        {
            if (EditorBoard != null) EditorBoard.SelectAnnotation(this);
            else IsSelected = true;
        }

        public virtual void DeselectAnnotation()
        {
            IsSelected = false;
        }

        /// <summary>
        /// Removes this annotation from its board and its screen, recorded for undo.
        /// </summary>
        public virtual void OnDelete()
        {
            if (EditorBoard != null) EditorBoard.RemoveAnnotation(this);
        }

        /// <summary>
        /// Leaves text editing: the board takes the focus back.
        /// </summary>
        public virtual void EndEdit()
        {
            if (EditorBoard != null && IsKeyboardFocusWithin) EditorBoard.Focus();
        }

        public virtual void Dispose()
        {
        }

        public virtual void SetBorderVisibility()
        {
            var border = Template == null ? null : Template.FindName("PART_Border", this) as UIElement;
            if (border == null) return;
            border.Visibility = IsSelected && !IsBeingMoved && !IsBeingResized ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// A two-point annotation shows its start and end thumbs in an adorner while it is selected.
        /// </summary>
        public void SetAnchorVisibility()
        {
            if (!(this is IAnchorMovable)) return;
            if (anchorAdorner == null)
            {
                anchorLayer = AdornerLayer.GetAdornerLayer(this);
                if (anchorLayer == null) return;
                anchorAdorner = new ArrowPointAdorner(this);
                anchorLayer.Add(anchorAdorner);
            }
            anchorAdorner.Visibility = IsSelected && !IsBeingMoved && !IsBeingResized ? Visibility.Visible : Visibility.Hidden;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!IsSelected) AnnotationSelected();
        }

        private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = (AnnotationView)sender;
            view.SetBorderVisibility();
            view.SetAnchorVisibility();
        }
    }
}
