/*
 * Runs the main editing window for one document, acting as its view model: it loads, appends,
 * saves, exports, emails and submits that document, and keeps the window title, the undo state and
 * the modified flag in step with it. Loading, saving, exporting and submitting are coroutines of
 * IResult steps, run through Executor.Execute with OnError as the error handler, so a cursor or
 * progress step comes first and the handlers attached to later steps finish the work. The global
 * undo stack is cleared whenever CurrentDocument is replaced, and its change events drive command
 * requery and screen repainting. The _eventAggregationService.Changed flag is the single source
 * for "document modified", which the Save command, the close prompts and the save coroutines read
 * and reset. Submissions from an unactivated copy are counted per day in an encrypted registry
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Linq.Expressions;
using System.Web;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using solreVan.Core.Command;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using Brarozo.Shell.Components.Publisher.Implementation;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Properties;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Advertisement;
using Brarozo.Shell.Services.Dropbox;
using Brarozo.Shell.Services.Exporting;
using Brarozo.Shell.Services.Licensing;
using Brarozo.Shell.Views;
using log4net;
using Microsoft.Win32;
using solreVan.Publishing.Contracts;
using AttachmentFormat = solreVan.Publishing.Contracts.AttachmentFormat;
using AttachmentImageQuality = solreVan.Publishing.Contracts.AttachmentImageQuality;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Caliburn's Rescue filter names OnError as the handler for exceptions thrown by actions that
    /// reach this view model through its routed messaging.
    /// </summary>
    [Rescue("OnError")]
    class EditorViewModel : BaseWindowViewModel<EditorView>
    {
        /// <summary>
        /// Compared with the registry count of successful submissions made today while not
        /// activated. Once that count reaches 3, a submit shows the upgrade dialog instead of
        /// publishing.
        /// </summary>
        private const int FailedSubmissonAttemptsBeforeFreeFormUpgradeForm = 3;
        private const string RecommendUrl = "http://www.vendor.example/solrevan/controller.html?action=recommend";
        /// <summary>
        /// The {0} placeholder receives the URL-encoded ad link in AdsLink.
        /// </summary>
        private const string AdUrlFormat = "http://www.vendor.example/solrevan/controller.html?action=ad&url={0}";
        private const string NoImageIncludedMessage = "There is no image being included, so there is no .jpg to be created.";
        /// <summary>
        /// The logger is keyed by the declaring type, here EditorViewModel. OnError and the
        /// registry reader log through it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Raised from OnViewClosed after the undo stack and the recent-file registration have been
        /// cleared.
        /// </summary>
        public event EventHandler ViewClosed;

        private readonly IEventAggregationService _eventAggregationService;
        private readonly ICapturingService _capturingService;
        private readonly IViewModelFactory _viewModelFactory;
        /// <summary>
        /// Indexed by publisher name to get the publisher for a connection, and its Publishers list
        /// feeds LoadPublisherConnections.
        /// </summary>
        private readonly A.IPublishingPluginHost _publishingPluginHost;
        private readonly ILicensingService _licensingService;
        private readonly IAdvertisementService _adsService;
       
        private DrawingTool _drawingTool;

        /// <summary>
        /// Only stores the services and subscribes to two events. Commands, setting items,
        /// activation state, ads and publisher connections are set up later in OnInitialize. The
        /// UndoStackChanged subscription is removed again in OnViewClosed.
        /// </summary>
        public EditorViewModel(IEventAggregationService changeTrackingService, ICapturingService capturingService, IViewModelFactory viewModelFactory, IDocumentService documentService, A.IPublishingPluginHost publishingPluginHost, ILicensingService licensingService, IAdvertisementService adsService)
        {
            DisplayName = Resources.TitleDefault;
            _capturingService = capturingService;
            _eventAggregationService = changeTrackingService;
            DocumentService = documentService;
            _publishingPluginHost = publishingPluginHost;
            _viewModelFactory = viewModelFactory;

            // Changed flips whenever the document becomes modified or saved, and requerying
            // commands lets the Save command re-read IsDocumentModified for its CanExecute.
            _eventAggregationService.ChangedStateChanged += ChangedUndoCommandCanExecute;
            App.Global.Undo.UndoStackChanged += UndoServiceOnChanged;

            _licensingService = licensingService;
            _adsService = adsService;
        }

        private Ad _advertisement;
        /// <summary>
        /// Filled once by LoadAds in OnInitialize. AdsLink reads it and does nothing while it is
        /// null or has an empty link.
        /// </summary>
        public Ad Ads
        {
            get { return _advertisement; }
            private set { _advertisement = value; }
        }

        private ObservableCollection<SettingItemViewModel> _settingItems;

        /// <summary>
        /// The setter raises no change notification. The collection is assigned once in
        /// InitializeSettingItems, and ShowSettings(object) matches its items by Name.
        /// </summary>
        public ObservableCollection<SettingItemViewModel> SettingItems
        {
            get { return _settingItems; }
            set { _settingItems = value; }
        }

        private bool _isFreeVersion;

        /// <summary>
        /// Set from IsActivated at start-up and after the settings dialog, from the
        /// license-activated event, and by UpgradeToPro. CreateExporter copies it into
        /// IncludeWaterMark, so free copies export with a watermark.
        /// </summary>
        public bool IsFreeVersion
        {
            get { return _isFreeVersion; }
            set
            {
                _isFreeVersion = value;
                NotifyOfPropertyChange(() => IsFreeVersion);
            }
        }

        private double _windowTop = 0;

        /// <summary>
        /// Raises PropertyChanged only when the value actually differs; WindowLeft follows the same
        /// pattern.
        /// </summary>
        public double WindowTop
        {
            set
            {
                if (_windowTop != value)
                {
                    _windowTop = value;
                    NotifyOfPropertyChange(() => WindowTop);
                }
            }
            get { return _windowTop; }

        }

        private double _windowLeft = 0;

        public double WindowLeft
        {
            set
            {
                if (_windowLeft != value)
                {
                    _windowLeft = value;
                    NotifyOfPropertyChange(() => WindowLeft);
                }
            }
            get { return _windowLeft; }
        }


        /// <summary>
        /// Guards the reads and writes of _documentService and _currentDocument. The rest of the
        /// CurrentDocument setter runs outside the lock.
        /// </summary>
        private readonly object _lock = new object();

        private IDocumentService _documentService;
        private IDocumentService DocumentService
        {
            get
            {
                lock (_lock)
                {
                    return _documentService;
                }
            }
            set
            {
                lock (_lock)
                {
                    _documentService = value;
                }
            }
        }

        private DocumentViewModel _currentDocument;
        /// <summary>
        /// The setter compares and assigns under the lock and remembers whether the reference
        /// changed. Assigning the same instance again returns early, so the title, the undo history
        /// and the numbering are left as they are.
        /// </summary>
        public DocumentViewModel CurrentDocument
        {
            get
            {
                lock (_lock)
                {
                    return _currentDocument;
                }
            }
            set
            {
                var isChanged = false;

                lock (_lock)
                {
                    if (_currentDocument != value)
                    {
                        _currentDocument = value;
                        isChanged = true;
                    }
                }

                if (!isChanged) return;

                // The change history is reset for the newly assigned document, so loading it does
                // not count as an edit.
                _eventAggregationService.ClearHistory(CurrentDocument);

                // Dereferences the new value, so CurrentDocument must not be set to null.
                _currentDocument.SelectFirstActiveScreen();

                // A document with no saved path gets the default title and no recent-file entry.
                // Otherwise the title is the full path followed by TitleApplicationName, and the
                // path is registered as recent.
                if (_currentDocument.FullPathOfSavedLocation == null)
                {
                    DisplayName = Resources.TitleDefault;
                    AppRecentManager.Unregister();
                }
                else
                {
                    DisplayName = _currentDocument.FullPathOfSavedLocation + Resources.TitleApplicationName;
                    AppRecentManager.Register(_currentDocument.FullPathOfSavedLocation);
                }

                // Step numbering comes from the current settings. ShowSettings applies the same
                // mapping when the settings dialog is confirmed.
                CurrentDocument.TraceStepNumbering = Settings.TraceStepRestartAtOne
                                                         ? TraceStepNumbering.StartAtOne
                                                         : TraceStepNumbering.StartAtTwo;

                CurrentDocument.IncludeTraceStepsInTrackers = Settings.IncludeTraceStepsInTrackers;

                // Renumbering runs after both numbering settings are applied, so the step numbers
                // reflect them.
                CurrentDocument.RenumberTreeSteps();

                NotifyOfPropertyChange(() => CurrentDocument);

                // Clearing the global undo stack keeps Undo from reaching changes made to the
                // previously shown document.
                App.Global.Undo.Clear();

                // ActivateWindow does nothing until the view is attached, so assigning a document
                // before the window exists only updates the state.
                ActivateWindow();
            }
        }

        /// <summary>
        /// Assigned in InitializeCommands. The view binds to these properties, and their setters
        /// raise no notification.
        /// </summary>
        private ICommand _saveCommand;

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set { _saveCommand = value; }
        }

        private ICommand _saveAsCommand;

        public ICommand SaveAsCommand
        {
            get { return _saveAsCommand; }
            set { _saveAsCommand = value; }
        }

        private ICommand _emailCommand;

        public ICommand EmailCommand
        {
            get { return _emailCommand; }
            set { _emailCommand = value; }
        }

        private ICommand _submitCommand;

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            set { _submitCommand = value; }
        }

        private ICommand _helpCommand;

        public ICommand HelpCommand
        {
            get { return _helpCommand; }
            set { _helpCommand = value; }
        }

        private ICommand _settingsCommand;

        public ICommand SettingsCommand
        {
            get { return _settingsCommand; }
            set { _settingsCommand = value; }
        }

        private ICommand _undoCommand;

        public ICommand UndoCommand
        {
            get { return _undoCommand; }
            set { _undoCommand = value; }
        }

        private ICommand _redoCommand;

        public ICommand RedoCommand
        {
            get { return _redoCommand; }
            set { _redoCommand = value; }
        }

        private ICommand _newConnectionCommand;

        public ICommand NewConnectionCommand
        {
            get { return _newConnectionCommand; }
            set { _newConnectionCommand = value; }
        }

        /// <summary>
        /// Each coroutine command runs through Executor.Execute with OnError, so any exception in a
        /// step ends up in the error dialog and the log. Only Save, Undo and Redo have a
        /// CanExecute, and their state is refreshed by the CommandManager requery calls in the two
        /// event handlers.
        /// </summary>
        private void InitializeCommands()
        {
            // The command parameter, either a PublisherConnectionSettingViewModel or null, selects
            // the connection in GetSubmitCoroutine.
            SubmitCommand = new RelayCommand(
                param => Executor.Execute(GetSubmitCoroutine(param), OnError));

            // Save is enabled only while the document is modified, as reported by the Changed
            // flag.
            SaveCommand = new RelayCommand(
                param => Executor.Execute(GetSaveCoroutine(), OnError),
                param => IsDocumentModified);

            SaveAsCommand = new RelayCommand(
                param => Executor.Execute(GetSaveAsCoroutine(), OnError));

            EmailCommand = new RelayCommand(
                param => Executor.Execute(GetEmailCoroutine(), OnError));

            HelpCommand = new RelayCommand(
                param => ShowHelp());

            // Binds to the ShowSettings(object) overload, which receives the clicked
            // SettingItemViewModel or null.
            SettingsCommand = new RelayCommand(ShowSettings);

            UndoCommand = new RelayCommand(
                param => Undo(),
                param => App.Global.Undo.DoesUndo);

            RedoCommand = new RelayCommand(
                param => Redo(),
                param => App.Global.Undo.DoesRedo);

            NewConnectionCommand = new RelayCommand(
                param => NewConnection());
        }

        /// <summary>
        /// Both items use the same resource string for DisplayName and Name, and
        /// ShowSettings(object) dispatches on Name.
        /// </summary>
        private void InitializeSettingItems()
        {
            var items = new ObservableCollection<SettingItemViewModel>
                            {
                                new SettingItemViewModel
                                    {
                                        DisplayName = Resources.ExportName,
                                        Name = Resources.ExportName,
                                        IconUri = Resources.SettingExportIconUri
                                    },
                                new SettingItemViewModel
                                    {
                                        DisplayName = Resources.ImportName,
                                        Name = Resources.ImportName,
                                        IconUri = Resources.SettingImportIconUri
                                    }
                            };
            SettingItems = items;
        }

        private void LoadActivationStatus()
        {
            // The activation check reads the current license from the licensing service on each
            // call.
            IsFreeVersion = !IsActivated();
        }

        private void LoadAds()
        {
          Ads =  _adsService.GetAd();
        }

        /// <summary>
        /// Commands must exist before the view binds. Publisher connections are built last from the
        /// settings and the plugin host's publisher list.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            InitializeCommands();
            InitializeSettingItems();
            LoadActivationStatus();
            LoadAds();
            LoadPublisherConnections();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Setting Topmost to true and then back to false brings the newly loaded window in
            // front of other windows without leaving it permanently on top.
            View.Activate();
            View.Topmost = true;
            View.Topmost = false;

            View.Focus();
        }

        #region Undo/Redo

        #region Eventhandler

        /// <summary>
        /// The bool argument is ignored. Any change in the modified state just makes WPF
        /// re-evaluate CanExecute for all commands.
        /// </summary>
        static void ChangedUndoCommandCanExecute(object sender, bool change)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// CommandManager is requeried on every stack change so Undo and Redo enable correctly even
        /// when nothing was restored. When a change was restored, the screen it touched is either
        /// repainted or selected.
        /// </summary>
        void UndoServiceOnChanged(object sender, A.UndoStackChangedEventArgs args)
        {
            CommandManager.InvalidateRequerySuggested();

            var change = args.LastRestoredChange;
            if (change == null) return;

            var screenToBeRepainted = GetScreenToBeRepainted(change);

            if (screenToBeRepainted == null) return;

            // A restored plain change whose target is a screen only needs a repaint. A checkpoint,
            // or a change on an annotation, goes on to selecting the affected screen.
            if (!(change is A.Checkpoint))
            {
                if (((A.Change)change).TargetObject is ScreenViewModel)
                {
                    screenToBeRepainted.NotifyScreenChange();
                    return; // nothing to do, just repaint screen.
                }
            }

            // change selected screen.
            if (CurrentDocument.Screens.Contains(screenToBeRepainted))
            {
                // If the affected screen is already selected, a repaint is enough and the
                // selection stays as it is.
                var selectedScreen = CurrentDocument.GetSelectedScreen();

                if (selectedScreen != null && selectedScreen == screenToBeRepainted)
                {
                    selectedScreen.NotifyScreenChange();
                    return;
                }

                // All screens are deselected first, and only then is the affected one marked and
                // selected, so just one screen ends up selected.
                CurrentDocument.FilterActiveScreensAll(false);
                screenToBeRepainted.IsSelected = true;
                CurrentDocument.SelectScreen(screenToBeRepainted);
            }
            else
            {
                // Used when the affected screen is no longer in the document's Screens, so a
                // screen that exists is selected instead.
                CurrentDocument.SelectFirstActiveScreen(); // fallback
            }

        }

        #endregion

        /// <summary>
        /// Resolution order: for an A.Checkpoint, the change returned by its Peek is examined
        /// recursively. Otherwise the target annotation's Parent, then the target screen itself,
        /// then the Parent of an annotation held in Value is used. Anything else yields null, and
        /// the caller stops.
        /// </summary>
        private ScreenViewModel GetScreenToBeRepainted(A.IChange change)
        {
            if (change is A.Checkpoint)
            {
                return GetScreenToBeRepainted(((A.Checkpoint)change).Peek());
            }

            // Any IChange that is not an A.Checkpoint is cast to A.Change, so a different
            // implementation would raise InvalidCastException here.
            var actualChange = (A.Change)change;

            if (actualChange.TargetObject is AnnotationViewModel)
            {
                return ((AnnotationViewModel)actualChange.TargetObject).Parent;
            }

            if (actualChange.TargetObject is ScreenViewModel)
            {
                return (ScreenViewModel)actualChange.TargetObject;
            }

            if (actualChange.Value is AnnotationViewModel)
            {
                return ((AnnotationViewModel)actualChange.Value).Parent;
            }

            return null;
        }

        /// <summary>
        /// Runs only when the stack reports an available undo. Steps are renumbered afterwards
        /// because the undone change may have added, removed or reordered screens or steps.
        /// Exceptions are shown through OnError rather than propagated.
        /// </summary>
        public void Undo()
        {
            try
            {
                if (App.Global.Undo.DoesUndo)
                {
                    App.Global.Undo.Undo();
                    CurrentDocument.RenumberTreeSteps();
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Mirrors Undo: renumbers after a successful redo and reports failures through OnError.
        /// </summary>
        public void Redo()
        {
            try
            {
                if (App.Global.Undo.DoesRedo)
                {
                    App.Global.Undo.Redo();
                    CurrentDocument.RenumberTreeSteps();
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Opens the connection dialog in Add mode with the existing connections. On confirmation,
        /// the new connection becomes the only default, the list is rebuilt sorted, and it is
        /// written back to the settings and saved.
        /// </summary>
        private void NewConnection()
        {
            var model = _viewModelFactory.Resolve<PublisherConnectionViewModel>();

            // A copy of the current list is handed to the dialog, so the dialog cannot change
            // PublisherConnections directly.
            model.CurrentPublisherConnections = PublisherConnections.ToList();
            model.EditMode = EditMode.Add;

            if (WindowUtils.ShowDialog(model) == true)
            {
                var item = new PublisherConnectionSettingViewModel
                {
                    PublisherName = model.SelectedPublisherInfo.DisplayName,
                    ConnectionName = model.ConnectionName,
                    Url = model.Url,
                    SmallIconUri = model.SelectedPublisherInfo.SmallIconUri,
                    UserName = model.UserName,
                    Password = model.Password
                };

                var tem = PublisherConnections.ToList();

                // Every existing default is cleared before the new item is marked default, so
                // exactly one default remains. For example, if "Main" was default, adding "Backup"
                // leaves only "Backup" default.
                tem.Where((a) => a.IsDefault == true).Each((b) => b.IsDefault = false);
                item.IsDefault = true;
                tem.Add(item);

                // Sorted by publisher name, then connection name. For example, connections (B, x),
                // (A, z), (A, y) come out as (A, y), (A, z), (B, x).
                PublisherConnections = new ObservableCollection<PublisherConnectionSettingViewModel>(tem.OrderBy(a => a.PublisherName).ThenBy(a => a.ConnectionName).ToList());

                // The setter does not notify, so the change is raised here for the bound list.
                NotifyOfPropertyChange(() => PublisherConnections);

                // Settings keep models, not view models, so each entry is converted with GetModel
                // before the settings service saves.
                Settings.PublisherConnections = PublisherConnections.Select(a => a.GetModel()).ToList();

                App.Global.SettingService.Save();
            }
        }
        #endregion

        #region Toolbox

        public void SelectDrawingTool(string toolName)
        {
            // The tool name string comes from the view and is converted with the ToEnum extension.
            SelectedDrawingTool = toolName.ToEnum<DrawingTool>();
        }

        public DrawingTool SelectedDrawingTool
        {
            get { return _drawingTool; }
            set
            {
                _drawingTool = value;
                NotifyOfPropertyChange(() => SelectedDrawingTool);
            }
        }
        #endregion

        #region Doc loading - Open and new

        public IEnumerable<IResult> GetOpenCapturedSessionCoroutine(string outputPath, int lastScreensKept)
        {
            // With ShowTimestamp on, the capture load is asked for CaptureAction.Record; otherwise
            // it passes null. Only screens from lastScreensKept onward in outputPath are loaded.
            return GetOpenCoroutine(() => _capturingService.LoadFromPointOnward(outputPath, lastScreensKept, Settings.ShowTimestamp ? CaptureAction.Record : (CaptureAction?)null));
        }

        public IEnumerable<IResult> GetAppendCapturedSessionCoroutine(string outputPath, int lastScreensKept)
        {
            // Same loading as the open variant, but the result is merged into the current document
            // through GetAppendCoroutine.
            return GetAppendCoroutine(() => _capturingService.LoadFromPointOnward(outputPath, lastScreensKept, Settings.ShowTimestamp ? CaptureAction.Record : (CaptureAction?)null));
        }

        public IEnumerable<IResult> GetOpenFileCoroutine(string filePath)
        {
            return GetOpenCoroutine(() => DocumentService.Open(filePath));
        }

        /// <summary>
        /// Takes a view model that is already built, so there is no model mapping and no
        /// FileFormatException wrapping. The wait cursor is shown and reset only when showProgress
        /// is true.
        /// </summary>
        public IEnumerable<IResult> GetOpenDocumentCoroutine(DocumentViewModel document, bool showProgress = true)
        {
            if (showProgress)
            {
                yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageLoadingTitle);
            }

            var result = new ActionResult(context =>
            {
                // Assigning CurrentDocument triggers the setter's reset of the history, the title
                // and the undo stack before the settings' environment info is merged in.
                CurrentDocument = document;
                CurrentDocument.Environment.Merge(Settings.EnvironmentInfo);
                return null;
            }, false);

            // On success the window is shown if it has no view yet. The document is then flagged
            // modified only when it has no saved path, and the title box is focused so the user
            // can name it.
            result.Completed += (sender, e) =>
            {
                if (e.Error == null)
                {
                    if (!IsViewAttached)
                    {
                        WindowUtils.ShowWindow(this);
                    }

                    // A fresh capture with no saved path counts as modified, so Save is enabled
                    // and closing prompts. A document opened from disk starts unmodified.
                    _eventAggregationService.Changed = string.IsNullOrWhiteSpace(CurrentDocument.FullPathOfSavedLocation);

                    if (IsViewAttached)
                    {
                        ((System.Windows.Controls.TextBox)View.FindName("TitleTextBox")).Focus();
                    }
                }

                if (showProgress)
                {
                    WindowUtils.ResetMouseCursorToDefault(View);
                }
            };

            yield return result;
        }

        public IEnumerable<IResult> GetAppendDocumentCoroutine(DocumentViewModel document, bool showProgress = true)
        {
            // Because this is an iterator, Show and ActivateWindow run when the executor starts
            // enumerating, not when the method is called. Show needs an attached view.
            Show();
            ActivateWindow();

            if (showProgress)
            {
                yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageLoadingTitle);
            }

            var result = new ActionResult(context =>
            {
                AppendDocument(document);
                return null;
            }, false);

            result.Completed += (sender, e) =>
            {
                // Any failure except the unsupported-version exception is rewrapped with the
                // invalid-file message, keeping the original as the inner exception.
                if (e.Error != null && !(e.Error is A.UnsupportedDocumentVersionException))
                {
                    e.Error = new FileFormatException(Resources.InvalidApiActiontrace4DoawtFile, e.Error);
                }

                if (showProgress)
                {
                    WindowUtils.ResetMouseCursorToDefault(View);
                }
            };

            yield return result;
        }

        /// <summary>
        /// Loading runs in two steps. The first builds the Document model and wraps any failure
        /// other than A.UnsupportedDocumentVersionException in a FileFormatException carrying the invalid-file
        /// message. The second maps the model to a view model and makes it current.
        /// </summary>
        private IEnumerable<IResult> GetOpenCoroutine(Func<Document> createDocument)
        {
            // The wait cursor is yielded before the document is built, so it is visible while the
            // file or capture loads.
            yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageLoadingTitle);

            // The built Document becomes this result's Output, which the second step reads back
            // after the result completes.
            var surrounder = new ActionResult(ctx => createDocument(), true);
            surrounder.Completed += (s, args) =>
            {
                if (args.Error != null && !(args.Error is A.UnsupportedDocumentVersionException))
                {
                    args.Error = new FileFormatException(Resources.InvalidApiActiontrace4DoawtFile, args.Error);
                }
            };
            yield return surrounder;

            // Mapping and assignment happen in a separate step, which runs only when the build
            // step produced a document.
            var result = new ActionResult(action =>
            {
                var document = (Document)surrounder.Output;
                CurrentDocument = DocumentModelMapper.ToViewModel(document);
                CurrentDocument.Environment.Merge(Settings.EnvironmentInfo);

                return null;
            }, false);
            // OnLoadCompleted shows the window, sets the modified flag and resets the cursor.
            result.Completed += OnLoadCompleted;
            yield return result;
        }

        /// <summary>
        /// Same two-step load as GetOpenCoroutine, but the mapped document is appended to the
        /// current one. The cursor is reset whether or not the append failed.
        /// </summary>
        private IEnumerable<IResult> GetAppendCoroutine(Func<Document> createDocument)
        {
            Show();
            ActivateWindow();

            yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageLoadingTitle);

            var surrounder = new ActionResult(ctx => createDocument(), true);
            surrounder.Completed += (s, args) =>
            {
                if (args.Error != null && !(args.Error is A.UnsupportedDocumentVersionException))
                {
                    args.Error = new FileFormatException(Resources.InvalidApiActiontrace4DoawtFile, args.Error);
                }
            };
            yield return surrounder;

            var result = new ActionResult(action =>
            {
                var document = (Document)surrounder.Output;
                var documentToBeMerged = DocumentModelMapper.ToViewModel(document);
                AppendDocument(documentToBeMerged);
                return null;
            }, false);
            result.Completed += (s, args) => WindowUtils.ResetMouseCursorToDefault(View);
            yield return result;
        }

        /// <summary>
        /// On success it shows the window if needed, marks unsaved documents as modified and
        /// focuses the title box. The wait cursor is reset on both success and failure.
        /// </summary>
        private void OnLoadCompleted(object sender, ResultCompletionEventArgs args)
        {
            if (args.Error == null)
            {
                if (!IsViewAttached)
                {
                    WindowUtils.ShowWindow(this);
                }

                _eventAggregationService.Changed = string.IsNullOrWhiteSpace(CurrentDocument.FullPathOfSavedLocation);

                if (IsViewAttached)
                {
                    ((System.Windows.Controls.TextBox)View.FindName("TitleTextBox")).Focus();
                }
            }

            WindowUtils.ResetMouseCursorToDefault(View);
        }

        /// <summary>
        /// The confirmation view model is resolved from the factory and always released in the
        /// finally block, even if the dialog throws.
        /// </summary>
        public SaveConfirmResult PromptToSaveConfirm()
        {
            ActivateWindow();

            var viewModel = _viewModelFactory.Resolve<SaveConfirmViewModel>();
            try
            {
                viewModel.IsDocumentModified = IsDocumentModified;

                WindowUtils.ShowDialog(viewModel);

                return viewModel.Result;
            }
            finally
            {
                _viewModelFactory.Release(viewModel);
            }
        }

        /// <summary>
        /// An unmodified document yields No without showing anything, so callers treat it as "close
        /// without saving".
        /// </summary>
        public MessageBoxResult PromptToSave()
        {
            if (IsDocumentModified)
            {
                ActivateWindow();
                return WindowUtils.ShowMessage(Resources.ActiontraceWarningDocumentIsNotSaved, null, MessageBoxButton.YesNoCancel, DialogIcon.Warning);
            }

            return MessageBoxResult.No;
        }

        #endregion

        #region Doc saving

        /// <summary>
        /// Stops through a CancelResult when the title is empty or nothing changed. A missing or
        /// deleted save location makes it ask for a path, and a cancelled save dialog also yields a
        /// CancelResult.
        /// </summary>
        public IEnumerable<IResult> GetSaveCoroutine()
        {
            if (!CanDo() || !IsDocumentModified)
            {
                yield return new CancelResult();
            }

            var savingPath = CurrentDocument.FullPathOfSavedLocation;

            // For example, if the saved file was moved away after opening, File.Exists is false
            // and the user is asked for a new path instead of the file being recreated at the old
            // one.
            if (string.IsNullOrEmpty(savingPath) || !File.Exists(savingPath))
            {
                savingPath = AskForSavingPath();
                if (string.IsNullOrEmpty(savingPath))
                {
                    yield return new CancelResult();
                }
            }

            foreach (var result in GetPerformSaveCoroutine(savingPath)) yield return result;
        }

        /// <summary>
        /// A destination with the application's own extension is saved as a document. Any other
        /// extension is exported with the chosen quality, then the single output file or its folder
        /// is opened.
        /// </summary>
        public IEnumerable<IResult> GetSaveAsCoroutine()
        {
            if (CanDo())
            {
                IResult result = null;

                var saveAsDialogResult = PromptSaveAsDialog();
                if (saveAsDialogResult != null)
                {
                    var destinationPath = saveAsDialogResult.FileName;
                    // The dialog returns the quality as a string, which is converted to the
                    // ImageQuality enum.
                    var quality = saveAsDialogResult.ImageQuality.ToEnum<ImageQuality>();

                    if (Path.GetExtension(destinationPath) == Resources.ApplicationDocumentExtension)
                    {
                        foreach (var r in GetPerformSaveCoroutine(destinationPath)) yield return r;
                    }
                    else
                    {
                        yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageSavingTitle);
                        var exporter = CreateExporter(destinationPath, quality);
                        yield return new AsyncResult(exporter);

                        // An export with no output files skips both the usage tracking and the
                        // file opening, and goes straight to hiding the progress.
                        if (exporter.OutputFiles.Length > 0)
                        {
                            var exportFormat = Path.GetExtension(exporter.OutputFiles[0]);
                            // For JPEG the tracked info carries the image count; for example, 4
                            // output files are reported as 4 plus the PNG images suffix.
                            TrackUsage(Resources.ActiontraceMenuAndPublisherActionsFileTypeSelected + Path.GetExtension(exporter.OutputFiles[0]),
                                           exportFormat == Resources.JpgExtension ? exporter.OutputFiles.Length + Resources.ActiontracePngImages : null);

                            // One output file is opened directly. Several files, such as one JPEG
                            // per image, open their common parent folder instead.
                            if (exporter.OutputFiles.Length == 1)
                            {
                                result = new FileOpenerResult(exporter.OutputFiles[0]);
                            }
                            else
                            {
                                var outputFolder = Directory.GetParent(exporter.OutputFiles[0]).FullName;
                                result = new FileOpenerResult(outputFolder);
                            }

                            ((FileOpenerResult)result).Completed += (sender, args) =>
                            {
                                // The cursor reset is marshalled to the UI thread because it
                                // touches the view.
                                Executor.OnUIThread(() => WindowUtils.ResetMouseCursorToDefault(View));
                            };

                            yield return new AsyncResult(result);
                        }

                        // Runs after the export, whether or not any file was opened.
                        yield return WindowUtils.GetHideProgressResult(View);
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// All changes are registered with the undo service inside one ExecuteCheckpoint call, so
        /// they form a single checkpoint. Afterwards the document is flagged modified.
        /// </summary>
        private void AppendDocument(DocumentViewModel document)
        {
            App.Global.Undo.ExecuteCheckpoint(
                () =>
                {
                    // Merge environment info.
                    App.Global.Undo.RegisterChange(CurrentDocument.Environment, () => CurrentDocument.Environment.ApplicationInformations);
                    App.Global.Undo.RegisterChange(CurrentDocument.Environment, () => CurrentDocument.Environment.SystemInformation);
                    App.Global.Undo.RegisterChange(CurrentDocument.Environment.OtherInformation, () => CurrentDocument.Environment.OtherInformation.AdditionalInformation);

                    // The appended document's application list and system information replace the
                    // current ones. The application list is copied into a new Collection rather
                    // than shared.
                    CurrentDocument.Environment.ApplicationInformations =
                        new Collection<ApplicationInformation>(document.Environment.ApplicationInformations);

                    CurrentDocument.Environment.SystemInformation = document.Environment.SystemInformation;

                    var otherInfo = CurrentDocument.Environment.OtherInformation;
                    // Additional information is concatenated with a line break. For example, "A"
                    // followed by "B" becomes "A", a newline, then "B".
                    otherInfo.AdditionalInformation += Environment.NewLine + document.Environment.OtherInformation.AdditionalInformation;

                    // Settings' environment info is merged last, on top of the appended values.
                    CurrentDocument.Environment.Merge(Settings.EnvironmentInfo);

                    // Merge screens.
                    foreach (var documentScreen in document.Screens)
                    {
                        var sourceFilePath = documentScreen.ScreenShotFullPath;
                        // Screenshot files are copied into the current document's unzip folder
                        // under their own file names. A file with the same name there is
                        // overwritten because overwrite is true.
                        var destinationFilePath = Path.Combine(CurrentDocument.UnzipDocumentFolder, documentScreen.ScreenShotFileName);

                        File.Copy(sourceFilePath, destinationFilePath, true);

                        // The add is registered before the screen is inserted, and the screen
                        // object itself is moved over with its Parent repointed.
                        App.Global.Undo.RegisterAdd(CurrentDocument.Screens, documentScreen);

                        CurrentDocument.Screens.Add(documentScreen);

                        documentScreen.Parent = CurrentDocument;
                    }

                    CurrentDocument.RenumberTreeSteps();

                    // IsSelected and IsActive are recorded for every active screen before
                    // FilterActiveScreensAll(false) clears them, so undo can restore the previous
                    // selection.
                    foreach (var screen in CurrentDocument.Screens.Where(s => s.IsActive))
                    {
                        var activeScreen = screen;
                        App.Global.Undo.RegisterChange(activeScreen, () => activeScreen.IsSelected);
                        App.Global.Undo.RegisterChange(activeScreen, () => activeScreen.IsActive);
                    }

                    CurrentDocument.FilterActiveScreensAll(false);

                    // Expects the appended document to have at least one screen. Its first screen
                    // becomes the selected one.
                    App.Global.Undo.RegisterChange(document.Screens[0], () => document.Screens[0].IsActive);
                    App.Global.Undo.RegisterChange(document.Screens[0], () => document.Screens[0].IsSelected);

                    CurrentDocument.SelectScreen(document.Screens[0]);
                });

            // Set outside the checkpoint so Save is enabled after any append.
            _eventAggregationService.Changed = true;
        }

        private void TrackUsage(string userAction, string additionalInfo)
        {
            // Usage is sent on a background thread, and nothing waits for the result or reports
            // its failure.
            Executor.OnBackgroundThread(() => _licensingService.SendUsageInfo(userAction, additionalInfo));
        }

        private SaveAsDialogResult PromptSaveAsDialog()
        {
            // A null result means the user cancelled, which the loop below passes straight to the
            // caller.
            var result = WindowUtils.ShowSaveAsDialog(CurrentDocument.TitleForFileName, Resources.ApplicationExportableFileFilter);
            // Keeps asking until the user cancels, picks a type other than JPEG, or at least one
            // screen is included in output. A JPEG export needs at least one image.
            while (true)
            {
                if (result == null) break;
                if (Path.GetExtension(result.FileName) != Resources.JpgExtension) break;
                if (CurrentDocument.Screens.Count(x => x.IncludeInOutput) != 0) break;

                WindowUtils.ShowWarning(Resources.WarningMessageImageFileMissingTitle);
                result = WindowUtils.ShowSaveAsDialog(CurrentDocument.TitleForFileName, Resources.ApplicationExportableFileFilter);
            }

            return result;
        }

        /// <summary>
        /// Runs on the UI thread. A null or empty path becomes a temp file using the default export
        /// format, and a null quality becomes the default quality. Only the Word, PDF and JPEG
        /// extensions are accepted; any other throws ArgumentException. The watermark is included
        /// exactly when IsFreeVersion is set.
        /// </summary>
        private IExporter CreateExporter(string desiredFilePath = null, ImageQuality? imageQuality = null)
        {
            IExporter result = null;

            Executor.OnUIThread(() =>
            {
                // Defaults are filled in on the UI thread. For example, CreateExporter(null, null)
                // uses the default quality and a new temp path built by GetTempExportFilePath.
                imageQuality = imageQuality ?? App.Global.AppSettings.DefaultImageQuality;
                desiredFilePath = !string.IsNullOrEmpty(desiredFilePath)
                                      ? desiredFilePath
                                      : GetTempExportFilePath();

                var extension = Path.GetExtension(desiredFilePath);
                // The same A.PdfConversionSettings object is passed to all three exporter types.
                // The header, footer and timestamp flags come from the current settings.
                var parameter = new A.PdfConversionSettings
                {
                    Document = CurrentDocument,
                    DestinationFile = desiredFilePath,
                    Dpi = ApplicationService.ApplicationDpi,
                    ImageQuality = imageQuality.Value,
                    IncludeWaterMark = IsFreeVersion,
                    IncludeFooter = Settings.IncludeFooterInOutput,
                    IncludeHeader = Settings.IncludeHeaderInOutput,
                    IncludeTimestamp = Settings.ShowTimestamp
                };

                if (extension == Resources.ExtensionDoc)
                {
                    result = new Services.Implementations.XMLGenerationService(parameter);
                }
                else if (extension == Resources.ExtensionPdf)
                {
                    result = new solreVan.Publishing.Pdf.PdfPublisher(parameter);
                }
                else if (extension == Resources.JpgExtension)
                {
                    result = new ImageExportResult(parameter);
                }
                else
                {
                    throw new ArgumentException(Resources.UnsupportedFileFormat);
                }

                // Prepare runs before returning, so callers only need to execute the exporter.
                result.Prepare();
            });

            return result;
        }

        /// <summary>
        /// Exports to a temp file in the default format, then hands the document title and the
        /// output files to a mail client result. Usage is tracked once the export completes.
        /// </summary>
        public IEnumerable<IResult> GetEmailCoroutine()
        {
            if (CanDo())
            {
                yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageExportingTitle);

                var exporter = CreateExporter(null, null);

                var exportResult = new AsyncResult(exporter);
                exportResult.Completed += (sender, args) =>
                {
                    // A failed or empty export has no file to report; its error goes on to OnError.
                    if (exporter.OutputFiles.Length == 0) return;
                    var extension = Path.GetExtension(exporter.OutputFiles[0]);
                    TrackUsage(Resources.ActiontraceMenuAndPublisherActionsFileTypeSelected + Path.GetExtension(exporter.OutputFiles[0]) + Resources.ActiontraceViaEmail
                              , extension == Resources.JpgExtension
                                    ? exporter.OutputFiles.Length + Resources.ActiontracePngImages
                                    : null);
                };

                yield return exportResult;

                yield return new A.MailClientResult(null, CurrentDocument.Title, exporter.OutputFiles);

                yield return WindowUtils.GetHideProgressResult(View);
            }

        }

        /// <summary>
        /// The save step is created first but yielded after the wait cursor. On success, the saved
        /// path, the window title and the modified flag are updated. On failure they keep their old
        /// values, and the error reaches OnError.
        /// </summary>
        private IEnumerable<IResult> GetPerformSaveCoroutine(string savingPath)
        {
            var result = new ActionResult(action =>
            {
                var document = DocumentModelMapper.ToModel(CurrentDocument);
                DocumentService.Save(document, savingPath);

                return null;
            }, true);

            yield return WindowUtils.WaitCursorResult(View, Resources.WaitingMessageSavingTitle);

            result.Completed += (sender, args) =>
            {
                if (args.Error == null)
                {
                    CurrentDocument.FullPathOfSavedLocation = savingPath;

                    DisplayName = savingPath + Resources.TitleApplicationName;

                    WindowUtils.ResetMouseCursorToDefault(View);

                    // Clearing Changed disables Save until the next edit.
                    _eventAggregationService.Changed = false;
                }
            };

            yield return result;
        }

        /// <summary>
        /// No closes at once and invokes successCallback. Yes closes and invokes it only after the
        /// save coroutine completes. Cancel, or any other result, leaves the editor open and never
        /// calls successCallback.
        /// </summary>
        public void CloseEditor(System.Action successCallback)
        {
            var closeResult = PromptToSave();

            switch (closeResult)
            {
                case MessageBoxResult.No:
                    ForceCloseEditor();
                    successCallback();
                    break;

                case MessageBoxResult.Yes:
                    Executor.Execute(GetSaveCoroutine(), OnError, () =>
                    {
                        ForceCloseEditor();
                        successCallback();
                    });
                    break;
            }
        }

        /// <summary>
        /// ShouldShutdown is set only for the TryClose call, so OnViewClosing returns early without
        /// prompting again. It is reset right after so later closes prompt normally.
        /// </summary>
        public void ForceCloseEditor()
        {
            if (!IsViewAttached) return;

            App.Global.ShouldShutdown = true;
            TryClose();
            App.Global.ShouldShutdown = false;
        }

        /// <summary>
        /// Reports the event aggregation service's Changed flag, which the load, save and append
        /// paths set explicitly.
        /// </summary>
        public bool IsDocumentModified
        {
            get { return _eventAggregationService.Changed; }
        }

        public bool IsViewAttached
        {
            get { return View != null; }
        }

        /// <summary>
        /// A blank or whitespace title blocks saving, exporting, emailing and submitting. It shows
        /// a warning and focuses the title box, which needs an attached view.
        /// </summary>
        protected bool CanDo()
        {
            if (string.IsNullOrWhiteSpace(CurrentDocument.TitleForFileName))
            {
                WindowUtils.ShowMessage(Resources.WarningFileNameIsEmpty);
                ((System.Windows.Controls.TextBox)View.FindName("TitleTextBox")).Focus();

                return false;
            }

            return true;
        }

        /// <summary>
        /// The cursor is reset first so the error dialog does not appear under a wait cursor. The
        /// exception's message is shown, then logged with the full exception.
        /// </summary>
        public void OnError(Exception exception)
        {
            WindowUtils.ResetMouseCursorToDefault(View);
            var result = WindowUtils.ShowError(exception.Message);

            Logger.Error(exception.Message, exception);
        }

        /// <summary>
        /// A minimized window is restored to Normal before activation. Without a view nothing
        /// happens.
        /// </summary>
        private void ActivateWindow()
        {
            if (!IsViewAttached) return;

            if (View.WindowState == WindowState.Minimized)
            {
                View.WindowState = WindowState.Normal;
            }

            WindowUtils.ActivateWindow(View);

        }

        private string AskForSavingPath()
        {
            // A title with any extension gets the document extension appended; one without is left
            // for AddExtension. For example, "Login.v2" becomes "Login.v2" plus the document
            // extension, while "Login" stays "Login".
            var title = !string.IsNullOrEmpty(Path.GetExtension(CurrentDocument.TitleForFileName))
            ? CurrentDocument.TitleForFileName + Resources.ApplicationDocumentExtension
            : CurrentDocument.TitleForFileName;

            var dialog = _viewModelFactory.Resolve<ISaveFileDialogViewModel>();
            dialog.Filter = Resources.BrarozoExportableFileFilter;
            dialog.FileName = title;
            dialog.InitialDirectory = App.Global.AppSettings.DefaultSaveLocation;
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;

            // Lets the dialog treat a multi-dotted extension as a whole.
            dialog.SupportMultiDottedExtensions = true;

            try
            {
                // The key press hook is removed while the dialog is open and restored in finally,
                // even if the dialog throws.
                App.Global.ControlViewModel.UnhooKeyPressEvent();
                WindowUtils.ShowDialog(dialog);

                // Returns null when the dialog is cancelled or returns an empty name.
                // AskForSavingPath's caller turns that into a CancelResult.
                return dialog.Result == true && !String.IsNullOrEmpty(dialog.FileName) ? dialog.FileName : null;
            }
            finally
            {
                if (dialog != null)
                    _viewModelFactory.Release(dialog);
                App.Global.ControlViewModel.HookKeyPressEvent();
            }
        }

        public IEnumerable<IResult> GetSubmitCoroutine(object param)
        {
            // The registry count is read before the title check, so a registry error aborts the
            // submit even when the title is empty.
            var submissionCount = GetSubmitCountFromRegistry();

            if (CanDo())
            {
                var isActivated = IsActivated();

                // For example, an unactivated copy with a stored count of 3 for today sees the
                // upgrade dialog instead of publishing. With a count of 2, it publishes and then
                // stores 3.
                if (!isActivated && submissionCount >= FailedSubmissonAttemptsBeforeFreeFormUpgradeForm)
                {
                    ExceededSubmissionWarningViewModel modelupgrade = null;
                    try
                    {
                        modelupgrade = _viewModelFactory.Resolve<ExceededSubmissionWarningViewModel>();

                        // If the license is activated from this dialog, IsFreeVersion is
                        // recomputed through LicenseOnLicenseActivated. The submit itself is not
                        // retried.
                        modelupgrade.OnLicenseActivated += LicenseOnLicenseActivated;

                        WindowUtils.ShowDialog(modelupgrade);
                    }
                    finally
                    {
                        if (modelupgrade != null)
                            _viewModelFactory.Release(modelupgrade);
                    }
                }
                else
                {
                    var publisherToSubmit = param as PublisherConnectionSettingViewModel;
                    // Without a chosen connection, or with no saved connections, the default
                    // connection is used. Otherwise the saved connection with the same
                    // ConnectionName is used. SingleOrDefault throws InvalidOperationException if
                    // two share that name.
                    var publisherConnectionSetting = publisherToSubmit == null || App.Global.AppSettings.PublisherConnections == null
                                                         ? App.Global.AppSettings.DefaultPublisherConnection
                                                         : App.Global.AppSettings.PublisherConnections.
                                                                                   SingleOrDefault(p => p.ConnectionName == publisherToSubmit.ConnectionName);
                    var publisher = publisherConnectionSetting != null
                                              ? _publishingPluginHost[publisherConnectionSetting.PublisherName]
                                              : null;

                    // A missing connection, an unknown publisher or an empty URL offers to create
                    // a connection instead of submitting.
                    if (publisherConnectionSetting == null || publisher == null || string.IsNullOrWhiteSpace(publisherConnectionSetting.Url))
                    {
                        var result = WindowUtils.ShowMessage(Resources.WarningPublisherConnectionNotConfigured, Resources.ApplicationName, MessageBoxButton.YesNo, DialogIcon.Question);

                        if (result == MessageBoxResult.Yes)
                        {
                            NewConnection();
                        }
                    }
                    else
                    {
                        // The publisher gets the view as its context and, only when Dropbox
                        // settings are complete, a Dropbox adapter.
                        publisher.Context = new PublishingContext(View, TryCreateDropboxAdapter());

                        // Attachments are produced on demand through the delegate from
                        // CreateExportAttachmentsFunc, so the publisher decides the path, format
                        // and quality.
                        var submitCommand = new PublishSaveAsFileTask(
                            publisher,
                            publisherConnectionSetting.GetPublisherSettings(),
                            publisherConnectionSetting.ConnectionName,
                            CurrentDocument,
                            CreateExportAttachmentsFunc());

                        var submitResult = new AsyncResult(submitCommand);
                        submitResult.Completed += (sender, args) =>
                        {
                            // Only an error-free submission that returned a value is tracked and
                            // counted. The count grows only for unactivated copies.
                            if (args.Error == null && submitCommand.Value != null)
                            {
                                TrackUsage(Resources.ActiontraceSubmittedTo + publisher.GetMetadata().DisplayName,
                                           Resources.ActiontraceUrl + publisherConnectionSetting.Url);

                                if (!isActivated)
                                {
                                    StoreSubmitCountToRegistry(submissionCount + 1);
                                }

                                var publishingResult = submitCommand.Value;
                                var message = Resources.SubmitSuccessMessage;

                                // The record ID and URL are appended with the format that matches
                                // whichever of them are present. With both null, only the base
                                // success message is shown.
                                if (publishingResult.RecordId != null && publishingResult.RecordUrl != null)
                                {
                                    message += string.Format(Resources.SubmitSuccessRecordIdAndUrlFormat, publishingResult.RecordId, publishingResult.RecordUrl);
                                }
                                else if (publishingResult.RecordId == null && publishingResult.RecordUrl != null)
                                {
                                    message += string.Format(Resources.SubmitSuccessRecordUrlFormat, publishingResult.RecordUrl);
                                }
                                else if (publishingResult.RecordUrl == null && publishingResult.RecordId != null)
                                {
                                    message += string.Format(Resources.SubmitSuccessRecordIdFormat, publishingResult.RecordId);
                                }

                                WindowUtils.ShowMessage(View, message);
                                WindowUtils.ActivateWindow(View);
                            }

                            // The cursor is reset whether or not the submission succeeded.
                            WindowUtils.ResetMouseCursorToDefault(View);
                        };

                        yield return submitResult;
                    }
                }
            }

        }

        private void LicenseOnLicenseActivated(object sender, EventArgs e)
        {
            // The license is read on the calling thread, and only the property update is
            // marshalled to the UI thread.
            var licenseSpecification = _licensingService.GetCurrentLicense();

            Executor.OnUIThread(() =>
            {
                // A missing license or one equal to global::A.JF.C counts as the free version.
                IsFreeVersion = licenseSpecification == null || licenseSpecification.License == global::A.JF.C;
            });
        }

        private A.DropboxAdapter TryCreateDropboxAdapter()
        {
            // All four Dropbox settings checked by IsDropboxConnected must be non-empty, or no
            // adapter is created.
            if (!IsDropboxConnected) return null;

            return new A.DropboxAdapter(DropboxUtils.AppKey, DropboxUtils.AppSecret, Settings.DropboxAccessSecret, Settings.DropboxAccessToken);
        }

        private bool IsDropboxConnected
        {
            get
            {
                return !string.IsNullOrEmpty(Settings.DropboxUserId)
                   && !string.IsNullOrEmpty(Settings.DropboxEmail)
                   && !string.IsNullOrEmpty(Settings.DropboxAccessToken)
                   && !string.IsNullOrEmpty(Settings.EncryptedDropboxAccessSecret);
            }
        }

        private AttachmentFunc CreateExportAttachmentsFunc()
        {
            return new AttachmentFunc(ExportAttachments);
        }

        /// <summary>
        /// A path without an extension is treated as a folder, and the file name is the title plus
        /// the extension of the requested format. For example, with parameter "C:\out", format Pdf
        /// and title "Login", the file becomes "C:\out\Login.pdf". A null parameter uses a temp
        /// file path.
        /// </summary>
        private string[] ExportAttachments(string parameter, AttachmentFormat? format, AttachmentImageQuality? quality)
        {
            var filePath = parameter ?? GetTempExportFilePath();

            if (string.IsNullOrWhiteSpace(Path.GetExtension(filePath)))
            {
                // With no format given, the default export format from the settings decides the
                // extension.
                var exportFormat = format.HasValue ? ToExportFormat(format.Value) : App.Global.AppSettings.DefaultExportFormat;

                string extension;
                switch (exportFormat)
                {
                    case ExportFormat.Pdf: extension = Resources.ExtensionPdf; break;
                    case ExportFormat.Word2007: extension = Resources.ExtensionDoc; break;
                    // Jpg, which AttachmentFormat.Image maps to, falls through here and is
                    // exported with the JPEG extension, as ExportResult writes JPEG.
                    default: extension = Resources.JpgExtension; break;
                }

                filePath = Path.Combine(filePath, CurrentDocument.TitleForFileName + extension);
            }

            // A JPEG export with no included screen shows a warning and returns an empty array
            // without exporting.
            if (Path.GetExtension(filePath) == Resources.JpgExtension && CurrentDocument.Screens.Count(x => x.IncludeInOutput) == 0)
            {
                Executor.OnUIThread(ShowMissingImageWarning);
                return new string[0];
            }

            // With a null parameter, the path computed above is not passed on. CreateExporter
            // builds its own temp path and uses the default quality, ignoring the quality
            // argument.
            var exporter = parameter == null
                ? CreateExporter(null, null)
                : CreateExporter(filePath, quality.HasValue ? ToImageQuality(quality.Value) : App.Global.AppSettings.DefaultImageQuality);

            // Export errors are shown by OnAttachmentExportCompleted. OutputFiles is read right
            // after Execute returns.
            exporter.Completed += OnAttachmentExportCompleted;
            exporter.Execute(null);

            return exporter.OutputFiles;
        }

        private static void ShowMissingImageWarning()
        {
            // Any override cursor is cleared while the warning is shown, then restored after the
            // dialog closes.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            var result = WindowUtils.ShowWarning(Resources.WarningMessageImageFileMissingTitle);
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Only failures are handled. The cursor is reset and the error message shown on the UI
        /// thread.
        /// </summary>
        private static void OnAttachmentExportCompleted(object sender, ResultCompletionEventArgs args)
        {
            if (args.Error != null)
            {
                Executor.OnUIThread(() =>
                {
                    WindowUtils.ResetMouseCursorToDefault(null);
                    var result = WindowUtils.ShowError(args.Error.Message);
                });
            }
        }

        /// <summary>
        /// Maps publisher attachment formats to export formats. An unlisted value falls back to
        /// Pdf.
        /// </summary>
        private ExportFormat ToExportFormat(AttachmentFormat format)
        {
            switch (format)
            {
                case AttachmentFormat.Image: return ExportFormat.Jpg;
                case AttachmentFormat.Document: return ExportFormat.Word2007;
                case AttachmentFormat.Pdf: return ExportFormat.Pdf;
                default: return ExportFormat.Pdf;
            }
        }

        /// <summary>
        /// An unlisted quality value falls back to Medium.
        /// </summary>
        private ImageQuality ToImageQuality(AttachmentImageQuality quality)
        {
            switch (quality)
            {
                case AttachmentImageQuality.Low: return ImageQuality.Low;
                case AttachmentImageQuality.Medium: return ImageQuality.Medium;
                case AttachmentImageQuality.High: return ImageQuality.High;
                default: return ImageQuality.Medium;
            }
        }

        /// <summary>
        /// Each call creates a new temp folder. Jpg maps to the JPEG extension, Pdf to the PDF
        /// extension, and anything else to the Word extension; for example, title "Login" with Pdf
        /// gives "&lt;new temp folder&gt;\Login.pdf".
        /// </summary>
        private string GetTempExportFilePath()
        {
            var format = App.Global.AppSettings.DefaultExportFormat;
            var title = CurrentDocument.TitleForFileName;

            var extension = App.Global.AppSettings.DefaultExportFormat == ExportFormat.Jpg
                ? Resources.JpgExtension
                : (App.Global.AppSettings.DefaultExportFormat == ExportFormat.Pdf
                    ? Resources.ExtensionPdf
                    : Resources.ExtensionDoc);

            var fileName = title + extension;

            // AppUtils.CreateTempFolder is called on every invocation, so repeated exports never
            // share a folder.
            return Path.Combine(AppUtils.CreateTempFolder(), fileName);
        }

        private bool IsActivated()
        {
            var licenseSpecification = _licensingService.GetCurrentLicense();

            // Only a license equal to global::A.JF.B counts as activated, and a missing license
            // counts as not activated.
            return licenseSpecification != null && licenseSpecification.License == global::A.JF.B;
        }

        /// <summary>
        /// Returns today's stored submission count. It gives 0 when the key or value is missing,
        /// parsing fails, or the stored date is not today, so the limit effectively resets each
        /// day. It throws with the try-again message when decryption fails, the data has two
        /// characters or fewer, or the binary date cannot be converted.
        /// </summary>
        private int GetSubmitCountFromRegistry()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(Resources.QZenoSubmitCountKey, RegistryKeyPermissionCheck.ReadSubTree);
                if (null != key)
                {
                    var value = key.GetValue(Resources.QZenoSubmitCountValue, string.Empty) as string;

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        string data;
                        try
                        {
                            data = EncryptionUtils.Decrypt(value);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message, e);
                            throw new Exception(Resources.RegistryErrorTryAgain);
                        }

                        // The decrypted text is read as two characters of count followed by a
                        // binary DateTime. For example, "03" followed by the binary form of a time
                        // earlier today returns 3, while the same count dated yesterday returns 0.
                        if (data.Length > 2)
                        {
                            int submitCount;
                            if (Int32.TryParse(data.Substring(0, 2), out submitCount))
                            {
                                long binaryDate;
                                if (Int64.TryParse(data.Substring(2), out binaryDate))
                                {
                                    try
                                    {
                                        var date = DateTime.FromBinary(binaryDate);

                                        if (date.Date == DateTime.Now.Date)
                                            return submitCount;
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error(e.Message, e);
                                        throw new Exception(Resources.RegistryErrorTryAgain);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(Resources.RegistryErrorTryAgain);
                        }
                    }
                }
            }
            finally
            {
                // The key is closed in finally, including when one of the throws above is taken.
                if (key != null)
                    key.Close();
            }

            return 0;
        }

        private void StoreSubmitCountToRegistry(int count)
        {
            RegistryKey key = null;
            try
            {
                // The key is opened writable, or created if it does not exist. The value is
                // replaced, not merged, with the new count and the current time.
                key = Registry.CurrentUser.OpenSubKey(Resources.QZenoSubmitCountKey, true) ??
                      Registry.CurrentUser.CreateSubKey(Resources.QZenoSubmitCountKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                var data = string.Format(Resources.SubmitCountValueFormat, count, DateTime.Now.ToBinary());

                // The count and time are encrypted before writing, matching the Decrypt call in
                // GetSubmitCountFromRegistry.
                var value = EncryptionUtils.Encrypt(data);

                key.SetValue(Resources.QZenoSubmitCountValue, value, RegistryValueKind.String);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        protected override void OnViewClosed(object sender, EventArgs e)
        {
            // Undo is cleared and the handler detached before ViewClosed is raised, so listeners
            // see a window with no undo state.
            App.Global.Undo.Clear();

            App.Global.Undo.UndoStackChanged -= UndoServiceOnChanged;

            AppRecentManager.Unregister();

            ViewClosed(this, EventArgs.Empty);

            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// A shutdown flag or a disabled view decides the close without prompting; the disabled
        /// view cancels it. An unmodified document closes. Otherwise the close is cancelled first,
        /// then the prompt decides: No re-allows it, and Yes keeps it cancelled while a save runs
        /// and ForceCloseEditor closes afterwards. Cancel keeps the window open.
        /// </summary>
        protected override void OnViewClosing(object sender, CancelEventArgs e)
        {
            if (App.Global.ShouldShutdown) return;

            if (!View.IsEnabled)
            {
                e.Cancel = true;
                return;
            }

            if (!IsDocumentModified) return;

            e.Cancel = true;

            var closeResult = PromptToSave();

            switch (closeResult)
            {
                case MessageBoxResult.No:
                    e.Cancel = false;
                    break;
                case MessageBoxResult.Yes:
                    // After a successful save, ForceCloseEditor sets ShouldShutdown, so the second
                    // close request passes the first check instead of prompting again.
                    Executor.Execute(GetSaveCoroutine(), OnError, ForceCloseEditor);
                    break;
            }

            base.OnViewClosing(sender, e);
        }

        public void AdsLink()
        {
            if (Ads != null && !string.IsNullOrEmpty(Ads.Link))
            {
                // The ad link is URL-encoded before being placed into AdUrlFormat.
                WindowUtils.ShowOnBrowser(string.Format(AdUrlFormat, HttpUtility.UrlEncode(Ads.Link)));
            }
        }

        public void Recommend()
        {
            WindowUtils.ShowOnBrowser(RecommendUrl);
        }

        public void UpgradeToPro()
        {
            // Only an explicit true result clears IsFreeVersion. A cancelled or failed activation
            // leaves it unchanged.
            var result = App.Global.LicensingAgent.ShowActivation(true, View);

            if (result != null && result.Value)
            {
                IsFreeVersion = false;
            }
        }

        private void ShowHelp()
        {
            WindowUtils.ShowOnBrowser(OnlineUrl.WebsiteHomePage);
        }

        /// <summary>
        /// A null parameter opens the full settings dialog. A setting item opens import or export
        /// by its Name, and any other name does nothing.
        /// </summary>
        private void ShowSettings(object param)
        {
            if (param == null)
            {
                ShowSettings();
                return;
            }

            var setting = (SettingItemViewModel)param;
            var name = setting.Name;

            if (name == Resources.ImportName)
            {
                // An empty path lets the import form choose the file itself.
                ShowImportSettings("");
            }
            else if (name == Resources.ExportName)
            {
                ShowExportSettings();
            }
        }

        public void ShowSettings()
        {
            // When the dialog is confirmed, the numbering settings and publisher connections are
            // reapplied. Activation status is reloaded whatever the dialog result, since the
            // license may have changed inside it.
            var result = App.Global.ShowSettings(0, global::A.SettingsSections.All);

            if (result.HasValue && result.Value)
            {
                CurrentDocument.TraceStepNumbering = Settings.TraceStepRestartAtOne
                                                         ? TraceStepNumbering.StartAtOne
                                                         : TraceStepNumbering.StartAtTwo;

                CurrentDocument.IncludeTraceStepsInTrackers = Settings.IncludeTraceStepsInTrackers;

                LoadPublisherConnections();
            }

            LoadActivationStatus();
        }

        #region Settings

        public void ShowImportSettings(string filePath = "")
        {
            if (App.Global.ControlViewModel.ShowImportSettingsForm(filePath))
            {
                // After a successful import, the imported environment info is merged into the
                // current document and the connection list is rebuilt.
                CurrentDocument.Environment.Merge(Settings.EnvironmentInfo);

                LoadPublisherConnections();
            }
        }

        private void ShowExportSettings()
        {
            var viewModel = App.Global.ViewModelFactory.Resolve<ExportSettingsViewModel>();
            var result = WindowUtils.ShowDialog(viewModel);
            if (result == true)
            {
                // Exported settings take effect only after a restart, which the message tells the
                // user.
                WindowUtils.ShowMessage(View, Resources.ImportSettingsMessageChangeNeedToRestartToBeActive);
            }
        }

        public void DisplayEnvironmentInformation()
        {
            var viewModel = _viewModelFactory.Resolve<EnvironmentInformationEditViewModel>();
            // The dialog edits the document's Environment object directly. Its result is ignored,
            // and the view model is released afterwards.
            viewModel.EnvironmentInfo = CurrentDocument.Environment;

            var result = WindowUtils.ShowDialog(viewModel);

            _viewModelFactory.Release(viewModel);
        }

        #endregion

        #region Toolbox
        public Infrastructure.AppSettings Settings
        {
            // Reads App.Global.AppSettings on every access, so a replaced settings object is
            // picked up immediately.
            get { return App.Global.AppSettings; }
        }

        private ObservableCollection<PublisherConnectionSettingViewModel> _publisherConnections;
        /// <summary>
        /// The setter raises no notification. NewConnection and LoadPublisherConnections raise it
        /// after assigning.
        /// </summary>
        public ObservableCollection<PublisherConnectionSettingViewModel> PublisherConnections
        {
            get
            {
                return _publisherConnections;
            }
            set
            {
                _publisherConnections = value;
            }
        }

  
       /// <summary>
       /// Hide and Show act on the view, so both need it to be attached.
       /// </summary>
       public void Hide()
       {
           View.Hide();
       }

       public void Show()
       {
           View.Show();
       }

        private void LoadPublisherConnections()
        {
            // Builds the connection view models from the saved connections and the host's
            // publishers, then replaces the whole collection and notifies.
            PublisherConnections = new ObservableCollection<PublisherConnectionSettingViewModel>(SettingsViewModelUtils.BuildPublisherConnectionSettingViewModels(Settings.PublisherConnections, _publishingPluginHost.Publishers));
            NotifyOfPropertyChange(() => PublisherConnections);
        }
        #endregion
    }
}
