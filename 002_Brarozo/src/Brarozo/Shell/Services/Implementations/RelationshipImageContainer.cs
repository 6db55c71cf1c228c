using System;
using System.Windows;

namespace Brarozo.Shell.Services.Implementations
{
    internal static class RelationshipImageContainer
    {
        /// <summary>
        /// The image size scaled down, keeping its aspect ratio, to fit inside the desired size.
        /// An image that already fits keeps its size.
        /// </summary>
        public static Size ResizeImage(Size imageSize, Size desiredSize)
        {
            double scale = Math.Min(1, Math.Min(desiredSize.Width / imageSize.Width, desiredSize.Height / imageSize.Height));
            return new Size(imageSize.Width * scale, imageSize.Height * scale);
        }
    }
}
