/*
 * Cropping surface: adds rectangles, clears selection, reports Zoom and scrolls to a point.
 */
using System.Windows;

namespace Brarozo.Shell.Views.Controls
{
    public interface ICroppable
    {
        void AddRectangle(Rect rect);
        void UnselectElements();
        double Zoom { get; }
        void Scroll(Point scrollTo);
    }
}
