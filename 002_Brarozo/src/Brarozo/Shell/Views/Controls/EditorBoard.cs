using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using A;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Editor;

namespace Brarozo.Shell.Views.Controls
{
    /// <summary>
    /// Drawing surface that shows the current screen's image with one AnnotationView per annotation, and
    /// handles drawing, selection, z-order, deletion and cropping. It must be hosted directly in a
    /// ZoomControl.
    /// </summary>
    internal class EditorBoard : Canvas, ICroppable
    {
        /// <summary>
        /// The point from which the drawing will originate.
        /// </summary>
        private Nullable<Point> drawingOrigin;

        /// <summary>
        /// Holds the flag for whether the mouse has moved.
        /// </summary>
        private bool hasMoved = false;

        /// <summary>
        /// Used to perform any necessary drawing actions for the current tool.
        /// </summary>
        private AnnotationView activeElement;

        /// <summary>
        /// Holds the newly added annotations.
        /// </summary>
        private IList<AnnotationView> annotationElements;

        /// <summary>
        /// Child element that handles the croppping.
        /// </summary>
        private CropAdorner cropAdorner;

        /// <summary>
        /// The backing store for the current screen.
        /// </summary>
        public static readonly DependencyProperty CurrentScreenProperty = DependencyProperty.Register(
            DM.A(27520),
            typeof(ScreenViewModel),
            typeof(EditorBoard),
            new UIPropertyMetadata(null, CurrentScreenChanged));

        /// <summary>
        /// The backing store for the current drawing tool.
        /// </summary>
        public static readonly DependencyProperty CurrentDrawingToolProperty = DependencyProperty.Register(
            DM.A(27547), 
            typeof(DrawingTool), 
            typeof(EditorBoard), 
            new UIPropertyMetadata(DrawingTool.None, CurrentDrawingToolChanged));

        /// <summary>
        /// The backing store for the window position.
        /// </summary>
        public static readonly DependencyProperty WindowLeftProperty = DependencyProperty.Register(
            DM.A(27584), 
            typeof(double), 
            typeof(EditorBoard), 
            new UIPropertyMetadata(0.0, OnWindowLeftChanged));

        /// <summary>
        /// The backing store for the window position.
        /// </summary>
        public static readonly DependencyProperty WindowTopProperty = DependencyProperty.Register(
            DM.A(27605),
            typeof(double),
            typeof(EditorBoard), 
            new UIPropertyMetadata(0.0, OnWindowTopChanged));

        /// <summary>
        /// The backing store for the free version flag.
        /// </summary>
        public static readonly DependencyProperty IsFreeVersionProperty = DependencyProperty.Register(DM.A(27624), typeof(bool), typeof(EditorBoard), 
            new UIPropertyMetadata(true, OnIsFreeVersionChanged));

        /// <summary>
        /// Holds the background image.
        /// </summary>
        private Image backgroundImage;

        /// <summary>
        /// The position of the screen in the viewport.
        /// </summary>
        private Point screenPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorBoard"/> class.
        /// </summary>
        public EditorBoard()
        {
            this.annotationElements = new List<AnnotationView>();

            // The canvas must be focusable for Focus() in OnMouseDown and for Delete to work, but
            // it is kept out of Tab navigation.
            this.Focusable = true;
            KeyboardNavigation.SetIsTabStop(this, false);
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
            WpfUtils.Command(this, ApplicationCommands.Delete, this.DeleteSelectedElements);
            this.LostKeyboardFocus += OnLostKeyboardFocus;
        }

        /// <summary>
        /// Gets or sets the current screen.
        /// </summary>
        /// <value>The current screen.</value>
        public ScreenViewModel CurrentScreen
        {
            get
            {
                return (ScreenViewModel)this.GetValue(CurrentScreenProperty);
            }

            set
            {
                this.SetValue(CurrentScreenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current drawing tool.
        /// </summary>
        /// <value>The current drawing tool.</value>
        public DrawingTool CurrentDrawingTool
        {
            get
            {
                return (DrawingTool)this.GetValue(CurrentDrawingToolProperty);
            }

            set
            {
                this.SetValue(CurrentDrawingToolProperty, value);
            }
        }

        /// <summary>
        /// The strip's left position.
        /// </summary>
        public double WindowLeft
        {
            get
            {
                return (double)this.GetValue(WindowLeftProperty);
            }

            set
            {
                this.SetValue(WindowLeftProperty, value);
            }
        }

        /// <summary>
        /// The strip's top position.
        /// </summary>
        public double WindowTop
        {
            get
            {
                return (double)this.GetValue(WindowTopProperty);
            }

            set
            {
                this.SetValue(WindowTopProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is free version.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is free version; otherwise, <c>false</c>.
        /// </value>
        public bool IsFreeVersion
        {
            get
            {
                return (bool)this.GetValue(IsFreeVersionProperty);
            }

            set
            {
                this.SetValue(IsFreeVersionProperty, value);
            }
        }

        /// <summary>
        /// Gets the current mouse point in the viewport.
        /// </summary>
        public Point ViewportPoint
        {
            get
            {
                return _zoomControl.ViewportPoint;
            }
        }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        public double Zoom
        {
            get
            {
                return this._zoomControl.Zoom;
            }
        }

        /// <summary>
        /// Gets the private zoom control.
        /// </summary>
        /// <value>The _zoom control.</value>
        private ZoomControl _zoomControl
        {
            get
            {
                // ViewportPoint, Zoom and Scroll all go through this cast. They only work while the
                // canvas's direct parent is a ZoomControl; any other parent throws InvalidCastException.
                return (ZoomControl)this.Parent; 
            }
        }

        /// <summary>
        /// Gets the background image.
        /// </summary>
        /// <value>The background image.</value>
        public Image BackgroundImage
        {
            get { return this.backgroundImage; }
            private set { this.backgroundImage = value; }
        }

        /// <summary>
        /// Gets the position of the screenshot in the view.
        /// </summary>
        /// <value>The screen position.</value>
        public Point ScreenPosition
        {
            get { return this.screenPosition; }
            private set { this.screenPosition = value; }
        }

        /// <summary>
        /// Gets the currently selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public AnnotationView SelectedItem
        {
            get
            {
                // Only the first selected element is returned, even if several are selected.
                return this.annotationElements.Where(item => item.IsSelected).FirstOrDefault();
            }
        }

        /// <summary>
        /// Crops the image on this canvas to the specified location.
        /// </summary>
        /// <param name="cropRect"></param>
        public void AddRectangle(Rect cropRect)
        {
            // Any crop adorner is removed first. This happens even when the crop is then
            // abandoned, and it also resets a Crop tool to None.
            UnselectElements();

            // Ensure the crop is constrained to the image's bounds.
            var actualLeft = Math.Max(cropRect.Left, this.ScreenPosition.X);
            var actualTop = Math.Max(cropRect.Top, this.ScreenPosition.Y);
            var actualRight = Math.Min(cropRect.Right, this.ScreenPosition.X + this.BackgroundImage.ActualWidth);
            var actualBottom = Math.Min(cropRect.Bottom, this.ScreenPosition.Y + this.BackgroundImage.ActualHeight);

            // && binds tighter than ||, so the four edge tests only count together, while either
            // of the two size tests against 1 abandons the crop on its own. An abandoned crop
            // records nothing for undo and leaves the screen unchanged.
            if (DoubleUtils.LessThanOrClose(actualLeft, this.ScreenPosition.X) &&
                DoubleUtils.LessThanOrClose(actualTop, this.ScreenPosition.Y) &&
                DoubleUtils.GreaterThanOrClose(actualRight, this.ScreenPosition.X + this.BackgroundImage.ActualWidth) &&
                DoubleUtils.GreaterThanOrClose(actualBottom, this.ScreenPosition.Y + this.BackgroundImage.ActualHeight) || 
                DoubleUtils.LessThanOrClose(actualRight - actualLeft, 1) || 
                DoubleUtils.LessThanOrClose(actualBottom - actualTop, 1))
            {
                return;
            }

            Rect actualCropRect = new Rect(
                actualLeft,
                actualTop,
                actualRight - actualLeft,
                actualBottom - actualTop);

            App.Global.Undo.ExecuteCheckpoint(() =>
                {
                    double actualWidth = actualCropRect.Width;
                    double actualHeight = actualCropRect.Height;

                    // Create a temporary canvas for drawing.
                    Canvas tempCanvas = new Canvas()
                    {
                        Width = actualWidth,
                        Height = actualHeight,
                    };

                    // Create a bitmap for keeping the screenshot.
                    WriteableBitmap screenshotBitmap = AnnotationCanvasManagement.GetWriteableBitmap(this.CurrentScreen);

                    // Create an image that holds the screenshot.
                    Image screenShotImage = new Image()
                    {
                        Source = screenshotBitmap,
                        Width = screenshotBitmap.PixelWidth,
                        Height = screenshotBitmap.PixelHeight
                    };

                    // Add the screenshot to the temp canvas and move it to the actual crop position.
                    tempCanvas.Children.Add(screenShotImage);

                    // Store the origional properties on the undo stack.
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () => 
                        this.CurrentScreen.Left);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.Top);

                    // These offsets are zero or negative, because the clamped crop never starts
                    // before the image. For example, an image at (100, 50) cropped from (150, 80)
                    // gives left -50 and top -30. The screenshot is drawn at that offset, so pixel
                    // (50, 30) lands at the temp canvas origin, and every annotation is moved by
                    // the same amount.
                    double left = this.ScreenPosition.X - actualCropRect.X;
                    double top = this.ScreenPosition.Y - actualCropRect.Y;

                    Canvas.SetLeft(screenShotImage, left);
                    Canvas.SetTop(screenShotImage, top);

                    // Write the file to the file system and update the original screen.
                    string guid = Guid.NewGuid().ToString() + Path.GetExtension(this.CurrentScreen.ScreenShotFileName);
                    // The crop is saved under a new Guid name with the old extension instead of
                    // overwriting the current file. That way the old name, which is recorded for
                    // undo just below, still refers to the uncropped image.
                    ImageUtils.SaveToFile(tempCanvas, Path.Combine(this.CurrentScreen.Parent.UnzipDocumentFolder, guid));

                    // Store the origional properties on the undo stack.
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.ScreenShotFileName);
                    // Each property is recorded with Undo.RegisterChange before it is assigned. Keep that order
                    // for any property added here, or undo will capture the new value instead of
                    // the old one.
                    this.CurrentScreen.ScreenShotFileName = guid;

                    // Store the origional properties on the undo stack.
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.ScreenWidth);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.ScreenHeight);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.Left);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.Top);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.Height);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.Width);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.AppWidth);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.AppHeight);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.AppLeft);
                    App.Global.Undo.RegisterChange(this.CurrentScreen, () =>
                        this.CurrentScreen.AppTop);

                    // Next correctly set up all the appropriate dimensional properties.
                    double appOffsetLeft = 0;
                    double appOffsetTop = 0;

                    // The app offsets must be read here, before the assignment below sets AppLeft
                    // and AppTop to zero. They only apply in Application capture mode and are
                    // subtracted from each annotation position as well.
                    if (this.CurrentScreen.CaptureMode == Models.CaptureMode.Application)
                    {
                        appOffsetLeft = this.CurrentScreen.AppLeft;
                        appOffsetTop = this.CurrentScreen.AppTop;
                    }

                    // After the crop, the screen, view and app sizes are all the crop size, and
                    // every origin is zero.
                    this.CurrentScreen.ScreenWidth = this.CurrentScreen.Width = this.CurrentScreen.AppWidth = actualWidth;
                    this.CurrentScreen.ScreenHeight = this.CurrentScreen.Height = this.CurrentScreen.AppHeight = actualHeight;
                    this.CurrentScreen.Left = this.CurrentScreen.Top = this.CurrentScreen.AppLeft = this.CurrentScreen.AppTop = 0;
                    
                    // Update all the annotation positions.
                    foreach (var annotation in this.CurrentScreen.Annotations)
                    {
                        // Special case for arrows.
                        if (annotation is ArrowViewModel)
                        {
                            ArrowViewModel arrow = (ArrowViewModel)annotation;

                            // Store the origional properties on the undo stack.
                            App.Global.Undo.RegisterChange(arrow, () =>
                                arrow.StartPoint);
                            App.Global.Undo.RegisterChange(arrow, () =>
                                arrow.EndPoint);

                            var newStartX = arrow.StartPoint.X + left;
                            var newEndX = arrow.EndPoint.X + left;
                            var newStartY = arrow.StartPoint.Y + top;
                            var newEndY = arrow.EndPoint.Y + top;

                            arrow.StartPoint = new Point(newStartX, newStartY);
                            arrow.EndPoint = new Point(newEndX, newEndY);
                        }

                        // Store the origional properties on the undo stack.
                        App.Global.Undo.RegisterChange(annotation, () =>
                            annotation.ActualLeft);
                        App.Global.Undo.RegisterChange(annotation, () =>
                            annotation.ActualTop);

                        // For example, ActualLeft 200 with left -50 and appOffsetLeft 20 gives
                        // 130. Arrows get this shift too, on top of moving their start and end
                        // points, which do not use the app offset.
                        annotation.ActualLeft = annotation.ActualLeft + left - appOffsetLeft;
                        annotation.ActualTop = annotation.ActualTop + top - appOffsetTop;
                    }
                });

            // The view is rebuilt from CurrentScreen, so the new file and the moved annotations
            // are drawn.
            this.Redraw();
        }

        /// <summary>
        /// Removes the crop tool.
        /// </summary>
        public void UnselectElements()
        {
            if (this.cropAdorner != null)
            {
                this.cropAdorner.RemoveSelf();
                // The adorner is cleared before the tool is reset because setting
                // CurrentDrawingTool calls ApplyDrawingTool, which calls UnselectElements again; with the field
                // already null, that nested call returns at once instead of removing the adorner
                // twice.
                this.cropAdorner = null;

                if (this.CurrentDrawingTool == DrawingTool.Crop)
                {
                    this.CurrentDrawingTool = DrawingTool.None;
                }
            }
        }

        /// <summary>
        /// Occurs when the current screen is changed.  This is called on image load.  
        /// Annotations are added here.
        /// </summary>
        /// <param name="depObj">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        public static void CurrentScreenChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            EditorBoard panel = (EditorBoard)depObj;

            // The old crop adorner is dropped and the view is rebuilt before events are rewired.
            // Unsubscribing the old screen stops its ScreenChanged from redrawing this canvas.
            panel.UnselectElements();
            panel.Redraw();

            if (e.OldValue != null)
            {
                ((ScreenViewModel)e.OldValue).ScreenChanged -= panel.OnCurrentScreenChanged;
            }

            if (e.NewValue != null)
            {
                ((ScreenViewModel)e.NewValue).ScreenChanged += panel.OnCurrentScreenChanged;
            }
        }

        /// <summary>
        /// Occurs when the current drawing tool is changed.
        /// </summary>
        /// <param name="depObj">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        public static void CurrentDrawingToolChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ((EditorBoard)depObj).ApplyDrawingTool();
        }

        /// <summary>
        /// Applies the changes associated with the current drawing tool.
        /// </summary>
        private void ApplyDrawingTool()
        {
            // Changing the tool always drops the crop adorner. A Crop tool that is still set is
            // reset to None by UnselectElements.
            this.UnselectElements();

            // Update the cursor.
            this.Cursor = this.CurrentDrawingTool != DrawingTool.None ? Cursors.Cross : Cursors.Arrow;
        }

        /// <summary>
        /// Occurs when the screen is drawn.
        /// </summary>
        public event EventHandler<EventArgs> ScreenDrawn;

        /// <summary>
        /// Raises the screen draw event.
        /// </summary>
        public void RaiseScreenDrawn()
        {
            if (this.ScreenDrawn != null)
            {
                this.ScreenDrawn(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the current screen's IsSelected property is changed.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="e">The event agruments.</param>
        private void OnCurrentScreenChanged(object sender, EventArgs e)
        {
            this.Redraw();
        }
         
        /// <summary>
        /// Handles the base class button down event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (this.CurrentScreen == null)
            {
                return;
            }

            this.CurrentScreen.Parent.FilterActiveScreens();
            this.drawingOrigin = e.GetPosition(this);

            // Only a press on the bare canvas clears the selection; a press on an annotation
            // leaves it alone.
            if (this.IsMouseDirectlyOver)
            {
                DeselectAll();
            }

            // Focus is taken so that the Delete command reaches this canvas.
            this.Focus();
        }

        /// <summary>
        /// Handles the base class mouse move event.
        /// </summary>
        /// <param name="e">The event argument.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // If the mouse isn't clicked, then bail out.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Moving without the left button ends any pending drag. This way a press that was
                // released elsewhere cannot later start drawing.
                this.drawingOrigin = null;
                this.ReleaseMouseCapture();

                return;
            }

            // Check if this is the first click.
            if (this.drawingOrigin.HasValue)
            {
                // The crop adorner is created once, on the first move of a drag, and anchored at
                // the press point.
                if (this.CurrentDrawingTool == DrawingTool.Crop)
                {
                    // Add the crop tool.
                    if (this.cropAdorner == null)
                    {
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                        this.cropAdorner = new CropAdorner(this, this.drawingOrigin);
                        layer.Add(this.cropAdorner);
                    }
                }
                else if (this.activeElement == null && this.CurrentDrawingTool != DrawingTool.Crop)
                {
                    App.Global.Undo.ListenWhile(() => this.CreateDrawingElement());

                    if (this.activeElement != null)
                    {
                        // The element is kept in two places: in annotationElements for the view
                        // and in the screen's Annotations for the model. The add is recorded for
                        // undo before the model add.
                        this.annotationElements.Add(this.activeElement);

                        // Ensure that the elements are properly tracked on the undo stack.
                        App.Global.Undo.RegisterAdd(this.CurrentScreen.Annotations, activeElement.UnderlyingAnnotation);
                        this.CurrentScreen.Annotations.Add(activeElement.UnderlyingAnnotation);

                        // Set the z-index is necessary.
                        if (this.CurrentDrawingTool != DrawingTool.Blackout)
                        {
                            // A new element goes on top: with two elements already present, the
                            // third gets ZIndex 3. Blackout elements keep the ZIndex they were
                            // created with.
                            this.activeElement.ZIndex = this.annotationElements.Count;
                        }
                        // hasMoved is only set once an element has been created, so mouse capture
                        // starts only for a real drawing drag. It stays set until mouse up.
                        this.hasMoved = true;
                    }
                }
                else
                {
                    this.DrawShape(e);
                }

                // Get the mouse position relative to the control and return the updated mouse position.
                this.Scroll(e.GetPosition(this));
            }

            // Set the capture if the mouse button is down.
            if (this.hasMoved)
            {
                this.CaptureMouse();
            }
        }

        /// <summary>
        /// Handles the mouse up event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            this.ReleaseMouseCapture();

            if (this.activeElement != null)
            {
                this.activeElement.AnnotationSelected();

                if (this.activeElement is IEditable)
                {
                    ((IEditable)this.activeElement).FocusText();
                }

                this.activeElement = null;
                // The origin is only cleared here when an element was being drawn; otherwise the
                // next move without the button pressed clears it.
                this.drawingOrigin = null;
            }

            // The tool is reset to None after every mouse up, even when nothing was drawn, so each
            // tool choice covers a single drag.
            this.CurrentDrawingTool = DrawingTool.None;
            this.hasMoved = false;
        }

        /// <summary>
        /// Captures the mouse in the zoom control.
        /// </summary>
        /// <param name="point">The point of capture.</param>
        public void Scroll(Point point)
        {
            this._zoomControl.KeepPointInView(point);
        }

        /// <summary>
        /// Raises an element to the top of the z-index.
        /// </summary>
        /// <param name="element">The element to be raised.</param>
        public void BringToFront(AnnotationView element)
        {
            // Z-indices among non-BlackoutView elements run from 1 to their count. Raising from 2 of 4 moves
            // 3 and 4 down to 2 and 3, and the element becomes 4. An element already at the top is
            // left alone.
            List<AnnotationView> elements = this.annotationElements
                .Where(o => !(o is BlackoutView))
                .ToList();

            if (element.ZIndex == elements.Count)
            {
                return;
            }

            App.Global.Undo.ExecuteCheckpoint(() =>
                {
                    // Make sure that the undo stack tracks the z-index changes.
                    foreach (var item in elements.Where(o => o.ZIndex > element.ZIndex))
                    {
                        App.Global.Undo.RegisterChange(item.UnderlyingAnnotation, () =>
                            item.UnderlyingAnnotation.ZIndex);

                        item.ZIndex -= 1;
                    }

                    App.Global.Undo.RegisterChange(element.UnderlyingAnnotation, () =>
                            element.UnderlyingAnnotation.ZIndex);

                    element.ZIndex = elements.Count;
                });
        }

        /// <summary>
        /// Sinks an element to the bottom of the z-index.
        /// </summary>
        /// <param name="element">The element to be sunk.</param>
        public void SendToBack(AnnotationView element)
        {
            // BlackoutView elements are left out of the ordering, as in BringToFront. Sinking from 3 of 4 moves 1 and 2
            // up to 2 and 3, and the element becomes 1.
            List<AnnotationView> elements = this.annotationElements
                .Where(o => !(o is BlackoutView))
                .ToList();

            if (element.ZIndex == 1)
            {
                return;
            }

            // Make sure that the undo stack tracks the z-index changes.
            foreach (var item in elements.Where(o => o.ZIndex < element.ZIndex))
            {
                App.Global.Undo.RegisterChange(item.UnderlyingAnnotation, () =>
                    item.UnderlyingAnnotation.ZIndex);

                item.ZIndex += 1;
            }

            App.Global.Undo.RegisterChange(element.UnderlyingAnnotation, () =>
                    element.UnderlyingAnnotation.ZIndex);

            element.ZIndex = 1;
        }

        /// <summary>
        /// Deselects any selected shapes.
        /// </summary>
        private void DeselectAll()
        {   
            foreach (var shape in this.annotationElements)
            {
                shape.DeselectAnnotation();
            }

            if (this.CurrentScreen != null)
            {
                // Deselecting every shape makes the screen itself the selected and active item.
                this.CurrentScreen.IsSelected = true;
                this.CurrentScreen.IsActive = true;
            }
        }

        /// <summary>
        /// Draws the shape.
        /// </summary>
        /// <param name="e">The mouse event arguments.</param>
        private void DrawShape(MouseEventArgs e)
        {
            Point point = e.GetPosition(this);

            // Handle special case for the polygon.
            if (this.activeElement is ArrowAnnotation)
            {
                ((ArrowAnnotation)this.activeElement).SetEndPoint(point);

                return;
            }

            // The rectangle is normalized so that dragging up or left works. Origin (100, 100) to
            // point (60, 130) gives x 60, y 100, width 40, height 30.
            double x = Math.Min(point.X, this.drawingOrigin.Value.X);
            double y = Math.Min(point.Y, this.drawingOrigin.Value.Y);
            double width = Math.Abs(point.X - this.drawingOrigin.Value.X);
            double height = Math.Abs(point.Y - this.drawingOrigin.Value.Y);

            this.activeElement.Resize(x, y, width, height);
        }

        /// <summary>
        /// Occurs when the delete key is pressed.
        /// </summary>
        private void DeleteSelectedElements()
        {
            // The selection is copied first, so the loop does not enumerate annotationElements
            // while deletions may remove entries from it, as RemoveAnnotation on this class does.
            IList<AnnotationView> selectedItems = this.annotationElements
                .Where(item => item.IsSelected)
                .ToList();

            foreach (var item in selectedItems)
            {
                item.OnDelete();
            }
        }

        /// <summary>
        /// Handles scenario where shape is selected.
        /// </summary>
        public void SelectAnnotation(AnnotationView element)
        {
            // An element that is already selected leaves the other selections alone. Only a newly
            // selected element clears the rest first.
            if (!element.IsSelected)
            {
                this.DeselectAll();
                element.IsSelected = true;
            }   
        }

        /// <summary>
        /// Removes an annotation.
        /// </summary>
        /// <param name="annotation">The annotation to remove.</param>
        public void RemoveAnnotation(AnnotationView annotation)
        {
            // The removal is recorded for undo before the model removal. Afterwards the non-BlackoutView
            // indices above the removed one close the gap: removing 2 of 4 turns 3 and 4 into 2
            // and 3.
            App.Global.Undo.ExecuteCheckpoint(() =>
                {
                    App.Global.Undo.RegisterRemove(CurrentScreen.Annotations, annotation.UnderlyingAnnotation);
                    this.CurrentScreen.Annotations.Remove(annotation.UnderlyingAnnotation);
                    this.annotationElements.Remove(annotation);
                    this.Children.Remove(annotation);

                    foreach (var item in this.annotationElements.Where(o => o.ZIndex > annotation.ZIndex && !(o is BlackoutView)))
                    {
                        App.Global.Undo.RegisterChange(item.UnderlyingAnnotation, () =>
                            item.UnderlyingAnnotation.ZIndex);

                        item.ZIndex -= 1;
                    }

                });
        }

        /// <summary>
        /// Leaves edit mode for all annotations.
        /// </summary>
        public void EndEdit()
        {
            // Only the first selected element leaves edit mode; the crop adorner is told as well.
            AnnotationView selectedItem = this.SelectedItem;

            if (selectedItem != null)
            {
                selectedItem.EndEdit();
            }

            if (this.cropAdorner != null)
            {
                this.cropAdorner.CancelCrop();
            }
        }

        /// <summary>
        /// Displays the current annotations.
        /// </summary>
        public void Redraw()
        {
            // Both lists are emptied before GenerateImageAndSetSize rebuilds the background and fills
            // annotationElements, so elements are never doubled after a redraw.
            this.Children.Clear();
            this.annotationElements.Clear();

            if (this.CurrentScreen != null)
            {
                // Add the background image to the canvas.
                this.BackgroundImage = this.GenerateImageAndSetSize(this.CurrentScreen, this.annotationElements, this.IsFreeVersion);
                // ScreenPosition is read back from where GenerateImageAndSetSize placed the image; crop clamping and
                // annotation offsets depend on it.
                this.ScreenPosition = new Point(Canvas.GetLeft(this.BackgroundImage), Canvas.GetTop(this.BackgroundImage));
                // ScreenDrawn is raised only after the image and annotations are in place.
                this.RaiseScreenDrawn();
            }
            else
            {
                // With no screen, the canvas collapses to zero size.
                this.Width = this.Height = 0;
            }
        }

        /// <summary>
        /// Called when focus is lost.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="args">The event arguments.</param>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            // LostKeyboardFocus also fires when focus moves between children. Selection is cleared
            // only when focus has left this canvas and all of its children.
            if (!this.IsKeyboardFocusWithin)
            {
                this.DeselectAll();
            }
        }

        /// <summary>
        /// Creates the drawing element for the current tool.
        /// </summary>
        private void CreateDrawingElement()
        {
            // Only called from OnMouseMove after drawingOrigin.HasValue has been checked, so Value
            // does not throw here.
            this.activeElement = AnnotationFactory.Create(this.CurrentDrawingTool, this, this.drawingOrigin.Value);
        }

        /// <summary>
        /// Called when the window position changes.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnWindowLeftChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((EditorBoard)sender).EndEdit();
        }

        /// <summary>
        /// Called when the window position changes.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnWindowTopChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((EditorBoard)sender).EndEdit();
        }

        /// <summary>
        /// Called when the free version variable has changed.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnIsFreeVersionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            EditorBoard panel = (EditorBoard)sender;

            // Without a screen there is nothing to redraw for the new flag.
            if (panel.CurrentScreen != null)
            {
                panel.Redraw();
            }
        }
    }
}
