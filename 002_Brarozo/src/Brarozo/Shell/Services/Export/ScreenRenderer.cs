using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Services.Export
{
    /// <summary>
    /// Lays a screen out on a canvas for export as the editor board does: the screenshot,
    /// centred, and its annotations around it (AnnotationCanvasManagement), keeping the
    /// watermark corner free when the watermark is included.
    /// </summary>
    internal static class ScreenRenderer
    {
        public static void Render(Canvas canvas, ScreenViewModel screen, IList<ExportVisual> visuals, bool includeWaterMark)
        {
            canvas.GenerateImageAndSetSize(screen, null, includeWaterMark);
            foreach (UIElement element in canvas.Children)
            {
                visuals.Add(new ExportVisual(canvas, element));
            }
        }
    }
}
