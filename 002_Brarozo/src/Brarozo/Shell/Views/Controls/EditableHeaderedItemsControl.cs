using System.Windows.Controls;
using System.Windows.Input;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views.Controls
{
    /// <summary>
    /// A tree node whose header text is edited in place in its template's PART_HeaderTextBox (bound
    /// with UpdateSourceTrigger=Explicit): Enter or leaving the box commits a changed text through
    /// OnTextChanged, Escape drops it.
    /// </summary>
    internal class EditableHeaderedItemsControl : TreeViewItem
    {
        protected TextBox headerTextBox;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (headerTextBox != null)
            {
                headerTextBox.LostKeyboardFocus -= OnHeaderLostFocus;
                headerTextBox.KeyDown -= OnHeaderKeyDown;
            }
            headerTextBox = Template.FindName("PART_HeaderTextBox", this) as TextBox;
            if (headerTextBox != null)
            {
                headerTextBox.LostKeyboardFocus += OnHeaderLostFocus;
                headerTextBox.KeyDown += OnHeaderKeyDown;
                headerTextBox.IsVisibleChanged += (s, e) => { if (headerTextBox.IsVisible) { headerTextBox.Focus(); headerTextBox.SelectAll(); } };
            }
        }

        /// <summary>
        /// Writes the edited text to the bound property.
        /// </summary>
        protected virtual void OnTextChanged()
        {
            headerTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void Commit()
        {
            var binding = headerTextBox.GetBindingExpression(TextBox.TextProperty);
            if (binding != null && binding.IsDirty) OnTextChanged();
            EndEditing();
        }

        private void EndEditing()
        {
            var node = DataContext as ITreeNode;
            if (node != null) node.IsEditing = false;
        }

        private void OnHeaderLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Commit();
        }

        private void OnHeaderKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                headerTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                EndEditing();
                Focus();
                e.Handled = true;
            }
        }
    }
}
