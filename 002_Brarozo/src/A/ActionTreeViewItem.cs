using System.Windows;
using Brarozo.Shell.Views.Controls;

namespace A
{
    /// <summary>
    /// The node of one note (alert) under an action in the document tree; its text is edited in place.
    /// </summary>
    internal class ActionTreeViewItem : EditableHeaderedItemsControl
    {
        static ActionTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionTreeViewItem), new FrameworkPropertyMetadata(typeof(ActionTreeViewItem)));
        }
    }
}
