using System;
using System.Windows;
using Brarozo.Shell.Models;

namespace Brarozo.Shell.Services.Export
{
    internal static class ImageSizeHelper
    {
        /// <summary>
        /// The pixel size of a canvas (in 1/96-inch units) at the export DPI; the canvas is
        /// rendered at 96 DPI, so any other DPI needs a resize. The quality sets only the JPEG
        /// level (ExportResult), not the size.
        /// </summary>
        public static Size GetTargetSize(Size canvasSize, Size dpi, ImageQuality quality, out bool needsResize)
        {
            var target = new Size(Math.Round(canvasSize.Width * dpi.Width / 96), Math.Round(canvasSize.Height * dpi.Height / 96));
            needsResize = dpi.Width != 96 || dpi.Height != 96;
            return target;
        }

        /// <summary>
        /// A pixel size at the given DPI in points (1/72 inch); 96 pixels at 96 DPI give 72 points.
        /// </summary>
        public static Size GetScaledDimensions(this Size pixelSize, Size dpi)
        {
            return new Size(pixelSize.Width * 72 / dpi.Width, pixelSize.Height * 72 / dpi.Height);
        }
    }
}
