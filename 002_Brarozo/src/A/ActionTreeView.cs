/*
 * Shows actions as an editable tree: containers are created as ActionTreeViewItem, and items that
 * already are one are shown as they are. The DataContext is read as an ActionViewModel, which
 * header edits and mouse presses act on: an edit registers the action's description with the
 * global undo, and a press marks the action's parent active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brarozo.Shell.ViewModels;
using Brarozo.Shell.Views.Controls;

namespace A
{
	class ActionTreeView : EditableHeaderedItemsControl
	{
		static ActionTreeView()
		{
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionTreeView), new FrameworkPropertyMetadata(typeof(ActionTreeView)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ActionTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ActionTreeViewItem;
        }

        /// <summary>
        /// Null when DataContext is not an ActionViewModel, because "as" yields null instead of
        /// throwing.
        /// </summary>
        public ActionViewModel Action { get { return (DataContext as ActionViewModel); } }

		protected override void OnTextChanged()
		{
			if (headerTextBox != null)
			{
                // The description goes to Undo before base.OnTextChanged(), and only when headerTextBox is set.
                Brarozo.Shell.App.Global.Undo.RegisterChange(Action, () => Action.ActionDescription);
			    base.OnTextChanged();
			}
		}

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Only Action is null-checked, so its Parent and that Parent's Parent must be set.
            if (Action != null)
            {
                Action.Parent.Parent.FilterActiveScreensAll(false);
                Action.Parent.IsActive = true;
            }
        }
    }
}
