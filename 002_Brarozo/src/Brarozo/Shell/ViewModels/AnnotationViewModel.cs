using Caliburn.PresentationFramework;
using Brarozo.Shell.Models;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Base of the annotations on a screen (actions, arrows, callouts, blackouts). Its position
    /// and size are in the screenshot's coordinates; a kind that stores them otherwise overrides
    /// them. ToInkControl, which builds the board's control for it, is in AnnotationViewModel.Ink.cs.
    /// </summary>
    internal abstract partial class AnnotationViewModel : PropertyChangedBase
    {
        private ScreenViewModel parent;
        private double actualLeft;
        private double actualTop;
        private double actualWidth;
        private double actualHeight;
        private int zIndex;

        /// <summary>
        /// The screen holding the annotation; set when it is added to the screen's Annotations.
        /// </summary>
        public ScreenViewModel Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public CaptureMode CaptureMode
        {
            get { return Parent.CaptureMode; }
        }

        public virtual double ActualLeft
        {
            get { return actualLeft; }
            set
            {
                actualLeft = value;
                NotifyOfPropertyChange(() => ActualLeft);
            }
        }

        public virtual double ActualTop
        {
            get { return actualTop; }
            set
            {
                actualTop = value;
                NotifyOfPropertyChange(() => ActualTop);
            }
        }

        public virtual double ActualWidth
        {
            get { return actualWidth; }
            set
            {
                actualWidth = value;
                NotifyOfPropertyChange(() => ActualWidth);
            }
        }

        public virtual double ActualHeight
        {
            get { return actualHeight; }
            set
            {
                actualHeight = value;
                NotifyOfPropertyChange(() => ActualHeight);
            }
        }

        /// <summary>
        /// Stacking order on the board; 0 until the board gives it one.
        /// </summary>
        public int ZIndex
        {
            get { return zIndex; }
            set
            {
                zIndex = value;
                NotifyOfPropertyChange(() => ZIndex);
            }
        }
    }
}
