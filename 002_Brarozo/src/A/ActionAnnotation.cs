namespace A
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Brarozo.Shell;
    using Brarozo.Shell.ViewModels;
    using Brarozo.Shell.Views.Editor;
    using solreVan.Core.Utilities;
    using Brarozo.Shell.App;
    
    /// <summary>
    /// Represents an action annotation
    /// </summary>
    internal class ActionAnnotation : AnnotationView
    {
        #region Fields

        /// <summary>
        /// Height of the annotation
        /// </summary>
        public const int ItemHeight = 30;
        /// <summary>
        /// Width of the annotation
        /// </summary>
        public const int ItemWidth = 43;

        /// <summary>
        /// Grid component of the annotation Template
        /// </summary>
        private Grid _actionGrid;
        /// <summary>
        /// Alert custom popup component of the annotation Template
        /// </summary>
        private Popup _alertStatePopup;
        /// <summary>
        /// Action Description Editable custom popup component of the annotation Template
        /// </summary>
        private Popup _actionEditablePopup;
        /// <summary>
        /// Action Description View Mode custom popup component of the annotation Template
        /// </summary>
        private Popup _actionViewPopup;
        /// <summary>
        /// Alert View Mode custom popup component of the annotation Template
        /// </summary>
        private Popup _alertViewPopup;
        /// <summary>
        /// Alert TextBox component of the annotation Template
        /// </summary>
        private TextBox _alertTextBox;
        /// <summary>
        /// Action TextBox component of the annotation Template
        /// </summary>
        private TextBox _actionTextBox;
        /// <summary>
        /// Alert Image component of the annotation Template
        /// </summary>
        private Image _alertImage;

        /// <summary>
        /// Dependency Property for the Selected state change event for the Action Icon
        /// </summary>
        public static readonly DependencyProperty ActionSelectedProperty =
            DependencyProperty.Register("ActionSelected", typeof(Boolean), typeof(ActionAnnotation),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency Property for the Alert Text changed event for the Alert Icon
        /// </summary>
        public static readonly DependencyProperty AlertTextProperty =
            DependencyProperty.Register("AlertText", typeof(string), typeof(ActionAnnotation), 
            new UIPropertyMetadata(""));

        /// <summary>
        /// Dependency Property for the Action Description Text changed event for the Action Icon
        /// </summary>
        public static readonly DependencyProperty ActionDescriptionTextProperty =
            DependencyProperty.Register("ActionDescriptionText", typeof(string), typeof(ActionAnnotation), 
            new UIPropertyMetadata(""));

        /// <summary>
        /// Dependency Property for the Alert Selected state change event for the Alert Icon For the purpose of the Highlight effect
        /// </summary>
        public static readonly DependencyProperty AlertSelectedProperty =
            DependencyProperty.Register("AlertSelected", typeof(Boolean), typeof(ActionAnnotation),
            new UIPropertyMetadata(false, AlertSelectedPropertyChanged));

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the default style of the Action Annotation
        /// </summary>
        static ActionAnnotation()
        {
            // The default style keyed by this type supplies the ControlTemplate. OnApplyTemplate
            // casts each named PART_ element straight from it, so a part of the wrong type throws
            // there, and a missing part is stored as null and fails when first used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionAnnotation), new FrameworkPropertyMetadata(typeof(ActionAnnotation)));
        }

        /// <summary>
        /// Initializes a new instance of ActionAnnotation class
        /// </summary>
        /// <param name="action">Underlying Action ViewModel</param>
        public ActionAnnotation(ActionViewModel action)
            : base(action)
        {
            // Starts at ItemWidth by ItemHeight; SetWidth and SetHeight can change it later.
            this.Width  = ItemWidth;
            this.Height = ItemHeight;
            // For the ViewMode state 
            this.ActionDescriptionText = this.Action.ActionDescription;
            this.AlertText =  this.Action.AlertText;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current ActionViewModel that represents this Action
        /// </summary>
        public ActionViewModel Action
        {
            // The constructor hands an ActionViewModel to the base, so this cast relies on
            // UnderlyingAnnotation returning that same object.
            get { return (ActionViewModel)UnderlyingAnnotation; }
        }

        /// <summary>
        /// Returns the state of whether this Action has the Alert
        /// </summary>
        public bool HasAlert
        {
            get { return this.Action.HasAlert; }
        }

        /// <summary>
        /// Returns the state of whether this Action is selected (this.Action.IsSelected) for the purpose of the Highlight effect
        /// </summary>
        public bool ActionSelected
        {
            // SelectAction and SelectAlert always set this and AlertSelected to opposite values.
            // Only AlertSelected has a change callback, which toggles the alert image.
            get { return (bool)GetValue(ActionSelectedProperty); }
            set { SetValue(ActionSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Alert Text for both the Alert Icon Text Box View Mode and Alert Custom Popup Editable Mode
        /// </summary>
        public string AlertText
        {
            get { return (string)GetValue(AlertTextProperty); }
            set { SetValue(AlertTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Action Description Text for both the Action Icon Text Box View Mode and Action Description Custom Popup Editable Mode
        /// </summary>
        public string ActionDescriptionText
        {
            get { return (string)GetValue(ActionDescriptionTextProperty); }
            set { SetValue(ActionDescriptionTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Highlight of the Alert Icon ( HasAlert and AlertSelected )
        /// </summary>
        public bool AlertSelected
        {
            get { return (bool)GetValue(AlertSelectedProperty); }
            set { SetValue(AlertSelectedProperty, value); }
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Processes the parts of the ControlTemplate for the Action Annotation
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A part looked up by a name the template lacks comes back null. The casts and event
            // hookups below then fail on first use.
            base.OnApplyTemplate();
            
            // sets the component with the Annotation Template
            this._actionGrid = (Grid)this.Template.FindName("PART_ActionGrid", this);
            this._alertStatePopup = (Popup)this.Template.FindName("PART_AlertStatePopup", this);
            this._actionEditablePopup = (Popup)this.Template.FindName("PART_ActionEditablePopup", this);
            this._actionViewPopup = (Popup)this.Template.FindName("PART_ActionViewPopup", this);
            this._alertViewPopup = (Popup)this.Template.FindName("PART_AlertViewPopup", this);
            this._alertTextBox = (TextBox)this.Template.FindName("PART_AlertStateTextBox", this);
            this._actionTextBox = (TextBox)this.Template.FindName("PART_ActionDescriptionEditableTextBox", this);
            this._alertImage = (Image)this.Template.FindName("PART_AlertImage", this);

            // and initializes the buttons
            this.InitializeButtons();
            
            // Handles the event of the mouse up on the alert icon
            this._actionGrid.MouseLeftButtonUp += this.ActionGrid_MouseLeftButtonUp;
            // Shows the custom view popup mode (Alert description) on by the mouse over
            this._actionGrid.MouseEnter += this.ActionGrid_MouseEnter;
            // Opens the alert editable popup from the alert view popup
            this._alertViewPopup.PreviewMouseLeftButtonUp += this.AlertViewPopup_PreviewMouseLeftButtonUp;
            // Selects the alert when its editable popup is clicked
            this._alertStatePopup.PreviewMouseLeftButtonUp += (sender, args) =>
                {
                    SelectAlert();
                };
            // Hovering shows the alert grid even when the action has no alert, so it can be
            // clicked to add one. The MouseLeave handler below hides it again unless HasAlert.
            this.MouseEnter += (sender, args) =>
                {
                    this._actionGrid.Visibility = Visibility.Visible;
                };
            this.MouseLeave += this.AnnotationViewPopup_MouseLeave;
            // A tunnelling preview handler on this control runs before its children's handlers and
            // before the bubbling MouseLeftButtonUp on the alert grid. A click on the grid
            // therefore selects the action first, and ActionGrid_MouseLeftButtonUp may then move
            // the selection to the alert.
            this.PreviewMouseLeftButtonUp += (sender, args) =>
                {
                    SelectAction();
                };
            // This is a second MouseLeave handler; both run. The first sets grid visibility and
            // this one closes the view popups.
            this.MouseLeave += this.ActionViewPopup_MouseLeave;
            // Opens the Action Description editable popup from its view popup
            this._actionViewPopup.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                    // Reloads the saved description so the editor never starts from a leftover
                    // unsaved edit.
                    ActionDescriptionText = this.Action.ActionDescription;
                    this._actionEditablePopup.IsOpen = true;
                    this._actionTextBox.Focus();
                    this._actionTextBox.CaretIndex = ActionDescriptionText.Length;
                    this._actionViewPopup.IsOpen = false;
                    // Selecting the view model also reaches ActionSelected through
                    // ActionPropertyChanged.
                    this.Action.IsSelected = true;
                    
                    SelectAction();
            };
            // Shows the Action Description Custom View popup
            StackPanel actionPopup = (StackPanel)this.Template.FindName("PART_ActionStackPanel", this);
             // Hovering this panel opens the description view popup. Clicking it selects the
             // action and focuses the editor board.
             actionPopup.MouseEnter += this.ActionViewPopup_MouseEnter;

            // Marks the selected ActionAnnotation
             actionPopup.PreviewMouseLeftButtonUp += this.ActionViewPopup_PreviewMouseLeftButtonUp;

             // Existing state is copied by hand here, because the property-changed handlers are
             // attached only below and would not report it.
             if (this.Action.HasAlert)
             {
                 // Shows the Grid with Alert On icon by default
                 this._actionGrid.Visibility = Visibility.Visible;
                 // HasAlert can be true while Alerts is empty, so the index is guarded. Only the
                 // first alert is ever observed.
                 if (this.Action.Alerts.Count > 0)
                 {
                     this.AlertSelected = this.Action.Alerts[0].IsSelected;
                     this.Action.Alerts[0].PropertyChanged += this.AlertPropertyChanged;
                 }
             }

             // Restores the action highlight if the view model was already selected when the
             // template was applied.
             if (this.Action.IsSelected)
             {
                 this.ActionSelected = true;
             }

             actionPopup.PreviewMouseLeftButtonUp += (sender, args) =>
             {
                 SelectAction();
             };

             // Subscribes last, after every part field is set, because ActionPropertyChanged
             // writes to _actionGrid.
             this.RegisterEvents();
        }

        /// <summary>
        /// Sets the height of this Annotation
        /// </summary>
        /// <param name="height">Height value</param>
        public override void SetHeight(double height)
        {
            this.Height = height;
        }

        /// <summary>
        /// Sets the width of this Annotation
        /// </summary>
        /// <param name="width">Width Value</param>
        public override void SetWidth(double width)
        {
            this.Width = width;
        }

        /// <summary>
        /// Gets or sets whether this annotation is currently being moved
        /// </summary>
        public override bool IsBeingMoved
        {
            get
            {
                return base.IsBeingMoved;
            }
            set
            {
                // Removes the Custom popups, when mouse moves the Action icon
                if (value)
                    this.RemovePopups();

                // Popups are closed only when a move starts. Setting the flag to false leaves them
                // as they are.
                base.IsBeingMoved = value;
            }
        }

        /// <summary>
        /// Marks the annotation as not selected
        /// </summary>
        public override void DeselectAnnotation()
        {
            // Both highlights are cleared so that neither survives the base deselection.
            this.ActionSelected = false;
            this.AlertSelected = false;
            base.DeselectAnnotation();
        }

        /// <summary>
        /// Handle deletion of the Action annotation, including the Action.AlertText
        /// </summary>
        public override void OnDelete()
        {
            // With the alert highlighted, a delete clears only the alert text and keeps the
            // action. Otherwise the whole annotation goes through the base delete.
            if (this.AlertSelected)
            {
                this.DeleteAlertText();
                return;
            }
            base.OnDelete();
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Hides the Alert Icon, when the alert is not selected
        /// </summary>
        private void OnAlertStateChanged()
        {
            // Hidden, not Collapsed, so the image keeps its layout space.
            this._alertImage.Visibility = this.AlertSelected ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Registers the Action property change events
        /// </summary>
        private void RegisterEvents()
        {
            this.Action.PropertyChanged += this.ActionPropertyChanged;
        }

        /// <summary>
        /// Unregisters the Action property change events
        /// </summary>
        public override void Dispose()
        {
            // Undoes only RegisterEvents; it detaches from the action view model alone.
            this.Action.PropertyChanged -= this.ActionPropertyChanged;
        }

        /// <summary>
        /// Reflect the selection of Action on the UI, respond to Alert change event
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event Args</param>
        private void ActionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A selection change is only mirrored, and the method returns without looking at
            // alerts.
            if (AppUtils.Is<ActionViewModel, bool>(e, x => x.IsSelected))
            {
                this.ActionSelected = this.Action.IsSelected;
                return;
            }
            
            if (AppUtils.Is<ActionViewModel, bool>(e, x => x.HasAlert))
            {
                // When an alert appears, the grid is shown. The alert highlight follows the first
                // alert and the action highlight is set to its opposite.
                if (this.Action.HasAlert)
                {
                    this._actionGrid.Visibility = Visibility.Visible;
                    if (this.Action.Alerts.Count > 0)
                    {
                        this.Action.Alerts[0].PropertyChanged += this.AlertPropertyChanged;
                        this.AlertSelected = this.Action.Alerts[0].IsSelected;
                        this.ActionSelected = !this.Action.Alerts[0].IsSelected;
                    }
                }
                // Hiding the Grid, where actions do not have alerts
                else
                {
                    // Hidden keeps the grid's space, so the annotation's size does not change.
                    this._actionGrid.Visibility = Visibility.Hidden;

                    // Clears the alert highlight so that a removed alert cannot keep OnDelete in
                    // alert-only mode.
                    if (this.AlertSelected)
                    {
                        this.AlertSelected = false;
                    }

                    if (this.Action.Alerts.Count > 0)
                    {
                        this.Action.Alerts[0].PropertyChanged -= this.AlertPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reflect the selection of Alert on the UI
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event Args</param>
        private void AlertPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (AppUtils.Is<ActionViewModel.AlertViewModel, bool>(e, x => x.IsSelected))
            {
                ActionViewModel.AlertViewModel alert = (ActionViewModel.AlertViewModel)sender;
                // Mirrors the alert's selection into AlertSelected, which shows or hides the alert
                // image through its callback.
                this.AlertSelected = alert.IsSelected;
                this.ActionSelected = alert.IsSelected ? false : (alert.IsSelected ? true : false);
            }
        }

        /// <summary>
        /// Processes the buttons of the ActionAnnotation ControlTemplate
        /// </summary>
        private void InitializeButtons()
        {
            // Both Cancel buttons reload text from the view model and record nothing for undo.
            // Both Save buttons record undo before writing.
            Button alertCancelButton = (Button)this.Template.FindName("PART_AlertStateCancelBtn", this);
            alertCancelButton.Click += (sender, args) =>
                {
                    // Reloading discards the unsaved edit. Marking the click handled stops it from
                    // routing further.
                    this.AlertText = this.Action.AlertText; //to restore the current text
                    this._alertStatePopup.IsOpen = false;
                    SelectAlert();
                    EditorBoard.Focus();
                    args.Handled = true;
                };
            
            Button alertSaveButton = (Button)this.Template.FindName("PART_AlertStateSaveBtn", this);
            alertSaveButton.Click += this.AlertStateSaveButton_Click;

            Button actionCancelButton = (Button)this.Template.FindName("PART_ActionCancelBtn", this);
            actionCancelButton.Click += (sender, args) =>
            {
                // Discards the unsaved description by reloading the stored one.
                this.ActionDescriptionText = this.Action.ActionDescription; //to restore the current description
                this._actionEditablePopup.IsOpen = false;
                EditorBoard.Focus();
            };

            Button actionSaveButton = (Button)this.Template.FindName("PART_ActionSaveBtn", this);
            actionSaveButton.Click += this.ActionSaveButton_Click;
        }

        /// <summary>
        /// Removes both the Editable and View mode custom popups
        /// </summary>
        private void RemovePopups()
        {
            // Popups can be closed through IsBeingMoved before OnApplyTemplate has filled these
            // fields. If any one is still null, none are closed.
            if ((this._actionEditablePopup != null) && (this._actionViewPopup != null) && 
                (this._alertStatePopup != null) && (this._alertViewPopup != null))
            {
                this._actionEditablePopup.IsOpen = false;
                this._actionViewPopup.IsOpen = false;
                this._alertStatePopup.IsOpen = false;
                this._alertViewPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Sets the AlertSelected property to true
        /// </summary>
        private void SelectAlert()
        {
            // Does nothing when the action has no alert, so the action highlight stays.
            // AnnotationSelected runs only if the annotation is not selected yet.
            if (this.Action.HasAlert)
            {
                this.AlertSelected = true;
                this.ActionSelected = false;
                if (!IsSelected)
                {
                    this.AnnotationSelected();
                }
            }
        }

        /// <summary>
        /// Sets the ActionSelected property to true
        /// </summary>
        private void SelectAction()
        {
            // Unlike SelectAlert, this has no precondition.
            this.AlertSelected = false;
            this.ActionSelected = true;
            if (!this.IsSelected)
            {
                this.AnnotationSelected();
            }
        }

        /// <summary>
        /// Deletes both the ViewModel representation of AlertText and its string
        /// </summary>
        private void DeleteAlertText()
        {
            // Records the AlertText and its String States
            App.Global.Undo.RegisterChange(
                this.Action, () => this.Action.AlertText);

            // Clears the popup-bound copy and the view model together, so the next alert editor
            // opens empty.
            this.AlertText = this.Action.AlertText = string.Empty;

            // removes the Alert State custom edit popup
            this.RemovePopups();

            // Moves the highlight to the action, so a second delete removes the whole annotation.
            this.SelectAction();

            // Hides the Alert Icon Grid
            this._actionGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Responds to the Alert state change, Highlights the Icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void AlertSelectedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ActionAnnotation)sender).OnAlertStateChanged();
        }

        #region Event Handlers

        /// <summary>
        /// Shows AlertText TextBox filed and Custom popups, when Alert Icon under current Action Grid is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Shows the custom alert popup editable mode box
            if (!HasAlert)
            {
                // With no alert yet, a click opens the editor to add one, preloaded with the
                // stored text.
                this.AlertText = this.Action.AlertText;

                this._alertStatePopup.IsOpen = true;
                this._alertTextBox.Focus();

                // AlertText can be null when the view model holds none; the caret then goes to 0.
                _alertTextBox.CaretIndex = (AlertText == null) ? 0 : AlertText.Length;

                // Closing the view popups after opening the editor leaves only the editor showing.
                this.Action.IsSelected = true;

                if (this._actionViewPopup.IsOpen)
                    this._actionViewPopup.IsOpen = false;
                if (this._alertViewPopup.IsOpen)
                    this._alertViewPopup.IsOpen = false;
            }
            // or makes this action selected
            else if (!AlertSelected)
            {
                // Highlights the Alert Icon only, if the mouse is down on it
                if (Action.Alerts.Count > 0)
                    Action.Alerts[0].IsSelected = true;
                Action.Parent.IsActive = true;
                // Runs after the first alert's view model is selected; clicking an alert that is
                // already selected does nothing here.
                SelectAlert();
                EditorBoard.Focus();
            }
        }

        /// <summary>
        /// Shows AlertText Custom view popup, when mouse hovers Action Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // The alert view popup opens only while the alert editor is closed, so hovering never
            // opens it beside an edit.
            if (HasAlert)
            {
                // If alert doesn't have focus
                if (this._alertStatePopup.IsOpen != true)
                {
                    this.AlertText = this.Action.AlertText;
                    this._alertViewPopup.IsOpen = true;
                }

                // Keeps at most one view popup open at a time.
                if (this._actionViewPopup.IsOpen)
                    this._actionViewPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Sets Alert as focused Editable popup, when alert view popup has the focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AlertViewPopup_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Removing both alert and action view popup
            this._alertViewPopup.IsOpen = false;
            // Every other popup is closed first, so only the alert editor remains open.
            if (this._actionViewPopup.IsOpen)
                this._actionViewPopup.IsOpen = false;
            if (this._actionEditablePopup.IsOpen)
                this._actionEditablePopup.IsOpen = false;

            // Selecting the alert of the current action
            if (this.Action.Alerts.Count > 0)
                this.Action.Alerts[0].IsSelected = true;
            SelectAlert();

            // Setting the alert text and 
            // opening the editable mode alert popup and selecting it
            this.AlertText = Action.AlertText;
            this._alertStatePopup.IsOpen = true;
            this._alertTextBox.Focus();
            // Focus comes before the caret is placed at the end of the reloaded text.
            this._alertTextBox.CaretIndex = AlertText.Length;
        }

        /// <summary>
        /// Shows the Action Grid only when the action has an alert, when the mouse leaves the annotation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AnnotationViewPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Reverses the hover that showed the grid, but keeps it visible while an alert exists.
            this._actionGrid.Visibility = this.Action.HasAlert ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Closes the Action and Alert view popups, when the mouse leaves the annotation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionViewPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs args)
        {
            if (this._actionViewPopup.IsOpen)
                this._actionViewPopup.IsOpen = false;
            if (this._alertViewPopup.IsOpen)
                this._alertViewPopup.IsOpen = false;
        }

        /// <summary>
        /// Shows the Action Description view popup when no editable popup is open
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionViewPopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Neither editor may be open, so hovering never replaces an edit in progress.
            if (this._actionEditablePopup.IsOpen != true && this._alertStatePopup.IsOpen != true)
            {
                this.ActionDescriptionText = this.Action.ActionDescription;
                this._actionViewPopup.IsOpen = true;
                this._alertViewPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles the event for marking the selected Action Annotation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionViewPopup_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            this.Action.IsSelected = true;
            SelectAction();
            // EditorBoard is checked here, while the other handlers call Focus on it directly.
            if (EditorBoard != null)
            {
                EditorBoard.Focus();
            }

        }

        /// <summary>
        /// Saves the Alert Text State in case of Undo/Redo operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AlertStateSaveButton_Click(object sender, RoutedEventArgs args)
        {
            // Records the AlertText States
            App.Global.Undo.RegisterChange(
                this.Action, () => this.Action.AlertText);

            // An empty text is saved too. Only non-empty text touches Alerts[0], which assumes
            // that saving non-empty text leaves the action with at least one alert.
            this.Action.AlertText = this.AlertText;
            this._alertStatePopup.IsOpen = false;

            // Highlights the Icon with alert by default
            if (!string.IsNullOrEmpty(AlertText))
            {
                Action.Alerts[0].PropertyChanged += this.AlertPropertyChanged;
                // Selecting the alert view model flows back through AlertPropertyChanged and
                // highlights the icon.
                Action.Alerts[0].IsSelected = true;
            }

            EditorBoard.Focus();
        }

        /// <summary>
        /// Saves the Action Description State in case of Undo/Redo operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActionSaveButton_Click(object sender, RoutedEventArgs args)
        {
            // Records the ActionDescription State
            App.Global.Undo.RegisterChange(
                this.Action, () => this.Action.ActionDescription);

            // Sets the current annotation description
            this.Action.ActionDescription = this.ActionDescriptionText;

            // Removes the popup
            this._actionEditablePopup.IsOpen = false;

            // when user adds only Action Description Text to an action without an alert,
            // the grid is hidden
            this._actionGrid.Visibility = this.Action.HasAlert ? Visibility.Visible : Visibility.Hidden;

            // Grid visibility is recomputed because hovering may have left it visible on an action
            // without an alert.
            this.EditorBoard.Focus();

        }

        #endregion
        #endregion
    }
}
