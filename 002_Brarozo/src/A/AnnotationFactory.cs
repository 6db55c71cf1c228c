using System.Windows;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Controls;
using Brarozo.Shell.Views.Editor;

namespace A
{
    /// <summary>
    /// Makes the annotations the drawing tools draw.
    /// </summary>
    internal static class AnnotationFactory
    {
        /// <summary>
        /// Puts a new, empty annotation of the tool's kind on the board at the point where the
        /// drawing started; null for a tool that draws no annotation.
        /// </summary>
        public static AnnotationView Create(DrawingTool tool, EditorBoard board, Point origin)
        {
            AnnotationView view;
            switch (tool)
            {
                case DrawingTool.Callout:
                    view = new CalloutView(new CalloutViewModel { Parent = board.CurrentScreen });
                    break;
                case DrawingTool.Arrow:
                    view = new ArrowAnnotation(new ArrowViewModel { Parent = board.CurrentScreen }, origin, origin);
                    break;
                case DrawingTool.Blackout:
                    view = new BlackoutView(new BlackoutViewModel { Parent = board.CurrentScreen }, board.BackgroundImage);
                    break;
                default:
                    return null;
            }

            board.Children.Add(view);
            view.Resize(origin.X, origin.Y, 0, 0);
            return view;
        }
    }
}
