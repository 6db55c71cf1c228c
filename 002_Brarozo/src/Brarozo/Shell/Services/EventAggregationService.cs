using System;
using A;

namespace Brarozo.Shell.Services
{
    /// <summary>
    /// Every edit goes through the undo stack, so an entry recorded there (or undone, or redone)
    /// marks the document changed; clearing the stack does not. Open and save set Changed
    /// themselves.
    /// </summary>
    internal class EventAggregationService : IEventAggregationService
    {
        private bool changed;

        public EventAggregationService(UndoStack undoStack)
        {
            undoStack.UndoStackChanged += (sender, e) =>
            {
                if (undoStack.DoesUndo || undoStack.DoesRedo) Changed = true;
            };
        }

        public event EventHandler<bool> ChangedStateChanged;

        public bool Changed
        {
            get { return changed; }
            set
            {
                if (changed == value) return;
                changed = value;
                if (ChangedStateChanged != null) ChangedStateChanged(this, value);
            }
        }

        public void ClearHistory(object document)
        {
            Changed = false;
        }
    }
}
