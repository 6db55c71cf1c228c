/*
 * Builds a WPF editor canvas for a screen, sized so the screenshot sits at its centre with room
 * for every annotation, even ones lying outside the screenshot. GenerateImageAndSetSize drives the
 * sequence: it sizes the canvas, centres the screenshot image on it, then turns each annotation
 * view model into a control placed relative to the image's top-left corner. It can also add a
 * watermark offset marker near the image's bottom-right corner. The controls it builds are handed
 * back through the caller's list. TransformBlackout separately lays one blackout annotation over
 * an unshifted screenshot on a canvas of its own.
 */
namespace Brarozo.Shell.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    using System;
    using Brarozo.Shell.Infrastructure.Utilities;
    using Brarozo.Shell.Views.Controls;
    using Brarozo.Shell.Views.Editor;

    static class AnnotationCanvasManagement
    {
        /// <summary>
        /// Sizing must come first because the image is centred using the canvas's new Width and
        /// Height. Annotation placement then reads the image's Left and Top, which that centring
        /// sets.
        /// </summary>
        public static Image GenerateImageAndSetSize(this Canvas canvas, ScreenViewModel screen, 
            IList<AnnotationView> outputAnnos, bool subtractWatermarkOffset = false)
        {
            canvas.SetScreenSize(screen);
            WriteableBitmap bitmap = GetWriteableBitmap(screen);
            Image image = new Image() { Source = bitmap, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight };
            image.SetCenter(new Point(canvas.Width / 2, canvas.Height / 2));
            image.IsHitTestVisible = false;
            image.Name = "screenshot";
            canvas.Children.Add(image);
            // Z-index -2 keeps the screenshot beneath the watermark offset marker, which is given
            // -1.
            Panel.SetZIndex(image, -2);
            canvas.FillCanvasWithAnnotations(screen, image, outputAnnos);
            if (subtractWatermarkOffset)
            {
                // The marker is added only when the screen is larger than 160 by 60 in both
                // directions. Its point is then the image's right and bottom edges moved in by
                // those amounts.
                if (screen.Width > 160 && screen.Height > 60)
                {
                    double imageLeft = Canvas.GetLeft(image);
                    double imageTop = Canvas.GetTop(image);
                    // substract 160 X 60 is watermark dimmensions
                    Point substractWartermarkOffsetPoint = new Point(imageLeft + image.Width - 160, imageTop + image.Height - 60);
                    canvas.AddWatermarkOffset(substractWartermarkOffsetPoint);
                }
            }

            return image;
        }

        /// <summary>
        /// Width and Height must already be set explicitly, because an unset FrameworkElement width
        /// is NaN and would make the position NaN.
        /// </summary>
        public static void SetCenter(this FrameworkElement element, Point point)
        {
            Canvas.SetLeft(element, point.X - element.Width / 2);
            Canvas.SetTop(element, point.Y - element.Height / 2);
        }
        /// <summary>
        /// Loads the screenshot of the screen as a WritableBitmap
        /// </summary>
        public static WriteableBitmap GetWriteableBitmap(ScreenViewModel targetScreen)
        {
            string bitmapPath = targetScreen.ScreenShotFullPath;
            BitmapSource bitmapSource = ImageUtils.GetImageSourceFromFile(bitmapPath);
            return new WriteableBitmap(bitmapSource);
        }

        /// <summary>
        /// The screenshot sits at the inner canvas's origin, so the blackout keeps its ActualLeft
        /// and ActualTop unchanged. On the editor canvas, by contrast, the image offset is added to
        /// them.
        /// </summary>
        public static Canvas TransformBlackout(ScreenViewModel screen, BlackoutViewModel ann)
        {
            Canvas inner = new Canvas();
            inner.Width = screen.ActualWidth;
            inner.Height = screen.ActualHeight;

            WriteableBitmap source = AnnotationCanvasManagement.GetWriteableBitmap(screen);

            Image image = new Image() { Source = source, Width = source.PixelWidth, Height = source.PixelHeight };
            inner.Children.Add(image);

            AnnotationView control = ann.ToInkControl(new Point(0, 0), image);
            control.Resize(ann.ActualLeft, ann.ActualTop, ann.ActualWidth, ann.ActualHeight);
            inner.Children.Add(control);
            return inner;
        }

        private static void AddWatermarkOffset(this Canvas canvas, Point point)
        {
            var wartermarkOffset = new WatermarkOffset()
            {
                Left = point.X,
                Top = point.Y
            };
            canvas.Children.Add(wartermarkOffset);
            Panel.SetZIndex(wartermarkOffset, -1);
        }
        /// <summary>
        /// Changes the size of the screen Taking into account position of annotations
        /// </summary>
        private static void SetScreenSize(this Canvas canvas, ScreenViewModel screen)
        {
            double screenActualWidth        = screen.ActualWidth;
            double screenActualHeight       = screen.ActualHeight;
            double leftOffset               = 0;
            double topOffset                = 0;
            // With no annotations, these defaults leave the canvas the same size as the screen.
            double covMaxX                  = screenActualWidth;
            double covMaxY                  = screenActualHeight;
            if (screen.Annotations.Count > 0)
            {
                
                leftOffset  = Math.Min(screen.Annotations.Min(ann => ann.ActualLeft), 0);
                topOffset   = Math.Min(screen.Annotations.Min(ann => ann.ActualTop), 0);
                covMaxX     = Math.Max(screen.Annotations.Max(ann => ann.ActualLeft+ann.ActualWidth), screenActualWidth);
                covMaxY     = Math.Max(screen.Annotations.Max(ann => ann.ActualTop+ann.ActualHeight), screenActualHeight);
            }

            // The canvas is made symmetric around the screenshot's centre: each half-size is the
            // larger of the distances from that centre to the furthest edge on either side.
            // Example: an 800x600 screen with one annotation at left -100, width 50, top 0, height
            // 10 gives leftOffset -100 and covMaxX 800. Then resolutionX is max(500, 400) = 500,
            // so the canvas is 1000 wide, and its height stays 600.
            double resolutionX  = Math.Max(screenActualWidth/ 2 - leftOffset, covMaxX - screenActualWidth/ 2);
            double resolutionY  = Math.Max(screenActualHeight / 2 - topOffset, covMaxY - screenActualHeight / 2);
            double editorWidth  = resolutionX * 2;
            double editorHeight = resolutionY * 2;

            canvas.Width = editorWidth;
            canvas.Height = editorHeight;
        }

        /// <summary>
        /// Add annotations to canvas, adjusted to bitmap image
        /// </summary>
        private static void FillCanvasWithAnnotations(this Canvas canvas, ScreenViewModel screen, Image image
            , IList<AnnotationView> outputAnnos)
        {
            AnnotationView control;
            // A list that is passed in is cleared first, so it ends up holding exactly the
            // controls built here, in annotation order.
            if (outputAnnos == null) outputAnnos = new List<AnnotationView>();
            else outputAnnos.Clear();
            Point canvasPoint = new Point(Canvas.GetLeft(image), Canvas.GetTop(image));
            // Blackouts are left out of this list so that default z-indexes count only the other
            // annotations.
            List<AnnotationViewModel> annos = screen.Annotations.Where(a => !(a is BlackoutViewModel)).ToList();
            foreach (AnnotationViewModel anno in screen.Annotations)
            {
                control = anno.ToInkControl(canvasPoint, image);
                // The control goes where its annotation lies over the screenshot; a two-point
                // annotation places itself from its points.
                if (!(control is A.IAnchorMovable))
                    control.Resize(canvasPoint.X + anno.ActualLeft, canvasPoint.Y + anno.ActualTop, anno.ActualWidth, anno.ActualHeight);
                canvas.Children.Add(control);
                if (anno.ZIndex == 0 && !(anno is BlackoutViewModel)) // Index is missing: we need to calculate
                {
                    // Example: non-blackout annotations A, B and C, all at ZIndex 0, get 1, 2 and
                    // 3 from their order, while blackouts keep whatever ZIndex they already carry.
                    anno.ZIndex = annos.IndexOf(anno) + 1;
                }
                control.ZIndex = anno.ZIndex;
                outputAnnos.Add(control);
            }
        }
    }
}
