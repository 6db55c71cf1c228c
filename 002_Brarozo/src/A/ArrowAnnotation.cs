namespace A
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shapes;
    using Brarozo.Shell;
    using Brarozo.Shell.ViewModels;
    using Brarozo.Shell.Views.Editor;
    using Brarozo.Shell.App;

    /// <summary>
    /// Represents an arrow annotation
    /// </summary>
    internal class ArrowAnnotation : TwoPointAnnotation
    {
        #region Fields
        /// <summary>
        /// The starting point of the arrow
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// The end point of the arrow.
        /// </summary>
        private Point _endPoint;

        /// <summary>
        /// The arrow icon between the starting (_startPoint) and ending (_endPoint) points.
        /// </summary>
        private ArrowLine _arrow;

        /// <summary>
        /// Border component of the annotation Template
        /// </summary>
        private Border _border;

        /// <summary>
        /// Thumb that represents the start of the arrow
        /// </summary>
        private ProxyThumb _startThumb;

        /// <summary>
        /// Thumb that represents the end of the arrow
        /// </summary>
        private ProxyThumb _endThumb;

        /// <summary>
        /// Icon for the start of the arrow.
        /// </summary>
        private Ellipse _startThumbEllipse;

        /// <summary>
        /// Icon for the end of the arrow.
        /// </summary>
        private Ellipse _endThumbEllipse;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of ArrowAnnotation class
        /// </summary>
        /// <param name="viewModel">The viewmodel</param>
        /// <param name="start">The start</param>
        /// <param name="end">The end</param>
        public ArrowAnnotation(ArrowViewModel viewModel, Point start, Point end) : base(viewModel)
        {
            // Constructor points are taken as given. Only SetEndPoint, MoveAnchor and the Move
            // delta pass through ClampPoint.
            _startPoint = start;
            _endPoint = end;
            // Before the template is applied, _arrow is null, so this call only sets layout.
            InitializeComponent();
        }

        static ArrowAnnotation()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ArrowAnnotation), new FrameworkPropertyMetadata(typeof(ArrowAnnotation)));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets Thumb that represents the start of the arrow.
        /// </summary>
        public ProxyThumb StartThumb
        {
            get { return _startThumb; }
            set { _startThumb = value; }
        }

        /// <summary>
        /// Gets or sets Thumb that represents the end of the arrow.
        /// </summary>
        public ProxyThumb EndThumb
        {
            get { return _endThumb; }
            set { _endThumb = value; }
        }

        /// <summary>
        /// Gets or sets Icon for the start of the arrow.
        /// </summary>
        public Ellipse StartThumbEllipse
        {
            get { return _startThumbEllipse; }
            set { _startThumbEllipse = value; }
        }

        /// <summary>
        /// Gets or sets Icon for the end of the arrow.
        /// </summary>
        public Ellipse EndThumbEllipse
        {
            get { return _endThumbEllipse; }
            set { _endThumbEllipse = value; }
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Sets the EndPoint of the annotation and its arrow
        /// </summary>
        /// <param name="p">The end point</param>
        public void SetEndPoint(Point p)
        {
            // Only the end is clamped; the start keeps whatever value it already has.
            _endPoint = ClampPoint(p);
            ArrowEnds();
            InitializeComponent();
        }

        /// <summary>
        /// Moves this annotation's start and end points deltaX and deltaY
        /// </summary>
        /// <param name="deltaX">The delta x</param>
        /// <param name="deltaY">The delta y</param>
        public override void Move(double deltaX, double deltaY)
        {
            // One shared delta moves both ends, so the arrow keeps its length and direction.
            Point p = this.CalculateDelta(deltaX, deltaY);

            this._startPoint.X += p.X;
            this._startPoint.Y += p.Y;

            this._endPoint.X += p.X;
            this._endPoint.Y += p.Y;

            ArrowEnds();
            InitializeComponent();
        }

        /// <summary>
        /// Moves the indicated anchor by the two parameters
        /// </summary>
        /// <param name="thumb">The thumb that was moved</param>
        /// <param name="x">The x value</param>
        /// <param name="y">The y value</param>
        public override void MoveAnchor(object thumb, double x, double y)
        {
            // If/else statements, we work with thumb references here, not 
            // local variable references.
            if (thumb == StartThumb)
            {
                // Any thumb other than StartThumb, null included, moves the end point.
                _startPoint.X += x; 
                _startPoint.Y += y;

                _startPoint = ClampPoint(_startPoint);
            }
            else
            {
                _endPoint.X += x;
                _endPoint.Y += y;

                _endPoint = ClampPoint(_endPoint);
            }
            
            // The view model is updated before layout, using the clamped points.
            ArrowEnds();
            InitializeComponent();
        }

        /// <summary>
        /// Updates the underlying view model with the arrow's points relative to the board.
        /// </summary>
        private void ArrowEnds()
        {
            // Create a StartPoint and EndPoint to represent the arrow
            Point start = new Point(_startPoint.X - EditorBoard.ScreenPosition.X,
                                _startPoint.Y - EditorBoard.ScreenPosition.Y);

            // Board-relative points: with ScreenPosition (50,30), a point at (70,40) is stored as
            // (20,10).
            Point end = new Point(_endPoint.X - EditorBoard.ScreenPosition.X,
                                   _endPoint.Y - EditorBoard.ScreenPosition.Y);

            // Set the arrow's points and update the underlying view model
            ArrowViewModel vm = (ArrowViewModel)this.UnderlyingAnnotation;
            vm.StartPoint = start;
            vm.EndPoint = end;
        }

        /// <summary>
        /// Clamps a point so it is constrained within the board
        /// </summary>
        /// <param name="p">The point to be clamped.</param>
        /// <returns>A clamped point.</returns>
        private Point ClampPoint(Point p)
        {
            // The lower bound of 0 always applies. The upper bounds apply only once EditorBoard is
            // set.
            if( p.X < 0 )
            {
                p.X = 0;
            }
            if( EditorBoard != null )
            {
                if( p.X > EditorBoard.Width ) 
                {
                    p.X = EditorBoard.Width;
                }
            }
            if( p.Y < 0 )
            {
                p.Y = 0;
            }
            if( EditorBoard != null )
            {
                if( p.Y > EditorBoard.Height ) 
                {
                    p.Y = EditorBoard.Height;
                }
            }
            return p;
        }

        /// <summary>
        /// Calculate the delta in the move of a start/end point based on the move of both
        /// points.
        /// </summary>
        /// <param name="x">The x move.</param>
        /// <param name="y">The y move.</param>
        /// <returns>The change in the move.</returns>
        private Point CalculateDelta(double x, double y)
        {
            // Each end is clamped on its own. Per axis, the delta with the smaller magnitude is
            // returned. Example: Width 100, start.X 90, end.X 20, x +20 gives a start delta of 10
            // and an end delta of 20, so 10 is returned.
            Point newStart = new Point(_startPoint.X + x, _startPoint.Y + y);
            newStart = ClampPoint(newStart);
            Point startDelta = new Point(newStart.X - _startPoint.X, newStart.Y - _startPoint.Y);

            Point newEnd = new Point(_endPoint.X + x, _endPoint.Y + y);
            newEnd = ClampPoint(newEnd);
            Point endDelta = new Point(newEnd.X - _endPoint.X, newEnd.Y - _endPoint.Y);

            // LessThan is strict, so when the magnitudes are equal the end delta is taken.
            x = Brarozo.Shell.Infrastructure.Utilities.DoubleUtils.LessThan(
                Math.Abs(startDelta.X), Math.Abs(endDelta.X)) ? startDelta.X : endDelta.X;
            y = Brarozo.Shell.Infrastructure.Utilities.DoubleUtils.LessThan(
                Math.Abs(startDelta.Y), Math.Abs(endDelta.Y)) ? startDelta.Y : endDelta.Y;
            return new Point(x, y);
        }

         /// <summary>
         /// Handles cleanup after this arrow has been moved
         /// </summary>
         protected override void OnEndMove()
         {
             // Moving the whole arrow and dragging one anchor record the same undo data.
             Move();
         }


        /// <summary>
        /// Handles cleanup after the arrow's anchors have been moved
        /// </summary>
        protected override void AfterMove()
        {
            Move();
        }

        // Design decisions:
        //   - Move() is called in both OnEndMove and AfterMove() to account for moving
        //     the entire arrow and only moving one end (anchor) of the arrow. 
        /// <summary>
        /// Records the position of the underlying ViewModel of this arrow for undo.
        /// </summary>
        private void Move()
        {
            ArrowViewModel model = (ArrowViewModel)this.UnderlyingAnnotation;
            App.Global.Undo.ExecuteCheckpoint(() =>
                {
                    // Left and top are recorded with both endpoints because the layout box is
                    // derived from the points.
                    App.Global.Undo.RegisterChange(model, () => model.ActualLeft);
                    App.Global.Undo.RegisterChange(model, () => model.ActualTop);
                    App.Global.Undo.RegisterChange(model, () => model.StartPoint);
                    App.Global.Undo.RegisterChange(model, () => model.EndPoint);
                });
        }

        /// <summary>
        /// Builds the template for this annotation and sets the _arrow and _border fields.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this._arrow = (ArrowLine)this.Template.FindName("PART_ArrowLine", this);
            this._border = (Border)this.Template.FindName("PART_Border", this);

            // Runs again now that _arrow exists. Earlier calls returned before setting line and
            // thumb coordinates.
            this.InitializeComponent();
        }

        /// <summary>
        /// Arranges this annotation on the UI
        /// </summary>
        internal void InitializeComponent()
        {
            double left = Math.Min(_endPoint.X, _startPoint.X);
            double top = Math.Min(_endPoint.Y, _startPoint.Y);
            double width = Math.Abs(_endPoint.X - _startPoint.X);
            double height = Math.Abs(_endPoint.Y - _startPoint.Y);

            Resize(left, top, width, height);

            // Now update the LINE and ELLIPSE coordinates.
            if(_arrow == null)
            {
                return;
            }
            _arrow.X1 = _startPoint.X - Left;
            _arrow.Y1 = _startPoint.Y - Top;
            _arrow.X2 = _endPoint.X - Left;
            _arrow.Y2 = _endPoint.Y - Top;

            if (StartThumb == null)
            {
                return;
            }
            StartThumb.Margin = StartThumbEllipse.Margin = new Thickness(_startPoint.X - Left - 4, _startPoint.Y - Top - 4, 0, 0);
            EndThumb.Margin = EndThumbEllipse.Margin = new Thickness(_endPoint.X - Left - 4, _endPoint.Y - Top - 4, 0, 0);
        }

        /// <summary>
        /// Places the thumbs the anchor adorner has just handed over.
        /// </summary>
        public void SetThumbs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the border visibility.
        /// </summary>
        public override void SetBorderVisibility()
        {
            if( _border == null )
            {
                return;
            }
            // The border is hidden during any drag or while unselected. Anchor visibility is
            // updated only when the border is shown.
            if(IsBeingResized || IsBeingMoved || IsAnchorBeingMoved || !IsSelected)
            {
                _border.Visibility = Visibility.Hidden;
                return;
            }
            _border.Visibility = Visibility.Visible;

            SetAnchorVisibility();
        }

        #endregion
    }
}
