using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// Reading screenshots from files and writing drawn elements to image files.
    /// </summary>
    internal static class ImageUtils
    {
        /// <summary>
        /// Loads the whole image at once, so the file is not kept open (a crop writes next to it).
        /// </summary>
        public static BitmapSource GetImageSourceFromFile(string path)
        {
            var image = new BitmapImage();
            using (var stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Lays the element out at its own Width and Height, renders it at 96 dpi and writes it
        /// in the format the file's extension names (PNG for any other).
        /// </summary>
        public static void SaveToFile(FrameworkElement element, string path)
        {
            var bitmap = Brarozo.Shell.Services.Export.BitmapUtils.Render(element);

            BitmapEncoder encoder;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
