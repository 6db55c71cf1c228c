/*
 * A ListBox for the horizontal thumbnail strip. Each item gets a ScreenThumbnail container, and
 * selected or newly added items are scrolled into view. Keys are forwarded to the
 * DocumentViewModel in DataContext: Left and Right reselect the current screen in the document,
 * and Ctrl+A calls FilterActiveScreensAll(true).
 */
namespace Brarozo.Shell.Views.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Brarozo.Shell.ViewModels;
    using Caliburn.PresentationFramework;
    using Brarozo.Shell.Infrastructure;
    using System.Windows.Controls.Primitives;
using System.Linq.Expressions;
using Brarozo.Shell.App;
    /*
     +Horizontal ScreenThumnailList
     */
    class ScreenThumbnailListBox : ListBox
    {
        public DocumentViewModel Document
        {
            get { return (DocumentViewModel)this.DataContext; }
        }
        static ScreenThumbnailListBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScreenThumbnailListBox), 
                new FrameworkPropertyMetadata(typeof(ScreenThumbnailListBox)));
            
        }
        public ScreenThumbnailListBox()
        {
            
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ScreenThumbnail();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ScreenThumbnail);
        }

        /// <summary>
        /// Scrolls before the base class raises SelectionChanged, so handlers see the item already
        /// in view.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            ScrollIntoView(SelectedItem);
            base.OnSelectionChanged(e);
        }
        /// <summary>
        /// Only a single added item scrolls; batch additions leave the position alone. The parent
        /// must be a ScrollViewer for the cast to succeed. Example: OrderNumber 3 scrolls to three
        /// thumbnail widths.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.NewItems != null)
            {
                if (e.NewItems.Count == 1)
                {
                    var screen = (ScreenViewModel)e.NewItems[0];
                    ((ScrollViewer)this.Parent).ScrollToHorizontalOffset(screen.OrderNumber * ScreenThumbnail.ThumbnailWidth);
                }
            }
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if(e.Key ==Key.Left || e.Key==Key.Right)
            {
                // SelectedIndex is -1 when nothing is selected, and then the document is not
                // touched.
                if (this.SelectedIndex >= 0)
                {
                    ((ScreenViewModel)this.Items[this.SelectedIndex]).IsSelected = true;
                    this.Document.FilterActiveScreensAll(false);
                    this.Document.SelectScreen((ScreenViewModel)this.Items[this.SelectedIndex]);
                }            
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.A)
            {
                // Requires Control alone; Ctrl+Shift+A does not match.
                if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.Document.FilterActiveScreensAll(true);
                }
            }
        }
    }
}
