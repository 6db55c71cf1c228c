/*
 * A horizontal strip of screen thumbnails that loads screenshots lazily. Scrolling computes a
 * window of item indices around the visible area, and when that window leaves the loaded range, it
 * restarts a 500 ms DispatcherTimer. Each tick clears ScreenShot on items leaving the window and
 * reads image files for items entering it on background threads, then assigns the frozen bitmaps
 * on the UI thread. startRange/endRange hold the requested window, localStartRange/localEndRange
 * the window last loaded, and isLoadedFirstTime makes the first tick a full load.
 */
#pragma warning disable 1591

namespace Brarozo.Shell.Views.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Windows.Input;
    using Brarozo.Shell.ViewModels;
    using Brarozo.Shell.Infrastructure;
    using Caliburn.PresentationFramework;
    using Caliburn.PresentationFramework.Invocation;
    using System.IO;

    /// <summary>
    /// Interaction logic for ScreenThumbnailList.xaml
    /// </summary>
    public partial class ScreenThumbnailList : UserControl
    {
        /// <summary>
        /// Recreated on every qualifying scroll, so loading waits until scrolling has paused for
        /// 500 ms.
        /// </summary>
        private DispatcherTimer timer;
        private bool isLoadedFirstTime = false;
        private int startRange = 0;
        private int endRange = 0;
        private int localStartRange = 0;
        private int localEndRange = 0;
        public ScreenThumbnailList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A positive Delta (wheel turned away) lowers the horizontal offset and moves the strip
        /// left. Marking the event handled stops the ScrollViewer from also scrolling vertically.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer) sender;
            scrollviewer.ScrollToHorizontalOffset(scrollviewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Forwards to the ScreenViewModel behind the clicked element; the sender's DataContext
        /// must be one.
        /// </summary>
        private void IncludeFromThumbnail_Click(object sender, RoutedEventArgs e)
        {
            ((ScreenViewModel)((FrameworkElement)sender).DataContext).IncludeFromThumbnail();
        }

        private void DeleteFromThumbnail_Click(object sender, RoutedEventArgs e)
        {
            ((ScreenViewModel)((FrameworkElement)sender).DataContext).DeleteFromThumbnail();
        }

        /// <summary>
        /// Ranges are half-open item indices, [min, max). Items in the remove range lose their
        /// bitmap, and items in the load range without one get their file read.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {   
            int maxItemCount = this.baseList.Items.Count;
            int minValue = 0,
                maxValue = 0,
                minRemoveValue = 0,
                maxRemoveValue= 0;
            
            if (!isLoadedFirstTime)
            {
                minValue = startRange;
                maxValue = endRange;
                minRemoveValue = 0;
                maxRemoveValue = 0;
            }
            else
            {
                // Ticks that arrive while the requested range still equals the loaded range do
                // nothing.
                if (this.localStartRange == this.startRange && this.localEndRange == this.endRange) ///not change the position of slider.
                {
                    return;
                }
                
                // No overlap between the old and new windows: drop the whole old range and load
                // the whole new one.
                if(this.localStartRange > endRange || localEndRange < startRange)
                {
                    minValue = startRange;
                    maxValue = endRange;
                    minRemoveValue = localStartRange;
                    maxRemoveValue = localEndRange;
                }
                else if (this.localStartRange > startRange )
                {
                    // The window moved left: load from the new start up to the old start, and drop
                    // from the new end up to the old end.
                    minValue = startRange;
                    maxValue = localStartRange;
                    minRemoveValue = endRange;
                    maxRemoveValue = localEndRange;
                }
                else ///(localStartRange < startRange)
                {
                    // The window moved right. Example: loaded 0..44, requested 10..60, so this
                    // loads 44..60 and drops 0..10.
                    minValue = localEndRange;
                    maxValue = endRange;
                    minRemoveValue = localStartRange;
                    maxRemoveValue = startRange;
                }
            }



            // Clamps to [0, item count], so the negative padded start from the scroll handler
            // becomes 0. When min is not below max, the loop does not run.
            minValue = Math.Max(0, minValue);
            maxValue = Math.Min(maxItemCount, maxValue);
            minRemoveValue = Math.Max(0, minRemoveValue);
            maxRemoveValue = Math.Min(maxItemCount, maxRemoveValue);
            
            
            ///load background for new added items.
            this.isLoadedFirstTime = true;

            for (int i = minRemoveValue; i < maxRemoveValue; i++)
            {
                ScreenThumbnail thumbnail = this.baseList.ItemContainerGenerator.ContainerFromItem(this.baseList.Items[i]) as ScreenThumbnail;
                
                ScreenViewModel screen = thumbnail.DataContext as ScreenViewModel;

                if (screen.ScreenShot != null)
                {
                    screen.ScreenShot = null;
                }
            }

            // Paths are collected on the UI thread first, so the background work only touches the
            // file path and its own bitmap.
            Dictionary<ScreenViewModel, string> list = new Dictionary<ScreenViewModel, string>();

            for (int i = minValue; i < maxValue; i++)
            {
                ScreenThumbnail thumbnail = this.baseList.ItemContainerGenerator.ContainerFromItem(this.baseList.Items[i]) as ScreenThumbnail;
                
                ScreenViewModel screen = thumbnail.DataContext as ScreenViewModel;

                if (screen.ScreenShot == null)
                {
                    list.Add(screen, screen.ScreenShotFullPath);
                }
            }

            foreach (KeyValuePair<ScreenViewModel, string> item in list)
            {
                Execute.OnBackgroundThread(
                    () =>
                    {
                        FileStream stream = null;
                        try
                        {
                            stream = new FileStream(item.Value, FileMode.Open);

                            BitmapImage img = new BitmapImage();

                            img.BeginInit();
                            // OnLoad makes EndInit read the whole stream, so the finally block can
                            // close the file right away. Freeze lets the bitmap be used on the UI
                            // thread after being built on a worker thread.
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.StreamSource = stream;
                            img.EndInit();
                            img.Freeze();

                            // The view model property is set through the dispatcher, not from the
                            // worker thread.
                            Execute.OnUIThreadAsync(()=>{
                                item.Key.ScreenShot = img;
                            });
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Close();
                                stream.Dispose();
                            }
                        }

                    }
                );
            }

            // Records the loaded window, so later ticks diff against it and return at once while
            // nothing has moved.
            this.localStartRange = this.startRange;
            this.localEndRange = this.endRange;
        }

        private void thumbnailScrollviewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Extends the visible span by one thumbnail on each side; the left edge is clamped at
            // 0. Example with a width of 100, offset 1000 and viewport 800: offset 900 and
            // maxOffset 1900 give indices 9 and 19.
            double offset = Math.Max(0, this.thumbnailScrollviewer.HorizontalOffset - ScreenThumbnail.ThumbnailWidth);
            double maxOffset = this.thumbnailScrollviewer.HorizontalOffset + this.thumbnailScrollviewer.ActualWidth + ScreenThumbnail.ThumbnailWidth;

            int startIndex = (int)(offset / ScreenThumbnail.ThumbnailWidth);
            int lastIndex = (int)(maxOffset / ScreenThumbnail.ThumbnailWidth);

            int normalRange = 25;

            // Pads by 25 items each way, so the example becomes -16..44.
            startIndex = startIndex - normalRange;
            lastIndex = lastIndex + normalRange;
            
            // Skips reloading when the loaded range still covers the unpadded window, but only
            // after the first load has happened.
            if(this.localStartRange <= startIndex + normalRange)
            {
                if(this.localEndRange >= lastIndex - normalRange)
                {
                    if(this.isLoadedFirstTime)
                    {
                        return;    
                    }
                }    
            }
            
            // Only one timer is kept alive, so ticks from a replaced timer stop.
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer = null;
            }

            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(dispatcherTimer_Tick);
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this.timer.Start();

            this.startRange = startIndex;
            this.endRange = lastIndex;
        }
    }
}
