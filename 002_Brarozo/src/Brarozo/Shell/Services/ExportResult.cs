/*
 * Base class for exporters that turn a document's screens into files. Prepare renders each screen
 * marked for output to a temporary JPEG and records its path and size on the screen view model.
 * Execute then runs the subclass's Export, which consumes those paths, stores the returned file
 * list and clears the paths. Prepare must therefore run before Execute, and Completed reports the
 * outcome, including any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Services.Export;
using Brarozo.Shell.ViewModels;
using solreVan.Core.Utilities;
using ImageQuality = Brarozo.Shell.Models.ImageQuality;

namespace Brarozo.Shell.Services
{
    internal abstract class ExportResult : IExporter
    {
        #region Constants
        protected const string AboutUrl = "http://www.tracevendor.example/solrevan/controller.html?action=about-solrevan";
        protected const string GetYourOwnUrl = "http://www.tracevendor.example/solrevan/controller.html?action=get-your-own";
        /// <summary>
        /// Formats a date with the full month name, a two-digit day and a four-digit year.
        /// </summary>
        protected const string CaptureDateFormat = "Capture Date: {0:MMMM dd, yyyy}";
        #endregion

        #region Fields
        /// <summary>
        /// Maps the chosen image quality to the JPEG encoder's quality level. A quality value
        /// missing from this map makes the lookup in RenderScreen throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<ImageQuality, int> JpegQualityLevels = new Dictionary<ImageQuality, int>
        {
            { ImageQuality.High, 100 },
            { ImageQuality.Medium, 75 },
            { ImageQuality.Low, 50 }
        };

        protected readonly IExportService Service;
        /// <summary>
        /// Every read and write of OutputFiles goes through this lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private string[] _exportedFiles = new string[0];
        #endregion

        #region Constructors
        protected ExportResult(IExportService service)
        {
            Service = service;
        }
        #endregion

        #region Events
        /// <summary>
        /// Starting with an empty delegate lets Completed be raised without a null check, even when
        /// no handler is attached.
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };
        #endregion

        #region Properties
        public string[] OutputFiles
        {
            get
            {
                lock (_syncRoot)
                {
                    return _exportedFiles;
                }
            }
            private set
            {
                lock (_syncRoot)
                {
                    _exportedFiles = value;
                }
            }
        }
        #endregion

        #region Methods
        protected abstract string[] Export();

        /// <summary>
        /// If Export throws, ClearExportedScreens is skipped, so the screens keep their temporary
        /// paths. Completed then fires with the error and is marked cancelled. Otherwise it fires
        /// once with default arguments.
        /// </summary>
        public void Execute(ResultExecutionContext context)
        {
            try
            {
                OutputFiles = Export();
                ClearExportedScreens();
            }
            catch (Exception ex)
            {
                Completed(this, new ResultCompletionEventArgs { Error = ex, WasCancelled = true });
                return;
            }
            Completed(this, new ResultCompletionEventArgs());
        }

        public virtual void Prepare()
        {
            RenderScreens();
        }

        /// <summary>
        /// Returns the text unchanged when timestamps are off or no date is given. Otherwise it
        /// appends string-table text around the date, which is formatted by another string-table
        /// pattern.
        /// </summary>
        protected string AppendTimestamp(DateTime? date, string text)
        {
            if (!Service.IncludeTimestamp || !date.HasValue)
            {
                return text;
            }
            return string.Concat(text, StringTable.Get(15365), date.Value.ToString(StringTable.Get(15374)), StringTable.Get(5737));
        }

        private void RenderScreens()
        {
            foreach (ScreenViewModel screen in Service.Document.Screens.Where(s => s.IncludeInOutput))
            {
                RenderScreen(screen);
            }
        }

        private void ClearExportedScreens()
        {
            foreach (ScreenViewModel screen in Service.Document.Screens)
            {
                screen.ExportedScreenPath = null;
            }
        }

        private void RenderScreen(ScreenViewModel screen)
        {
            var canvas = new Canvas();
            var visuals = new List<ExportVisual>();
            // The renderer fills visuals, which stay alive until the bitmap has been encoded and
            // are disposed at the end.
            ScreenRenderer.Render(canvas, screen, visuals, Service.IncludeWaterMark);
            canvas.Background = new SolidColorBrush(Colors.White);

            BitmapSource rendered = BitmapUtils.Render(canvas);
            BitmapSource output = rendered;
            bool needsResize;
            // The helper uses the canvas size, the DPI and the quality to decide whether scaling
            // is needed. A resized copy is made only in that case; otherwise the rendered bitmap
            // is encoded as it is.
            Size targetSize = ImageSizeHelper.GetTargetSize(new Size(canvas.Width, canvas.Height), Service.Dpi, Service.ImageQuality, out needsResize);
            if (needsResize)
            {
                output = BitmapUtils.Resize(rendered, targetSize, Service.Dpi, BitmapScalingMode.HighQuality);
            }

            var encoder = new JpegBitmapEncoder { QualityLevel = JpegQualityLevels[Service.ImageQuality] };
            encoder.Frames.Add(BitmapFrame.Create(output));
            string path = AppUtils.GenerateTempFilePath(StringTable.Get(1929));
            using (var stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
                // The stored width and height are the canvas size, not the size of the resized
                // bitmap.
                screen.ExportedScreenPath = path;
                screen.ExportedScreenWidth = canvas.Width;
                screen.ExportedScreenHeight = canvas.Height;
            }

            foreach (ExportVisual visual in visuals)
            {
                visual.Dispose();
            }
        }
        #endregion
    }
}
