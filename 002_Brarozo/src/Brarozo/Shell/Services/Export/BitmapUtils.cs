using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brarozo.Shell.Services.Export
{
    internal static class BitmapUtils
    {
        /// <summary>
        /// Lays out an element that sits in no window at its own Width and Height, and renders it
        /// at 96 DPI, so one pixel is one unit of the element.
        /// </summary>
        public static BitmapSource Render(FrameworkElement element)
        {
            var size = new Size(element.Width, element.Height);
            element.Measure(size);
            element.Arrange(new Rect(size));
            element.UpdateLayout();
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }

        /// <summary>
        /// Redraws the bitmap at the given pixel size, stamped with the given DPI.
        /// </summary>
        public static BitmapSource Resize(BitmapSource source, Size pixelSize, Size dpi, BitmapScalingMode scalingMode)
        {
            var visual = new DrawingVisual();
            RenderOptions.SetBitmapScalingMode(visual, scalingMode);
            using (DrawingContext context = visual.RenderOpen())
            {
                // Drawing units are 1/96 inch, so the pixel size is converted at the target DPI.
                context.DrawImage(source, new Rect(0, 0, pixelSize.Width * 96 / dpi.Width, pixelSize.Height * 96 / dpi.Height));
            }
            var bitmap = new RenderTargetBitmap((int)Math.Round(pixelSize.Width), (int)Math.Round(pixelSize.Height), dpi.Width, dpi.Height, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }
}
