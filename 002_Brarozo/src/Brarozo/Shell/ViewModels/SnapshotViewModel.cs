/*
 * Backs a full-screen snapshot overlay over the first screen of a document, where the user either
 * picks a scroll direction or crops a region of the screenshot. On initialize it loads the
 * screenshot file into a frozen bitmap for binding. The view is placed at the virtual screen's
 * top-left corner and closes on Escape. Cropping draws the chosen region onto a canvas, saves it
 * as a new file in the document's unzip folder, and rewrites the screen's file name, sizes,
 * positions and title. Command errors are logged and shown through OnError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.PresentationFramework.Filters;
using log4net;
using solreVan.Core.Command;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
    [Rescue("OnError")]
    internal class SnapshotViewModel : BaseWindowViewModel<SnapshotView>
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        // Holding for UI binding source
        private BitmapSource screenBitmapSource;
        private IList<WindowRegion> regions;
        private WindowRegion highlighted;
        private CaptureAction snapshotMode;
        private AreaScroll? captureOrientation;
        private ICommand captureScrollCommand;
        private ICommand croppedCommand;
        private DocumentViewModel document;

        public SnapshotViewModel()
        {
            InitializeCommands();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Load the image bitmap source
            var ImageSource = new BitmapImage();

            // Reading the whole file first and decoding it with OnLoad caching means the bitmap
            // holds no link to the file or stream after EndInit, so the stream can be disposed
            // right away. An empty ScreenImagePath makes ReadAllBytes throw.
            var data = System.IO.File.ReadAllBytes(ScreenImagePath);
            using (var memStream = new MemoryStream(data, false))
            {
                ImageSource.BeginInit();
                ImageSource.CacheOption = BitmapCacheOption.OnLoad;
                ImageSource.StreamSource = memStream;
                ImageSource.EndInit();
                // If lock to the thread, we should freeze it
                ImageSource.Freeze();
            }

            ScreenBitmapSource = ImageSource;
        }

        #region DocumentViewModel Extenstions

        /// <summary>
        /// It is empty when there is no document or the document has no screens.
        /// </summary>
        public string ScreenImagePath
        {
            get
            {
                if (CurrentScreen == null)
                    return string.Empty;

                return CurrentScreen.ScreenShotFullPath;
            }
        }

        public BitmapSource ScreenBitmapSource
        {
            get
            {
                return screenBitmapSource;
            }
            set
            {
                if (screenBitmapSource != value)
                {
                    screenBitmapSource = value;
                    NotifyOfPropertyChange(() => ScreenBitmapSource);
                }
            }
        }

        public DocumentViewModel Document
        {
            get { return document; }
            set { document = value; }
        }

        /// <summary>
        /// Only the first screen is used; the value is null when there is no document or the
        /// Screens list is empty.
        /// </summary>
        public ScreenViewModel CurrentScreen
        {
            get
            {
                return
                    Document == null ? null
                        : (Document.Screens.Count > 0 ? Document.Screens[0]
                            : null);
            }
        }

        #endregion

        public WindowRegion HighlightedRegion
        {
            get { return highlighted; }
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    NotifyOfPropertyChange(() => HighlightedRegion);
                }
            }
        }

        public IList<WindowRegion> Regions
        {
            get { return regions; }
            set
            {
                regions = value;
            }
        }

        /// <summary>
        /// OnCropped reads this to choose a default title when the region has none.
        /// </summary>
        public CaptureAction SnapshotMode
        {
            get { return snapshotMode; }
            set
            {
                snapshotMode = value;
            }
        }

        /// <summary>
        /// It stays null until OnCaptureScroll runs; after the window closes with true it holds the
        /// chosen scroll direction.
        /// </summary>
        public AreaScroll? CaptureOrientation
        {
            get { return captureOrientation; }
            set
            {
                captureOrientation = value;
            }
        }

        public ICommand CaptureScrollCommand
        {
            get { return captureScrollCommand; }
            set { captureScrollCommand = value; }
        }

        public ICommand CroppedCommand
        {
            get { return croppedCommand; }
            set { croppedCommand = value; }
        }

        private void InitializeCommands()
        {
            // Both commands are given OnError, which logs the exception and shows it.
            CroppedCommand = new RelayCommand(
                OnCropped,
                null,
                OnError);

            CaptureScrollCommand = new RelayCommand(
                OnCaptureScroll,
                null,
                OnError);
        }

        private void OnCaptureScroll(object param)
        {
            // The parameter must be a boxed AreaScroll; the cast throws for null or for any other
            // type.
            CaptureOrientation = (AreaScroll)param;
            TryClose(true);
        }

        private void OnCropped(object param)
        {
            // The parameter must be a WindowRegion whose Region gives the crop rectangle in
            // screenshot coordinates.
            var region = (WindowRegion)param;

            Canvas canvas = new Canvas
            {
                Width = region.Region.Width,
                Height = region.Region.Height,
            };

            Image image = new Image
            {
                Source = ImageUtils.GetImageSourceFromFile(CurrentScreen.ScreenShotFullPath),
            };

            canvas.Children.Add(image);

            // Moving the full image by minus the region's offset puts the region's top-left corner
            // at the canvas origin. For example, Left 120 and Top 40 place the image at (-120,
            // -40) inside a canvas the size of the region.
            var left = -region.Region.Left;
            var top = -region.Region.Top;

            Canvas.SetLeft(image, left);
            Canvas.SetTop(image, top);

            // A new GUID name leaves the original screenshot file in place and keeps its
            // extension, so shot.png becomes <guid>.png.
            string fileName = Guid.NewGuid() + Path.GetExtension(CurrentScreen.ScreenShotFileName);

            ImageUtils.SaveToFile(canvas, Path.Combine(CurrentScreen.Parent.UnzipDocumentFolder, fileName));

            CurrentScreen.ScreenShotFileName = fileName;
            // After cropping, the screen and app sizes all equal the region's size and every
            // position is reset to 0, because the new image starts at the region's corner.
            CurrentScreen.ScreenWidth = CurrentScreen.Width = CurrentScreen.AppWidth = region.Region.Width;
            CurrentScreen.ScreenHeight = CurrentScreen.Height = CurrentScreen.AppHeight = region.Region.Height;
            CurrentScreen.Left = CurrentScreen.Top = CurrentScreen.AppLeft = CurrentScreen.AppTop = 0;

            // The region's own title wins. Otherwise Region and SelectedArea modes get a fixed
            // name, and any other mode keeps the previous title.
            if (!string.IsNullOrWhiteSpace(region.Region.Title))
            {
                CurrentScreen.Title = region.Region.Title;
            }
            else if (SnapshotMode == CaptureAction.Region)
            {
                CurrentScreen.Title = Strings.SnapshotView_ImageCapture_Region_NameValue;
            }
            else if (SnapshotMode == CaptureAction.SelectedArea)
            {
                CurrentScreen.Title = Strings.SnapshotView_ImageCapture_SelectedArea_NameValue;
            }

            TryClose(true);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Draw surface to fit entire visual area
            View.Left = System.Windows.Forms.SystemInformation.VirtualScreen.Left;
            View.Top = System.Windows.Forms.SystemInformation.VirtualScreen.Top;

            // Escape closes without a result argument, while both commands close with true.
            View.KeyUp += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    TryClose();
                }
            };
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            View.RemoveParentBorder();
        }

        /// <summary>
        /// It is public so the Rescue attribute on the class can route action errors here, and both
        /// commands use it as well.
        /// </summary>
        public void OnError(Exception exception)
        {
            logger.Error(exception.Message, exception);
            MessageBoxResult result = WindowUtils.ShowError(
                exception.Message);
        }

        public override void Dispose()
        {
            // Clearing the bound bitmap pushes a null image to the view before the base disposal
            // runs.
            ScreenBitmapSource = null;
            base.Dispose();
        }
    }
}
