/*
 * Models one numbered action marker in an annotation tree, with at most one attached note held as
 * an AlertViewModel child. The persisted AlertText string drives that note. Its setter decodes the
 * text and calls UpdateAlertList, which creates, updates or clears the single child and subscribes
 * to its change events. When the child finishes editing, AlertPropertyChanged copies its text back
 * through the same setter, so an empty note removes the child. Position is stored as a hot-spot
 * centre and converted to and from the marker's top-left through ActualLeft and ActualTop, while
 * ordering and deletion are handed to Parent.
 */
using A;
using Caliburn.PresentationFramework;
using solreVan.Core.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace Brarozo.Shell.ViewModels
{
    [Persistent]
    internal class ActionViewModel : AnnotationViewModel, ITreeNode
    {
        private string actionDescription;
        private string alertText;
        private int orderNumber;
        private int displayOrderNumber;
        private int hotSpotX;
        private int hotSpotY;
        /// <summary>
        /// Created on first read by the Alerts getter; UpdateAlertList and AlertPropertyChanged
        /// only ever read index 0.
        /// </summary>
        private ObservableCollection<AlertViewModel> alerts;
        private bool isSelected;
        private bool isEditing;
        private DateTime? timestamp;
        /// <summary>
        /// Starts true, so a new action begins expanded in the tree.
        /// </summary>
        private bool isExpanded = true;

        public ActionViewModel() { }

        [PersistentProperty]
        public int OrderNumber
        {
            get { return orderNumber; }
            set
            {
                if (orderNumber != value)
                {
                    orderNumber = value;
                    NotifyOfPropertyChange(() => OrderNumber);
                }
            }
        }

        /// <summary>
        /// Carries no PersistentProperty attribute, unlike OrderNumber.
        /// </summary>
        public int DisplayOrderNumber
        {
            get { return displayOrderNumber; }
            set
            {
                if (displayOrderNumber != value)
                {
                    displayOrderNumber = value;
                    NotifyOfPropertyChange(() => DisplayOrderNumber);
                }
            }
        }

        public DateTime? Timestamp
        {
            get { return timestamp; }
            set
            {
                timestamp = value;
            }
        }

        /// <summary>
        /// Centre of the marker, persisted as is. In BRAROZO_CLIENT mode it includes Parent.AppLeft,
        /// which ActualLeft removes.
        /// </summary>
        [PersistentProperty]
        private int HotSpotX
        {
            get { return hotSpotX; }
            set
            {
                if (hotSpotX != value)
                {
                    hotSpotX = value;
                    NotifyOfPropertyChange(() => HotSpotX);
                }
            }
        }

        [PersistentProperty]
        private int HotSpotY
        {
            get { return hotSpotY; }
            set
            {
                if (hotSpotY != value)
                {
                    hotSpotY = value;
                    NotifyOfPropertyChange(() => HotSpotY);
                }
            }
        }

        [PersistentProperty]
        public string ActionDescription
        {
            get { return actionDescription; }
            set
            {
                // Null is stored as is; any other value goes through HtmlReplace.DecodeText first.
                // There is no equality check, so every assignment raises the notification.
                actionDescription = value == null ? value : HtmlReplace.DecodeText(value);
                NotifyOfPropertyChange(() => ActionDescription);
            }
        }

        [PersistentProperty]
        public string AlertText
        {
            get { return alertText; }
            set
            {
                alertText = value == null ? value : HtmlReplace.DecodeText(value);

                // HasAlert is derived from this text, so its notification has to be raised
                // alongside AlertText's.
                NotifyOfPropertyChange(() => AlertText);
                NotifyOfPropertyChange(() => HasAlert);

                // Runs on every assignment, including the copy-back from AlertPropertyChanged,
                // which keeps the child list in step with the text.
                UpdateAlertList();
            }
        }

        public bool HasAlert
        {
            // True for any non-empty text, including text that is only whitespace.
            get { return !string.IsNullOrEmpty(AlertText); }
        }

        public ObservableCollection<AlertViewModel> Alerts
        {
            get { return alerts ?? (alerts = new ObservableCollection<AlertViewModel>()); }
            set
            {
                alerts = value;
                NotifyOfPropertyChange(() => Alerts);
            }
        }

        private void UpdateAlertList()
        {
            // Empty or null text drops the child. Its handler is unhooked first so the removed
            // AlertViewModel no longer reaches AlertPropertyChanged.
            if (string.IsNullOrEmpty(alertText))
            {
                if (Alerts.Count > 0)
                {
                    Alerts[0].PropertyChanged -= AlertPropertyChanged;
                }

                Alerts.Clear();
            }
            else
            {
                if (Alerts.Count > 0)
                {
                    // Reuses the existing child. AlertPropertyChanged ignores AlertText changes,
                    // so this assignment does not feed back into the setter.
                    Alerts[0].AlertText = alertText;
                }
                else
                {
                    // First non-empty text creates the child and subscribes to it, so its edit and
                    // selection changes come back to this action.
                    var txt = new AlertViewModel(this);
                    txt.AlertText = alertText;

                    Alerts.Add(txt);

                    txt.PropertyChanged += AlertPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Example in BRAROZO_CLIENT mode: HotSpotX 500, AppLeft 100 and width 30 give 500 - 100 - 15
        /// = 385. The setter reverses this: 385 + 100 + 15 = 500.
        /// </summary>
        public override double ActualLeft
        {
            get
            {
                return CaptureMode == Models.CaptureMode.Application
                    ? (HotSpotX - (double)Parent.AppLeft) - ActualWidth / 2
                    : HotSpotX - ActualWidth / 2;
            }
            set
            {
                if (CaptureMode == Models.CaptureMode.Application)
                {
                    // The cast truncates toward zero: 385.6 + 100 + 15 = 500.6 stores 500.
                    HotSpotX = (int)(value + (double)Parent.AppLeft + ActualWidth / 2);
                }
                else
                {
                    HotSpotX = (int)(value + ActualWidth / 2);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of ActualLeft. With HotSpotY 300 and AppTop 50 in Application mode
        /// it reads 300 - 50 - 15 = 235. Setting 235.7 stores (int)(235.7 + 50 + 15) = 300.
        /// </summary>
        public override double ActualTop
        {
            get
            {
                return CaptureMode == Models.CaptureMode.Application
                    ? (HotSpotY - Parent.AppTop - ActualHeight / 2)
                    : HotSpotY - ActualHeight / 2;
            }
            set
            {
                if (CaptureMode == Models.CaptureMode.Application)
                {
                    HotSpotY = (int)(value + Parent.AppTop + ActualHeight / 2);
                }
                else
                {
                    HotSpotY = (int)(value + ActualHeight / 2);
                }
            }
        }

        /// <summary>
        /// The size is fixed at 30 by 30, and the position properties use half of it, 15, to move
        /// between the centre and the top-left.
        /// </summary>
        public override double ActualWidth
        {
            get { return 30; }
        }

        public override double ActualHeight
        {
            get { return 30; }
        }

        private void AlertPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the child's editing ends, its text is copied back through AlertText. A blank
            // text then clears the list, so a note added by AddChild and left empty disappears.
            if (AppUtils.Is<AlertViewModel, bool>(e, o => o.IsEditing))
            {
                if (!((AlertViewModel)sender).IsEditing)
                {
                    AlertText = Alerts[0].AlertText;
                }
            }

            if (AppUtils.Is<AlertViewModel, bool>(e, o => o.IsSelected))
            {
                // Selecting the child expands both this action and its Parent.
                if (((AlertViewModel)sender).IsSelected)
                {
                    IsExpanded = true;
                    Parent.IsExpanded = true;
                }
            }
        }

        public Infrastructure.AppSettings Settings
        {
            // Reads the application-wide settings on each access; nothing is stored on the action.
            get { return App.Global.AppSettings; }
        }

        public bool IsSelected
        {
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyOfPropertyChange(() => IsSelected);

                    // Only selection expands Parent; deselecting leaves expansion as it is.
                    if (IsSelected) Parent.IsExpanded = true;
                }
            }
            get { return isSelected; }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    NotifyOfPropertyChange(() => IsEditing);
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // No equality check, so every assignment notifies.
                isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        public void Edit()
        {
            IsEditing = true;
        }

        public void Delete()
        {
            Parent.DeleteAction(this);
        }

        public bool CanAddChild
        {
            // Adding is allowed only while there is no note, which keeps the list at one child at
            // most.
            get { return Alerts.Count <= 0; }
        }

        public void AddChild()
        {
            // Adds a blank child straight into edit mode without touching AlertText. The text
            // reaches AlertText only when editing ends in AlertPropertyChanged.
            var txt = new AlertViewModel(this);
            txt.AlertText = string.Empty;

            Alerts.Add(txt);
            txt.IsSelected = true;
            txt.IsEditing = true;

            // Subscribed after IsSelected and IsEditing are set, so those first changes do not
            // reach AlertPropertyChanged. AlertViewModel.IsSelected expands this action directly
            // instead.
            txt.PropertyChanged += AlertPropertyChanged;
        }

        public void DeleteNote()
        {
            // Undo is registered while AlertText still returns the old text. The empty assignment
            // then removes the child through UpdateAlertList.
            App.Global.Undo.RegisterChange(this, () => AlertText);
            AlertText = string.Empty;
        }

        public void MoveUp()
        {
            // Ordering among sibling actions belongs to Parent; these members only forward to it.
            Parent.MoveActionUp(this);
        }

        public void MoveDown()
        {
            Parent.MoveActionDown(this);
        }

        public bool CanBeMovedUp
        {
            get { return Parent.CanMoveActionUp(this); }
        }

        public bool CanBeMovedDown
        {
            get { return Parent.CanMoveActionDown(this); }
        }

        /// <summary>
        /// Leaf node that holds the note text while it is edited in the tree. It has no children
        /// and cannot be reordered, and its Delete clears the note on the owning action.
        /// </summary>
        public class AlertViewModel : PropertyChangedBase, ITreeNode
        {
            private string alertText;
            private bool isEditing;
            private bool isSelected;
            private ActionViewModel parent;
            private bool isExpanded;

            public AlertViewModel(ActionViewModel parent)
            {
                Parent = parent;
            }

            public ActionViewModel Parent
            {
                get { return parent; }
                set { parent = value; }
            }

            public string AlertText
            {
                get { return alertText; }
                set
                {
                    if (alertText != value)
                    {
                        alertText = value;
                        NotifyOfPropertyChange(() => AlertText);
                    }
                }
            }

            public bool IsEditing
            {
                get { return isEditing; }
                set
                {
                    if (isEditing != value)
                    {
                        isEditing = value;
                        NotifyOfPropertyChange(() => IsEditing);
                    }
                }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        NotifyOfPropertyChange(() => IsSelected);
                        
                        if (IsSelected) Parent.IsExpanded = true;
                    }

                    // Runs even when the value did not change, so setting true again still expands
                    // the owning action.
                    if (IsSelected) Parent.IsExpanded = true;
                }
            }

            public bool IsExpanded
            {
                get { return isExpanded; }
                set
                {
                    isExpanded = value;
                }
            }

            public void Edit()
            {
                IsEditing = true;
            }

            public void Delete()
            {
                // Goes through the owner, so the removal is recorded for undo and the owner's list
                // is cleared.
                Parent.DeleteNote();
            }

            public bool CanBeMovedUp
            {
                get { return false;  }
            }

            public bool CanBeMovedDown
            {
                get { return false; }
            }

            public bool CanAddChild
            {
                get { return false; }
            }

            public void AddChild()
            {
            }

            public void MoveUp()
            {
            }

            public void MoveDown()
            {
            }
        }
    }
}
