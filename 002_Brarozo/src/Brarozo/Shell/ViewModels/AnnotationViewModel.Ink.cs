using System.Windows;
using System.Windows.Controls;
using A;
using Brarozo.Shell.Views.Editor;

namespace Brarozo.Shell.ViewModels
{
    internal abstract partial class AnnotationViewModel
    {
        /// <summary>
        /// Builds the board's control for this annotation over the screenshot image, whose top-left
        /// corner sits at canvasPoint on the board; AnnotationCanvasManagement then places it.
        /// </summary>
        public AnnotationView ToInkControl(Point canvasPoint, Image image)
        {
            var arrow = this as ArrowViewModel;
            if (arrow != null)
                return new ArrowAnnotation(arrow, canvasPoint + (Vector)arrow.StartPoint, canvasPoint + (Vector)arrow.EndPoint);
            if (this is ActionViewModel)
                return new ActionAnnotation((ActionViewModel)this);
            if (this is CalloutViewModel)
                return new CalloutView((CalloutViewModel)this);
            return new BlackoutView((BlackoutViewModel)this, image);
        }
    }
}
