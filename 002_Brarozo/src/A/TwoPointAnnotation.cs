namespace A
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Brarozo.Shell.ViewModels;
    using Brarozo.Shell.Views.Editor;

    /// <summary>
    /// Abstract base class for annotations represented by two points
    /// </summary>
    internal abstract class TwoPointAnnotation : AnnotationView, IAnchorMovable
    {
        #region Fields
        #region DependencyProperties
        /// <summary>
        /// The field name differs from the registered name "IsAnchorBeingMoved". The CLR wrapper
        /// carries the registered name, which XAML and bindings resolve.
        /// </summary>
        public static readonly DependencyProperty OnAnchorMovingProperty =
            DependencyProperty.Register("IsAnchorBeingMoved", typeof(bool), typeof(TwoPointAnnotation),
            new UIPropertyMetadata(false, AnchorBeingMovedChanged));
        #endregion
        #endregion

        #region Ctor
        /// <summary>
        /// The constructor.
        /// </summary>
        protected TwoPointAnnotation(AnnotationViewModel viewModel) : base(viewModel)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// A value denoting whether or not an anchor of the annotation is currently being moved.
        /// </summary>
        public bool IsAnchorBeingMoved
        {
            get { return (bool)GetValue(OnAnchorMovingProperty); }
            set { SetValue(OnAnchorMovingProperty, value); }
        }
        #endregion

        #region Dependency property methods.
        /// <summary>
        /// Updates the border visibility and handles the moved anchor when the IsAnchorBeingMoved DP is changed.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The event arguments.</param>
        private static void AnchorBeingMovedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because TwoPointAnnotation is the owner type of this property.
            TwoPointAnnotation annotation = (TwoPointAnnotation)sender;
            
            annotation.SetBorderVisibility();

            // The border is refreshed on every change. AfterMove runs only when the flag turns
            // true, since WPF calls back only on real value changes.
            if((bool)e.NewValue)
            {
                annotation.AfterMove();
            }
        }
        #endregion

        #region Methods 

        /// <summary>
        /// Moves the indicated anchor by the two parameters
        /// </summary>
        /// <param name="thumb">The thumb that was moved</param>
        /// <param name="x">The x value</param>
        /// <param name="y">The y value</param>
        public abstract void MoveAnchor(object thumb, double x, double y);

        /// <summary>
        /// Handles cleanup after an anchor has moved
        /// </summary>
        protected abstract void AfterMove();

        #endregion
    }
}
