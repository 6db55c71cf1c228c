/*
 * A header-editable container for one screen in DocumentTree, whose child items get
 * A.ActionTreeView containers. Title edits are registered with Global.Undo before base handling. A
 * mouse press calls FilterActiveScreensAll(false) on the screen's parent, then marks this screen
 * active.
 */
namespace Brarozo.Shell.Views.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Brarozo.Shell.ViewModels;
    using Caliburn.PresentationFramework;
    using System.Windows.Controls.Primitives;
    using Brarozo.Shell.App;
    
    /// <summary>
    /// Tree container for one screen. Its child items (steps) are wrapped in ActionTreeView.
    /// </summary>
    class ScreenTree : EditableHeaderedItemsControl
    {
        static ScreenTree()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScreenTree), new FrameworkPropertyMetadata(typeof(ScreenTree)));            
        }
        public ScreenTree()
        {

        }
        public ScreenViewModel Screen
        {
            get
            {
                return this.DataContext as ScreenViewModel;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new A.ActionTreeView();
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is A.ActionTreeView;
        }
        /// <summary>
        /// Acts only while a header text box exists. The change is registered before the base
        /// handler runs.
        /// </summary>
        protected override void OnTextChanged()
        {
            if (this.headerTextBox != null)
            {
                Global.Undo.RegisterChange(Screen, () => Screen.Title);
                base.OnTextChanged();
            }
            
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Screen is null when DataContext is not a ScreenViewModel, and then the press changes
            // nothing in the document.
            if (Screen != null)
            {
                Screen.Parent.FilterActiveScreensAll(false);
                Screen.IsActive = true;
            }
        }
    }
}
