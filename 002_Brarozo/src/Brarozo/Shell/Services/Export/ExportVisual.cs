using System;
using System.Windows;
using System.Windows.Controls;

namespace Brarozo.Shell.Services.Export
{
    /// <summary>
    /// One element that ScreenRenderer put on an export canvas. Disposing it takes the element
    /// off the canvas again, once the image is written.
    /// </summary>
    internal sealed class ExportVisual : IDisposable
    {
        private readonly Canvas _canvas;
        private readonly UIElement _element;

        public ExportVisual(Canvas canvas, UIElement element)
        {
            _canvas = canvas;
            _element = element;
        }

        public void Dispose()
        {
            _canvas.Children.Remove(_element);
        }
    }
}
