/*
 * Holds one captured document for the shell: its title, description, capture and numbering
 * settings, environment data, and an observable list of screens whose actions are numbered as
 * trace steps. Tree commands pass through to whichever ITreeNode is selected. Screens have two
 * selection flags: IsSelected marks the one focused screen, and IsActive marks every screen in a
 * multi-selection, which is also copied into the ActiveScreens list by hand. Deleting, including
 * and reordering screens are recorded with App.Global.Undo before the change is made. Every
 * reorder replaces Screens with a new collection and then calls RenumberTreeSteps. The grid's drag
 * and drop moves all active screens as one block.
 */
using Caliburn.PresentationFramework;
using GongSolutions.Wpf.DragDrop;
using log4net;
using Brarozo.Shell.Models;
using Brarozo.Shell.Properties;
using CaptureMode = Brarozo.Shell.Models.CaptureMode;
using solreVan.Core;
using solreVan.Core.Command;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows;
using System.Reflection;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Implements IDropTarget so the drag-and-drop library calls DragOver and Drop on it.
    /// PropertyChangedBase supplies the NotifyOfPropertyChange calls used by the bound properties.
    /// </summary>
    internal class DocumentViewModel : PropertyChangedBase, IDropTarget
    {
        #region Fields

        /// <summary>
        /// The logger is named after the declaring type and is written to only by OnError.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string title;
        private string description;
        private ObservableCollection<ScreenViewModel> screens;
        private CaptureMode captureMode;
        private TraceStepNumbering traceStepNumbering;
        /// <summary>
        /// System information is included in the output unless the user turns it off.
        /// </summary>
        private bool includeSystemInformationToOutput = true;
        private bool treeViewFocus;
        private ITreeNode selectedObject;
        private DateTime capturedDate;
        /// <summary>
        /// Both paths start as empty strings rather than null.
        /// </summary>
        private string unzipDocumentFolder = "";
        private string fullPathOfSavedLocation = "";
        private bool includeTraceStepsInTrackers = false;
        private EnvironmentInformation environment;
        private DateTime? startTime;
        private DateTime? endTime;
        private ICommand editCommand;
        private ICommand addCommand;
        private ICommand deleteCommand;
        private ICommand upCommand;
        private ICommand downCommand;
        private ICommand selectAllCommand;
        private ICommand deselectAllCommand;

        #endregion

        /// <summary>
        /// Kept next to each screen's IsActive flag but updated separately by the methods below.
        /// ToggleCtrlScreen relies on its count and its last entry, so any code that changes
        /// IsActive should also keep this list in step.
        /// </summary>
        internal System.Collections.Generic.IList<ScreenViewModel> ActiveScreens = new System.Collections.Generic.List<ScreenViewModel>();

        #region Constructors

        public DocumentViewModel()
        {
            // Environment must exist before anything reads it, because GetDocumentSummary and
            // GetEnvironmentInformation use it without a null check.
            Environment = new EnvironmentInformation();
            InitializeCommands();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A plain stored value that raises no change notification, unlike Title or Description.
        /// </summary>
        public DateTime CapturedDate { get { return capturedDate; } set { capturedDate = value; } }

        /// <summary>
        /// Gets and sets the numbering scheme of the trace steps; a change renumbers the steps.
        /// </summary>
        public TraceStepNumbering TraceStepNumbering
        {
            get { return traceStepNumbering; }
            set
            {
                // The numbers are recomputed only when the scheme really changes. This setter
                // raises no property change notification itself.
                if (traceStepNumbering != value)
                {
                    traceStepNumbering = value;
                    RenumberTreeSteps();
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the automatic screen capturing is run or is the document
        /// should be built using manual hard copies/screenshots.
        /// </summary>
        public CaptureMode CaptureMode
        {
            get { return captureMode; }
            set
            {
                // Raises the notification on every assignment, even when the value is the same.
                captureMode = value;
                NotifyOfPropertyChange(() => CaptureMode);
            }
        }


        /// <summary>
        /// Gets and sets the title of the document.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string TitleForFileName
        {
            // Worked out again on each read from Title. No notification is raised for it when
            // Title changes.
            get { return AppUtils.SanitizeFileName(Title); }
        }

        /// <summary>
        /// Gets and sets the description of the document.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    NotifyOfPropertyChange(() => Description);
                }
            }
        }

        /// <summary>
        /// Like the two properties below, a stored value with no change notification.
        /// </summary>
        public string UnzipDocumentFolder { get { return unzipDocumentFolder; } set { unzipDocumentFolder = value; } }

        public string FullPathOfSavedLocation { get { return fullPathOfSavedLocation; } set { fullPathOfSavedLocation = value; } }

        public bool IncludeTraceStepsInTrackers { get { return includeTraceStepsInTrackers; } set { includeTraceStepsInTrackers = value; } }

        /// <summary>
        /// Gets whether the environment information should be displayed in the document.
        /// </summary>
        public bool IncludeSystemInformationToOutput
        {
            get { return includeSystemInformationToOutput; }
            set
            {
                if (includeSystemInformationToOutput != value)
                {
                    includeSystemInformationToOutput = value;
                    NotifyOfPropertyChange(() => IncludeSystemInformationToOutput);
                }
            }
        }

        /// <summary>
        /// Gets and sets the screens contained in the document.
        /// </summary>
        public ObservableCollection<ScreenViewModel> Screens
        {
            get
            {
                // Created on first read so that OnScreensCollectionChanged is wired up even if
                // Screens is never assigned.
                if (screens == null)
                {
                    screens = new ObservableCollection<ScreenViewModel>();
                    screens.CollectionChanged += OnScreensCollectionChanged;
                }
                return screens;
            }
            set
            {
                // Comparing references stops the same collection from having the handler attached
                // twice.
                if (!ReferenceEquals(screens, value))
                {
                    // The handler is removed from the old collection so its later changes no
                    // longer reach this view model.
                    if (screens != null)
                        screens.CollectionChanged -= OnScreensCollectionChanged;
                    screens = value;
                    // The new value must not be null, because the handler is attached to it
                    // straight away.
                    screens.CollectionChanged += OnScreensCollectionChanged;
                    NotifyOfPropertyChange(() => Screens);
                }
            }
        }

        /// <summary>
        /// Runs after every add, remove or move in the current collection. Each screen refreshes
        /// its order number. If no screen is left selected, the first active screen is selected, or
        /// else the first screen. For example, after the selected screen is removed while two
        /// others stay active, the first of those two becomes selected.
        /// </summary>
        private void OnScreensCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var hasActiveScreens = false;

            foreach (ScreenViewModel s in this.Screens)
            {
                s.NotifyOrderNumberChange();

                if (s.IsSelected)
                {
                    hasActiveScreens = true;
                }
            }

            // An empty collection is left with no selection at all.
            if (!hasActiveScreens)
            {
                if (Screens.Count > 0)
                {
                    var item = Screens.FirstOrDefault(s => s.IsActive);
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        SelectFirstScreen();
                    }
                }
            }
        }

        public EnvironmentInformation Environment { get => environment; set => environment = value; }

        /// <summary>
        /// Raises a notification so the view can move focus back to the tree after a delete, up or
        /// down command.
        /// </summary>
        public bool TreeViewFocus { get => treeViewFocus; set { treeViewFocus = value; NotifyOfPropertyChange(() => TreeViewFocus); } }

        public DateTime? StartTime { get => startTime; set => startTime = value; }

        public DateTime? EndTime { get => endTime; set => endTime = value; }

        /// <summary>
        /// Command to edit the selected tree node.
        /// </summary>
        public ICommand EditCommand { get => editCommand; set => editCommand = value; }

        /// <summary>
        /// Command to add a child node to the selected node.
        /// </summary>
        public ICommand AddCommand { get => addCommand; set => addCommand = value; }

        /// <summary>
        /// Command to delete the selected tree node.
        /// </summary>
        public ICommand DeleteCommand { get => deleteCommand; set => deleteCommand = value; }

        /// <summary>
        /// Command to move the selected node one step up the tree.
        /// </summary>
        public ICommand UpCommand { get => upCommand; set => upCommand = value; }

        /// <summary>
        /// Command to move the selected node one step down the tree.
        /// </summary>
        public ICommand DownCommand { get => downCommand; set => downCommand = value; }

        public ICommand SelectAllCommand { get => selectAllCommand; set => selectAllCommand = value; }

        public ICommand DeselectAllCommand { get => deselectAllCommand; set => deselectAllCommand = value; }

        /// <summary>
        /// Each RelayCommand gets an execute action, a can-execute predicate and an error handler.
        /// EditCommand passes null for both of the last two. The other commands check the matching
        /// Can* property and send errors to OnError.
        /// </summary>
        private void InitializeCommands()
        {
            EditCommand = new RelayCommand(
                param => { EditSelectedItem(); },
                null,
                null
                );

            AddCommand = new RelayCommand(
                param => { AddItemToSelectedItem(); },
                param => CanAddItem,
                OnError
                );

            // Delete, Up and Down set TreeViewFocus after running, so keyboard focus returns to
            // the tree.
            DeleteCommand = new RelayCommand(
                param => { DeleteSelectedItem(); TreeViewFocus = true; },
                param => CanDeleteItem,
                OnError
                );

            UpCommand = new RelayCommand(
                param => { UpSelectedItem(); TreeViewFocus = true; },
                param => CanUpItem,
                OnError
                );

            DownCommand = new RelayCommand(
                param => { DownSelectedItem(); TreeViewFocus = true; },
                param => CanDownItem,
                OnError
                );

            SelectAllCommand = new RelayCommand(
                param => { IncludeAllScreens(); },
                param => CanSelectAllItems,
                OnError
                );

            DeselectAllCommand = new RelayCommand(
                param => { ExcludeAllScreens(); },
                param => CanDeselectAllItems,
                OnError
                );
        }

        /// <summary>
        /// Gets and sets the object (tree node) the user currently have selected in the UI.
        /// </summary>
        public ITreeNode SelectedObject
        {
            get { return selectedObject; }
            set
            {
                // The check compares references, so selecting the same node again raises no
                // notification.
                if (selectedObject != value)
                {
                    selectedObject = value;
                    NotifyOfPropertyChange(() => SelectedObject);
                }
            }
        }

        /// <summary>
        /// Retrieve the currently selected screen (or the parent screen for a selected annotation).
        /// </summary>
        /// <returns>A screen view model instance or null if there is no selection.</returns>
        public ScreenViewModel GetSelectedScreen()
        {
            // Walks up the parent chain to reach a screen. An alert is two levels below its screen
            // and an action is one level below. Any other node type, or no selection, gives null.
            if (SelectedObject != null)
            {
                // The alert test comes first so that an alert resolves to its grandparent screen.
                if (SelectedObject is ActionViewModel.AlertViewModel)
                {
                    return (SelectedObject as ActionViewModel.AlertViewModel).Parent.Parent;
                }

                if (SelectedObject is ActionViewModel)
                {
                    return (SelectedObject as ActionViewModel).Parent;
                }

                if (SelectedObject is ScreenViewModel)
                {
                    return SelectedObject as ScreenViewModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets and sets whether the currently selected screen is included in the final output.
        /// </summary>
        public bool IncludeInOutput
        {
            // Applies only when the selection is a screen. The getter returns false for any other
            // node, and the setter then does nothing. No notification is raised here.
            get
            {
                if (SelectedObject != null && SelectedObject is ScreenViewModel)
                {
                    return (SelectedObject as ScreenViewModel).IncludeInOutput;
                }
                else
                    return false;
            }
            set
            {
                if (SelectedObject != null && SelectedObject is ScreenViewModel)
                {
                    (SelectedObject as ScreenViewModel).IncludeInOutput = value;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Explicitly deletes a single screen.
        /// </summary>
        /// <param name="screen">The screen to be deleted.</param>
        public void DeleteScreen(ScreenViewModel screen)
        {
            // Create an undo action that simply reselects the screen
            // since the deletion action would have selected the next
            // screen.
            App.Global.Undo.ExecuteCheckpoint(() =>
            {
                // The deleted screen's flags are recorded first, so undo brings back its selection
                // state along with the screen.
                App.Global.Undo.RegisterChange(screen, () => screen.IsActive);
                App.Global.Undo.RegisterChange(screen, () => screen.IsSelected);

                // When the selected screen is deleted, the selection moves to its neighbour: the
                // next screen, or the previous one if it was last. With three screens, deleting
                // index 0 selects index 1, and deleting index 2 selects index 1.
                if (screen.IsSelected)
                {
                    // Calculate the the index of the next screen to be selected after the deletion.
                    // The selected screen is calculated differently depending on where the screen
                    // to be deleted is inside the screen collection.
                    int index = Screens.IndexOf(screen);

                    if (index == Screens.Count - 1)
                    {
                        --index;
                    }
                    else
                    {
                        ++index;
                    }

                    // The clamp covers a single screen at index 0, where stepping back would give
                    // -1.
                    if (index < 0)
                        index = 0;

                    if (Screens.Count > index)
                    {
                        // The neighbour's flags are recorded before they change, so undo can
                        // restore them.
                        App.Global.Undo.RegisterChange(Screens[index], () => Screens[index].IsActive);
                        App.Global.Undo.RegisterChange(Screens[index], () => Screens[index].IsSelected);
                        Screens[index].IsSelected = true;
                        Screens[index].IsActive = true;
                        // The neighbour is added to ActiveScreens without removing the other
                        // entries already there.
                        ActiveScreens.Add(Screens[index]);
                    }
                }
                else
                {
                    // When a screen that is not selected is deleted, the flags of every active
                    // screen are recorded, so undo restores the multi-selection as well.
                    foreach (var activeScreen in Screens.Where(s => s.IsActive))
                    {
                        App.Global.Undo.RegisterChange(activeScreen, () => activeScreen.IsActive);
                        App.Global.Undo.RegisterChange(activeScreen, () => activeScreen.IsSelected);
                    }
                }

                // The removal is registered before it is made so undo can put the screen back.
                // Remove also triggers OnScreensCollectionChanged, and renumbering closes the gap
                // the removed actions leave in the step numbers.
                App.Global.Undo.RegisterRemove(Screens, screen);
                Screens.Remove(screen);
                ActiveScreens.Remove(screen);
                RenumberTreeSteps();
            });
        }

        /// <summary>
        /// Builds marked-up text in order: a heading with the description, then the trace steps if
        /// IncludeTraceStepsInTrackers is set, then the environment if any of its parts is
        /// included. Each of the first two sections is followed by two new-line markers.
        /// </summary>
        public string GetDocumentSummary()
        {
            StringBuilder str = new StringBuilder();

            str.AppendFormat("{0}{1}{2}{1}{1}", Markers.Heading1, Markers.NewLine, Description);

            if (IncludeTraceStepsInTrackers)
            {
                str.AppendFormat("{0}{1}{2}{1}{1}", Markers.Heading1, Markers.NewLine, GetTraceSteps());
            }

            if (Environment.IsIncludedAny)
            {
                // Here the environment text is placed between the heading marker and a single
                // new-line marker.
                str.AppendFormat("{0}{1}{2}", Markers.Heading1, Environment, Markers.NewLine);
            }

            return str.ToString();
        }

        public string GetEnvironmentInformation()
        {
            // Returns an empty string when no part of the environment is included.
            if (!Environment.IsIncludedAny) return string.Empty;

            return Environment.ToString();
        }

        /// <summary>
        /// Returns nothing unless trace steps are enabled. Otherwise it lists every screen,
        /// whatever its IncludeInOutput value, as a numbered level-2 heading. Under each screen it
        /// lists its actions as level-3 headings, and puts a candidate line under each action that
        /// has alert text.
        /// </summary>
        public string GetTraceSteps()
        {
            if (!IncludeTraceStepsInTrackers) return string.Empty;
            // The two resources joined by the note marker are used as a format string, with the
            // alert text as its only argument.
            string candidateTemplate = Resources.TRACKER_TRACE_STEPS_CANDIDATES + Markers.Note + Resources.TRACKER_TRACE_STEPS_CANDIDATE_CHANGE_INSTRUCTIONS;

            StringBuilder str = new StringBuilder();

            // Screens are numbered from 1 by their position in the list. Actions use
            // DisplayOrderNumber, which RenumberTreeSteps sets according to TraceStepNumbering.
            var screenOrder = 1;
            foreach (ScreenViewModel screen in Screens)
            {
                // A blank line separates each screen's block from the one before it.
                if (screenOrder > 1)
                {
                    str.AppendLine();
                }

                str.AppendLine(AppendTimestampToTextIfAny(screen.Timestamp, string.Format("{0}{1}. {2}", Markers.Heading2, screenOrder++, screen.Title)));

                // Annotations that are not actions are left out of the text.
                foreach (AnnotationViewModel annotation in screen.Annotations)
                {
                    if (annotation is ActionViewModel)
                    {
                        ActionViewModel action = (ActionViewModel)annotation;
                        str.AppendLine(AppendTimestampToTextIfAny(action.Timestamp, string.Format("{0}{1}. {2}", Markers.Heading3, action.DisplayOrderNumber, action.ActionDescription)));

                        // Alerts that are empty or only whitespace get no candidate line.
                        if (!String.IsNullOrWhiteSpace(action.AlertText))
                        {
                            str.AppendLine(string.Format(candidateTemplate, action.AlertText));
                        }

                    }
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Adds the timestamp only when the application setting ShowTimestamp is on and a value
        /// exists. It uses the round-trip "o" format and adds a CRLF. Because AppendLine adds
        /// another line break, a timestamped entry ends with two.
        /// </summary>
        private string AppendTimestampToTextIfAny(DateTime? timestamp, string text)
        {
            if (!App.Global.AppSettings.ShowTimestamp || !timestamp.HasValue) return text;
            return text + " - " + timestamp.Value.ToString("o") + "\r\n";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Execute code for the edit command of the selected tree node.
        /// </summary>
        private void EditSelectedItem()
        {
            // Each of these helpers checks for null and then hands the action to the selected
            // node.
            if (SelectedObject != null)
            {
                SelectedObject.Edit();
            }
        }

        /// <summary>
        /// Execute code for adding a new item to the tree using the selected tree node.
        /// </summary>
        private void AddItemToSelectedItem()
        {
            if (SelectedObject != null)
            {
                SelectedObject.AddChild();
            }
        }

        /// <summary>
        /// Execute code for deleting an item from the tree using the selected tree node.
        /// </summary>
        private void DeleteSelectedItem()
        {
            if (SelectedObject != null)
            {
                SelectedObject.Delete();
            }
        }

        /// <summary>
        /// Execute code for moving up an item's position in the tree using the selected tree node.
        /// </summary>
        private void UpSelectedItem()
        {
            if (SelectedObject != null)
            {
                SelectedObject.MoveUp();
            }
        }

        /// <summary>
        /// Execute code for moving down an item's position in the tree using the selected tree node.
        /// </summary>
        private void DownSelectedItem()
        {
            if (SelectedObject != null)
            {
                SelectedObject.MoveDown();
            }
        }

        /// <summary>
        /// Setting all screens to be included in the publishing process.
        /// </summary>
        private void IncludeAllScreens()
        {
            // Only screens not yet included are changed, so the setter runs only where the value
            // actually changes.
            Screens.Where(s => s.IncludeInOutput == false).Each(s => s.IncludeInOutput = true);
        }

        /// <summary>
        /// Deselecting all screens in the publishing process.
        /// </summary>
        private void ExcludeAllScreens()
        {
            // Likewise, only screens that are currently included are set to false.
            Screens.Where(s => s.IncludeInOutput == true).Each(s => s.IncludeInOutput = false);
        }

        /// <summary>
        /// The Can* properties below are the can-execute predicates passed to the commands in
        /// InitializeCommands.
        /// </summary>
        private bool CanAddItem
        {
            get
            {
                if (SelectedObject == null) return false;
                return SelectedObject.CanAddChild;
            }
        }

        private bool CanDeleteItem
        {
            get
            {
                // Deleting only needs a selection; the node itself is not asked.
                return (SelectedObject != null);
            }
        }

        private bool CanUpItem
        {
            get
            {
                if (SelectedObject == null) return false;
                return SelectedObject.CanBeMovedUp;
            }
        }

        private bool CanDownItem
        {
            get
            {
                if (SelectedObject == null) return false;
                return SelectedObject.CanBeMovedDown;
            }
        }

        private bool CanSelectAllItems
        {
            get
            {
                // True when at least one screen is excluded. This disables the command both when
                // all screens are included and when there are no screens.
                return (Screens.FirstOrDefault(s => s.IncludeInOutput == false) != null);
            }
        }

        private bool CanDeselectAllItems
        {
            get
            {
                // True when at least one screen is included, so an empty document disables this
                // command too.
                return (Screens.FirstOrDefault(s => s.IncludeInOutput == true) != null);
            }
        }

        /// <summary>
        /// Shrinks the multi-selection to the current screen: every other active screen is turned
        /// off and ActiveScreens is refilled. The current screen's own IsActive flag is left as it
        /// is. What gets added is the value from GetSelectedScreen, which is null when no screen,
        /// action or alert is selected.
        /// </summary>
        internal void FilterActiveScreens()
        {
            var currentScreen = GetSelectedScreen();
            ActiveScreens.Clear();

            foreach (ScreenViewModel s in Screens.Where(s => s != currentScreen && s.IsActive))
            {
                s.IsActive = false;
            }

            if (Screens.Count > 0)
            {
                ActiveScreens.Add(currentScreen);
            }

        }
        /// <summary>
        /// Deletes all active screens. Active means Ctrl-Selected.
        /// </summary>
        public void DeleteActiveScreens()
        {
            // Everything runs in one checkpoint, so a single undo restores all the deleted screens
            // and their flags. Active screens that are not selected are removed first. The
            // selected screen is removed last, after the selection has passed to its neighbour in
            // the same way as in DeleteScreen.
            App.Global.Undo.ExecuteCheckpoint(() =>
            {
                // ToList takes a snapshot, because removing items from Screens while enumerating
                // it would break the enumeration.
                foreach (var screen in Screens.Where(s => (s.IsSelected == false) && (s.IsActive == true)).ToList())
                {
                    App.Global.Undo.RegisterChange(screen, () => screen.IsActive);
                    App.Global.Undo.RegisterChange(screen, () => screen.IsSelected);

                    App.Global.Undo.RegisterRemove(Screens, screen);
                    Screens.Remove(screen);
                    ActiveScreens.Remove(screen);
                }

                // First throws if no screen is selected, so a selected screen must exist before
                // this is called.
                var currentScreen = Screens.First(s => s.IsSelected);

                App.Global.Undo.RegisterChange(currentScreen, () => currentScreen.IsActive);
                App.Global.Undo.RegisterChange(currentScreen, () => currentScreen.IsSelected);

                // Example: with [A, B, C, D], B selected and A and D active, the loop leaves [B,
                // C]. B is at index 0, so index 1 (C) becomes selected and active, and then B is
                // removed, leaving [C].
                var index = Screens.IndexOf(currentScreen);

                if (index == Screens.Count - 1)
                {
                    --index;
                }
                else
                {
                    ++index;
                }

                if (index < 0)
                    index = 0;


                if (Screens.Count > index)
                {
                    App.Global.Undo.RegisterChange(Screens[index], () => Screens[index].IsActive);
                    App.Global.Undo.RegisterChange(Screens[index], () => Screens[index].IsSelected);
                    Screens[index].IsSelected = true;
                    Screens[index].IsActive = true;
                    ActiveScreens.Add(Screens[index]);
                }

                App.Global.Undo.RegisterRemove(Screens, currentScreen);
                Screens.Remove(currentScreen);
                ActiveScreens.Remove(currentScreen);
                RenumberTreeSteps();
            });
        }

        /// <summary>
        /// Sets IncludeInOutput on every active screen as one undoable step. The default includes
        /// them; passing false excludes them.
        /// </summary>
        public void IncludeActiveScreens(bool include = true)
        {
            App.Global.Undo.ExecuteCheckpoint(() =>
            {
                foreach (var screen in Screens.Where(s => s.IsActive).ToList())
                {
                    App.Global.Undo.RegisterChange(screen, () => screen.IncludeInOutput);
                    screen.IncludeInOutput = include;
                }
            });
        }

        /// <summary>
        /// Sets IsActive on every screen to the same value. ActiveScreens is rebuilt to hold all
        /// screens when true, or left empty when false. IsSelected is not touched.
        /// </summary>
        internal void FilterActiveScreensAll(bool active = true)
        {
            ActiveScreens.Clear();
            foreach (var screen in Screens.ToList())
            {
                screen.IsActive = active;
                if (active)
                    ActiveScreens.Add(screen);
            }
        }

        /// <summary>
        /// Selects a range: clears all active flags, then activates every screen between the
        /// selected screen and the given item, both ends included. For example, with the selected
        /// screen at index 1 and the item at 4, screens 1 to 4 become active, in either click
        /// order.
        /// </summary>
        internal void FilterActiveScreensCtrl(ScreenViewModel item)
        {
            FilterActiveScreensAll(false);
            // First throws when no screen is selected, so a selected screen is required.
            var prevIndex = Screens.IndexOf(Screens.First(s => s.IsSelected));
            //find cursor location and set the range
            var newIndex = Screens.IndexOf(item);
            for (var i = Math.Min(prevIndex, newIndex); i <= Math.Max(prevIndex, newIndex); i++)
            {
                Screens[i].IsActive = true;
                ActiveScreens.Add(Screens[i]);
            }
        }

        /// <summary>
        /// Adds or removes one screen from the multi-selection. The last remaining active screen
        /// cannot be turned off, because the count must be above one.
        /// </summary>
        internal void ToggleCtrlScreen(ScreenViewModel item)
        {
            if (item.IsActive == true)
            {
                if (ActiveScreens.Count > 1)
                {
                    item.IsActive = false;
                    ActiveScreens.Remove(item);
                    // If the screen turned off was the selected one, the most recent entry in
                    // ActiveScreens becomes selected. The item's own IsSelected flag is not
                    // cleared here.
                    if (item.IsSelected == true)
                    {
                        ActiveScreens[ActiveScreens.Count - 1].IsSelected = true;
                    }
                }
            }
            else
            {
                item.IsActive = true;
                ActiveScreens.Add(item);
            }
        }

        /// <summary>
        /// Contains whether the participant can be dragged onto the item.
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Sets the copy effect and the insert adorner only when the drop is accepted;
            // otherwise dropInfo is left unchanged.
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        /// <summary>
        /// Drops the selected screens at the selected point in the list.
        /// </summary>
        /// <param name="dropInfo"></param>
        public void Drop(IDropInfo dropInfo)
        {
            // Moves all active screens as a block to the insert index, keeping their order. Each
            // screen removed from before the target moves the target one place left. Example:
            // [A,B,C,D,E] with B and C active and InsertIndex 4: removing B makes it 3, removing C
            // makes it 2, and inserting gives [A,D,B,C,E]. CanAcceptData is not called here.
            int insertionIndex = dropInfo.InsertIndex;

            // Both lists are snapshots, so the reordering is done away from the bound collection.
            var activeScreens = this.Screens.Where(s => s.IsActive).ToList();
            var screensList = this.Screens.ToList();

            foreach (var toDragScreen in activeScreens)
            {
                var previousIndex = screensList.IndexOf(toDragScreen);
                if (previousIndex != -1)
                {
                    screensList.RemoveAt(previousIndex);
                    if (previousIndex < insertionIndex)
                        insertionIndex += -1;
                }
            }

            foreach (var toDragScreen in activeScreens)
            {
                screensList.Insert(insertionIndex++, toDragScreen);
            }

            // The old collection is recorded for undo before the new one replaces it through the
            // setter. The setter moves the handler across and raises the Screens notification.
            App.Global.Undo.RegisterChange(this, () => this.Screens);
            this.Screens = new ObservableCollection<ScreenViewModel>(screensList);
            RenumberTreeSteps();
        }

        /// <summary>
        /// Verifies that the whole group of selected screens can be dragged to the position being dropped to.
        /// </summary>
        /// <param name="dropInfo"></param>
        private bool CanAcceptData(IDropInfo dropInfo)
        {
            // Refuses when no screens are active or when all of them are. Since the active list
            // follows collection order, first is at or before last. So the drop is accepted only
            // at or before the first active screen, or after the last one. With active screens at
            // 2 and 3, index 2 or 4 is accepted and index 3 is refused.
            int insertionIndex = dropInfo.InsertIndex;
            var activeScreens = this.Screens.Where(s => s.IsActive).ToList();

            if (activeScreens.Count > 0)
            {
                if (activeScreens.Count < Screens.Count)
                {
                    var thisFirstIndex = Screens.IndexOf(activeScreens[0]);
                    var thisLastIndex = Screens.IndexOf(activeScreens[activeScreens.Count - 1]);

                    if ((insertionIndex <= thisFirstIndex && insertionIndex <= thisLastIndex) ||
                        (insertionIndex > thisFirstIndex && insertionIndex > thisLastIndex))
                        return true;
                }
            }

            return false;
        }

        public void OnError(Exception exception)
        {
            // Logs the exception message at error level, with the exception attached, and does not
            // rethrow.
            log.Error(exception.Message, exception);
        }

        /// <summary>
        /// Selects and activates the first screen, adding it to ActiveScreens without clearing
        /// other active screens.
        /// </summary>
        internal void SelectFirstScreen()
        {
            if (Screens.Count > 0)
            {
                Screens[0].IsSelected = true;
                Screens[0].IsActive = true;
                ActiveScreens.Add(Screens[0]);
            }
        }

        internal void SelectScreen(ScreenViewModel s)
        {
            // The count check is on the collection only; it does not test whether s belongs to it.
            if (Screens.Count > 0)
            {
                s.IsSelected = true;
                s.IsActive = true;
                ActiveScreens.Add(s);
            }
        }

        /// <summary>
        /// OrderNumber always counts from 1 within each screen. DisplayOrderNumber does the same
        /// when the scheme is Bottom, and otherwise counts across the whole document. Example: two
        /// actions on screen 1 and one on screen 2 give 1,2 | 1 under Bottom, or 1,2 | 3 otherwise.
        /// </summary>
        internal void RenumberTreeSteps()
        {
            int stepOrder = 1;
            foreach (ScreenViewModel screen in Screens)
            {
                int screenStepOrder = 1;

                // Calculate the ordinal numbers of the screen's actions.
                var actions = (screen.Annotations.Where(x => x.GetType() == typeof(ActionViewModel)).Cast<ActionViewModel>()).ToList();
                // The exact GetType comparison means only annotations whose runtime type is
                // ActionViewModel itself are numbered; subclasses are not.
                actions.ForEach(s =>
                {
                    s.OrderNumber = screenStepOrder;
                    if (TraceStepNumbering == TraceStepNumbering.Bottom)
                    {
                        s.DisplayOrderNumber = screenStepOrder;
                    }
                    else
                    {
                        s.DisplayOrderNumber = stepOrder;
                    }
                    screenStepOrder++;
                    stepOrder++;
                });
            }
        }

        /// <summary>
        /// Clears every active flag first, then selects and activates only the first screen. The
        /// previously selected screen's IsSelected flag is not cleared.
        /// </summary>
        internal void SelectFirstActiveScreen()
        {
            if (Screens.Count > 0)
            {
                FilterActiveScreensAll(false);
                Screens[0].IsSelected = true;
                Screens[0].IsActive = true;
                ActiveScreens.Add(Screens[0]);
            }
        }

        /// <summary>
        /// Works like SelectFirstActiveScreen, but for the last screen.
        /// </summary>
        internal void SelectLastActiveScreen()
        {
            if (Screens.Count > 0)
            {
                FilterActiveScreensAll(false);
                Screens.Last().IsSelected = true;
                Screens.Last().IsActive = true;
                ActiveScreens.Add(Screens.Last());
            }
        }

        internal bool ScreenMoveUpCommandCanExecute(ScreenViewModel parameter)
        {
            // A screen can move up unless it is already first.
            return Screens.IndexOf(parameter) > 0;
        }

        internal bool ScreenMoveDownCommandCanExecute(ScreenViewModel parameter)
        {

            // A screen can move down unless it is already last.
            return Screens.IndexOf(parameter) < Screens.Count - 1;
        }

        /// <summary>
        /// Swaps the screen with the one above in a copy of the collection. The old collection is
        /// recorded for undo, the copy is assigned through the setter, and the actions are
        /// renumbered. Nothing happens for the first screen.
        /// </summary>
        internal void ScreenMoveUpCommandAction(ScreenViewModel parameter)
        {
            var index = Screens.IndexOf(parameter);

            if (index > 0)
            {
                // The copy is made so that the swap never changes the bound collection directly.
                var screens = new ObservableCollection<ScreenViewModel>(Screens);
                screens.Swap(screens[index], screens[index - 1]);

                App.Global.Undo.RegisterChange(this, () => this.Screens);
                Screens = screens;

                RenumberTreeSteps();

                // Need this to display the new ordinal number of the screen in the grid.
                NotifyOfPropertyChange(() => this.Screens);
            }

         
      }

        /// <summary>
        /// Same as moving up, but swaps with the screen below. Nothing happens for the last screen.
        /// </summary>
        internal void ScreenMoveDownCommandAction(ScreenViewModel parameter)
        {
            var index = Screens.IndexOf(parameter);

            if (index < Screens.Count - 1)
            {
                var screens = new ObservableCollection<ScreenViewModel>(Screens);
                screens.Swap(screens[index], screens[index + 1]);

                App.Global.Undo.RegisterChange(this, () => this.Screens);
                Screens = screens;

                RenumberTreeSteps();

                // Need this to display the new ordinal number of the screen in the grid.
                NotifyOfPropertyChange(() => this.Screens);
            }
        }
        #endregion
    }
}
