namespace Brarozo.Shell.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using Brarozo.Shell.Infrastructure.CaliburnExtensions;
    using Brarozo.Shell.Infrastructure.Dialogs;
    using Brarozo.Shell.Infrastructure.Utilities;
    using Brarozo.Shell.Models;
    using Brarozo.Shell.Services.Dropbox;
    using Brarozo.Shell.Properties;
    using Brarozo.Shell.Views;
    using Newtonsoft.Json;
    using solreVan.Core.Coroutine;
    using solreVan.Core.Utilities;
    using log4net;
    using System.Collections.ObjectModel;
    using solreVan.Publishing.Contracts;
    using Caliburn.PresentationFramework.Filters;
    using DropNet.Exceptions;
    using DropboxException = DropNet.Exceptions.DropboxException;

    /// <summary>
    /// The view model for the view setting application level configurations.
    /// </summary>
    [A.ChangeTracking(RequireExplicitMarking = true, IncludeBaseProperties = false)]
    [Rescue("OnError")]
    internal class SettingsViewModel : BaseWindowViewModel<SettingsView>
    {
        #region Fields

        /// <summary>
        /// The change tracking service that is surrounding over the app level settings.
        /// </summary>
        private readonly A.ChangeTrackingService _changeTrackingService;

        /// <summary>
        /// The view model factory.
        /// </summary>
        private readonly Brarozo.Shell.Infrastructure.CaliburnExtensions.IViewModelFactory _viewModelFactory;

        /// <summary>
        /// The publishing plugin host.
        /// </summary>
        private readonly A.IPublishingPluginHost _publishingPluginHost;

        /// <summary>
        /// The dropbox service.
        /// </summary>
        private readonly IDropboxHelper _dropboxService;

        /// <summary>
        /// The licensing service.
        /// </summary>
        private readonly Services.Licensing.ILicensingService _licensingService;

        /// <summary>
        /// The license information.
        /// </summary>
        private A.AccountLicense _licenseInfo;

        /// <summary>
        /// Whether the background Dropbox connection polling should stop.
        /// </summary>
        private volatile bool _cancelDropboxConnection;

        #endregion

        #region Event Fields

        /// <summary>
        /// The on license activated event.
        /// </summary>
        private EventHandler _licenseActivated = delegate { };

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the SettingsViewModel class.
        /// </summary>
        /// <param name="changeTrackingService">
        /// The change tracking service.
        /// </param>
        /// <param name="viewModelFactory">
        /// The view model factory.
        /// </param>
        /// <param name="publishingPluginHost">
        /// The publishing plugin host.
        /// </param>
        /// <param name="dropboxService">
        /// The dropbox Service.
        /// </param>
        /// <param name="licensingService">
        /// The licensing Service.
        /// </param>
        public SettingsViewModel(A.ChangeTrackingService changeTrackingService,
            Brarozo.Shell.Infrastructure.CaliburnExtensions.IViewModelFactory viewModelFactory,
            A.IPublishingPluginHost publishingPluginHost,
            IDropboxHelper dropboxService,
            Services.Licensing.ILicensingService licensingService)
        {
            A.ChangeHandler serviceChangedHandler = null;
            DisplayName = global::A.DM.A(26820);
            
            _viewModelFactory = viewModelFactory;
            _publishingPluginHost = publishingPluginHost;
            _changeTrackingService = changeTrackingService;
            _dropboxService = dropboxService;
            _licensingService = licensingService;
            // Runs in the constructor and reads App.Global.AppSettings, so the global settings
            // must already exist when this view model is built. Hot keys and proxy settings are
            // loaded later, in OnInitialize.
            LoadPublishersInfo();

            // Change tracking
            A.ChangeTrackingService trackingService = _changeTrackingService;
            if (serviceChangedHandler == null) {
                serviceChangedHandler = delegate(object sender, Boolean change) {
                    NotifyOfPropertyChange(() => CanSave);
                };
            }
            // Any change reported by the tracking service re-raises CanSave, so the Save button
            // follows the edits.
            trackingService.ChangeDetected += serviceChangedHandler;
            // The handler is attached before this call, so a change event raised while it runs
            // still reaches CanSave.
            changeTrackingService.Track(this);
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Events

        /// <summary>
        /// The on license activated.
        /// </summary>
        public event EventHandler OnLicenseActivated
        {
            // Lock-free subscription. The new list is built from a snapshot of the field and
            // swapped in only if the field still holds that snapshot, so two threads subscribing
            // at once cannot overwrite each other's handler.
            add
            {
                EventHandler eventHandler = _licenseActivated;
                EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    var eventHandler3 =
                        (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref _licenseActivated,
                        eventHandler3,
                        eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            // Same compare-and-swap loop as add. Removing a handler that was never subscribed
            // leaves the list unchanged, and the loop still ends after one pass.
            remove
            {
                EventHandler eventHandler = _licenseActivated;
                EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    var eventHandler3 =
                        (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref _licenseActivated,
                        eventHandler3,
                        eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the license information.
        /// </summary>
        public A.AccountLicense LicenseInfo {
            get {
                return _licenseInfo;
            }

            // IsFreeUser and IsProUser are both derived from _licenseInfo, so they are raised here
            // together with LicenseInfo.
            private set {
                _licenseInfo = value;
                NotifyOfPropertyChange(() => LicenseInfo);
                NotifyOfPropertyChange(() => IsFreeUser);
                NotifyOfPropertyChange(() => IsProUser);
            }
        }

        /// <summary>
        /// The finished validating license.
        /// </summary>
        private bool _finishedValidatingLicense;

        /// <summary>
        /// Whether the hot key settings are enabled.
        /// </summary>
        private bool _enableHotkeySetting = true;

        /// <summary>
        /// Whether the defect tracker settings are enabled.
        /// </summary>
        private bool _enableDefectTrackersSetting = true;

        /// <summary>
        /// Whether the proxy settings are enabled.
        /// </summary>
        private bool _enableProxySetting = true;

        /// <summary>
        /// Whether the Dropbox settings are enabled.
        /// </summary>
        private bool _enableDropboxSetting = true;

        /// <summary>
        /// Whether the editor settings are enabled.
        /// </summary>
        private bool _enableEditorSetting = true;

        /// <summary>
        /// Whether the output settings are enabled.
        /// </summary>
        private bool _enableOutputSetting = true;

        /// <summary>
        /// The tab index.
        /// </summary>
        private int _tabIndex;

        /// <summary>
        /// Gets or sets a value indicating whether finished validating license.
        /// </summary>
        public bool FinishedValidatingLicense {
            get {
                return _finishedValidatingLicense;
            }

            set {
                _finishedValidatingLicense = value;
                NotifyOfPropertyChange(() => FinishedValidatingLicense);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is free user.
        /// </summary>
        public bool IsFreeUser
        {
            get
            {
                // With no license info yet, the user counts as free and IsProUser is false. With a
                // license value other than these two, both properties are false.
                return _licenseInfo != null
                    ? _licenseInfo.License == global::A.JF.C
                    : true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is pro user.
        /// </summary>
        public bool IsProUser
        {
            get
            {
                return _licenseInfo != null
                    && _licenseInfo.License == global::A.JF.B;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hot key settings
        /// is enabled.
        /// </summary>
        public bool EnableHotkeySetting
        {
            get
            {
                return _enableHotkeySetting;
            }

            set
            {
                if (_enableHotkeySetting != value) {
                    _enableHotkeySetting = value;
                    NotifyOfPropertyChange(() => EnableHotkeySetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the defect tracker settings
        /// is enabled.
        /// </summary>
        public bool EnableDefectTrackersSetting
        {
            get
            {
                return _enableDefectTrackersSetting;
            }

            set
            {
                if (_enableDefectTrackersSetting != value) {
                    _enableDefectTrackersSetting = value;
                    NotifyOfPropertyChange(() => EnableDefectTrackersSetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the proxy settings
        /// is enabled.
        /// </summary>
        public bool EnableProxySetting
        {
            get
            {
                return _enableProxySetting;
            }

            set
            {
                if (_enableProxySetting != value) {
                    _enableProxySetting = value;
                    NotifyOfPropertyChange(() => EnableProxySetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Dropbox connection
        /// settings is enabled.
        /// </summary>
        public bool EnableDropboxSetting
        {
            get
            {
                return _enableDropboxSetting;
            }

            set
            {
                if (_enableDropboxSetting != value) {
                    _enableDropboxSetting = value;
                    NotifyOfPropertyChange(() => EnableDropboxSetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the editor settings
        /// is enabled.
        /// </summary>
        public bool EnableEditorSetting
        {
            get
            {
                return _enableEditorSetting;
            }

            set
            {
                if (_enableEditorSetting != value) {
                    _enableEditorSetting = value;
                    NotifyOfPropertyChange(() => EnableEditorSetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether theis output setting
        /// is enabled.
        /// </summary>
        public bool EnableOutputSetting
        {
            get
            {
                return _enableOutputSetting;
            }

            set
            {
                if (_enableOutputSetting != value) {
                    _enableOutputSetting = value;
                    NotifyOfPropertyChange(() => EnableOutputSetting);
                }
            }
        }

        /// <summary>
        /// Gets or sets the tab index.
        /// </summary>
        public int TabIndex
        {
            set
            {
                if (_tabIndex != value) {
                    _tabIndex = value;
                    NotifyOfPropertyChange(() => TabIndex);
                }
            }

            get
            {
                return _tabIndex;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the application settings.
        /// </summary>
        [A.ControlledProperty]
        public Brarozo.Shell.Infrastructure.AppSettings AppSettings
        {
            get { return App.Global.AppSettings; }
        }

        /// <summary>
        /// Gets or sets the publisher connections.
        /// </summary>
        [A.ControlledProperty]
        public ObservableCollection<PublisherConnectionSettingViewModel>
            PublisherConnections
        {
            get;
            set;
        }

        /// <summary>
        /// The has hot key error.
        /// </summary>
        private bool _hasHotKeyError;

        /// <summary>
        /// Gets or sets a value indicating whether has hot key error.
        /// </summary>
        public bool HasHotKeyError
        {
            set
            {
                if (_hasHotKeyError != value) {
                    _hasHotKeyError = value;
                    NotifyOfPropertyChange(() => HasHotKeyError);
                }
            }

            get
            {
                return _hasHotKeyError;
            }
        }

        /// <summary>
        /// The record hot key.
        /// </summary>
        private HotKeyViewModel _recordHotKey;

        /// <summary>
        /// Gets or sets the record hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel RecordHotKey
        {
            set
            {
                if (_recordHotKey != value) {
                    _recordHotKey = value;
                    NotifyOfPropertyChange(() => RecordHotKey);
                }
            }

            get
            {
                return _recordHotKey;
            }
        }

        /// <summary>
        /// The open hot key.
        /// </summary>
        private HotKeyViewModel _openHotKey;
        /// <summary>
        /// Gets or sets the open hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel OpenHotKey
        {
            set
            {
                if (_openHotKey != value) {
                    _openHotKey = value;
                    NotifyOfPropertyChange(() => OpenHotKey);
                }
            }

            get
            {
                return _openHotKey;
            }
        }

        /// <summary>
        /// The stop hot key.
        /// </summary>
        private HotKeyViewModel _stopHotKey;

        /// <summary>
        /// Gets or sets the stop hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel StopHotKey
        {
            set
            {
                if (_stopHotKey != value) {
                    _stopHotKey = value;
                    NotifyOfPropertyChange(() => StopHotKey);
                }
            }

            get
            {
                return _stopHotKey;
            }
        }

        /// <summary>
        /// The pause hot key.
        /// </summary>
        private HotKeyViewModel _pauseHotKey;

        /// <summary>
        /// Gets or sets the pause hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel PauseHotKey
        {
            set
            {
                if (_pauseHotKey != value) {
                    _pauseHotKey = value;
                    NotifyOfPropertyChange(() => PauseHotKey);
                }
            }

            get
            {
                return _pauseHotKey;
            }
        }

        /// <summary>
        /// The note hot key.
        /// </summary>
        private HotKeyViewModel _noteHotKey;

        /// <summary>
        /// Gets or sets the note hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel NoteHotKey
        {
            set
            {
                if (_noteHotKey != value) {
                    _noteHotKey = value;
                    NotifyOfPropertyChange(() => NoteHotKey);
                }
            }

            get
            {
                return _noteHotKey;
            }
        }

        /// <summary>
        /// The snap hot key.
        /// </summary>
        private HotKeyViewModel _snapHotKey;

        /// <summary>
        /// Gets or sets the snap hot key.
        /// </summary>
        [A.ControlledProperty]
        public HotKeyViewModel SnapHotKey
        {
            set
            {
                if (_snapHotKey != value) {
                    _snapHotKey = value;
                    NotifyOfPropertyChange(() => SnapHotKey);
                }
            }

            get
            {
                return _snapHotKey;
            }
        }

        /// <summary>
        /// The proxy setting.
        /// </summary>
        private ProxyViewModel _proxySetting;

        /// <summary>
        /// Gets or sets the proxy setting.
        /// </summary>
        [A.ControlledProperty]
        public ProxyViewModel ProxySetting
        {
            get
            {
                return _proxySetting;
            }

            set
            {
                if (_proxySetting != value) {
                    _proxySetting = value;
                    NotifyOfPropertyChange(() => ProxySetting);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The initialize hot keys.
        /// </summary>
        private void InitializeHotKeys()
        {
            RecordHotKey = AppSettings.RecordHotKey.ToViewModel<HotKeyViewModel>();
            OpenHotKey = AppSettings.OpenHotKey.ToViewModel<HotKeyViewModel>();
            StopHotKey = AppSettings.StopHotKey.ToViewModel<HotKeyViewModel>();
            PauseHotKey = AppSettings.PauseHotKey.ToViewModel<HotKeyViewModel>();
            NoteHotKey = AppSettings.NoteHotKey.ToViewModel<HotKeyViewModel>();
            SnapHotKey = AppSettings.SnapHotKey.ToViewModel<HotKeyViewModel>();

            // The array holds the six view models created just above. A hot key property replaced
            // later would not be watched by the handler below.
            HotKeyViewModel[] hotKeysViewModel = new[]
                                                     {
                                                         RecordHotKey, OpenHotKey, 
                                                         StopHotKey, PauseHotKey, 
                                                         NoteHotKey, SnapHotKey 
                                                     };

            // On any property change of one hot key, the flag is set when some other hot key has
            // the same underlying keys. Only the sender is compared with the rest, so the flag
            // reflects the key edited last.
            PropertyChangedEventHandler propertyChanged =
                (o, e) => HasHotKeyError = hotKeysViewModel.Any(
                    hotKeyViewModel =>
                    !ReferenceEquals(hotKeyViewModel, o) &&
                    hotKeyViewModel.HasSameUnderlyingKeys((HotKeyViewModel)o));
            foreach (HotKeyViewModel hotKeyViewModel in hotKeysViewModel) {
                hotKeyViewModel.PropertyChanged += propertyChanged;
            }
        }

        /// <summary>
        /// Loads the publisher information.
        /// </summary>
        private void LoadPublishersInfo()
        {
            PublisherConnections = new ObservableCollection<PublisherConnectionSettingViewModel>(
                SettingsViewModelUtils.BuildPublisherConnectionSettingViewModels(
                AppSettings.PublisherConnections, _publishingPluginHost.Publishers));
            NotifyOfPropertyChange(() => PublisherConnections);
        }

        /// <summary>
        /// Initializes the proxy settings.
        /// </summary>
        private void InitializeProxySettings()
        {
            ProxySetting = AppSettings.ProxySetting.ToViewModel<ProxyViewModel>();
        }

        /// <summary>
        /// Disable the setting except the given setting enums.
        /// </summary>
        /// <param name="settingEnums">
        /// The setting enums.
        /// </param>
        public void DisableSettingsExcept(A.SettingsSections settingEnums)
        {
            // Each section is enabled only when every bit of its enum member is present in the
            // argument. A value with none of these bits disables all six sections.
            EnableEditorSetting = (settingEnums & global::A.SettingsSections.Editor) == global::A.SettingsSections.Editor;
            EnableOutputSetting = (settingEnums & global::A.SettingsSections.Output) == global::A.SettingsSections.Output;
            EnableHotkeySetting = (settingEnums & global::A.SettingsSections.Hotkeys) == global::A.SettingsSections.Hotkeys;
            EnableDefectTrackersSetting = (settingEnums & global::A.SettingsSections.DefectTrackers) == global::A.SettingsSections.DefectTrackers;
            EnableProxySetting = (settingEnums & global::A.SettingsSections.Proxy) == global::A.SettingsSections.Proxy;
            EnableDropboxSetting = (settingEnums & global::A.SettingsSections.Dropbox) == global::A.SettingsSections.Dropbox;
        }

        #endregion
 
        #region Methods

        /// <summary>
        /// The on initialize.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            // Hot keys and proxy settings are copied from AppSettings here, not in the
            // constructor. Save reads these properties back, so OnInitialize must have run before
            // Save.
            InitializeHotKeys();

            InitializeProxySettings();
        }
        /// <summary>
        /// The on view attached.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The handler marshals to the UI thread, so the agent may raise this event from any
            // thread.
            App.Global.LicensingAgent.LicenseValidated += 
                LicensingAgent_OnLicenseValidationCompleted;
            // When the agent's status already equals A.UF.B, the license info is fetched directly
            // instead of waiting for the event.
            bool flag =
                App.Global.LicensingAgent.ValidationStatus == global::A.UF.B;
            if (flag) {
                LicenseInfo = _licensingService.GetCurrentLicense();
            }
        }

        /// <summary>
        /// The on license validation completed.
        /// </summary>
        /// <param name="licenseInfo">
        /// The license information.
        /// </param>
        private void LicensingAgent_OnLicenseValidationCompleted(
            A.AccountLicense licenseInfo)
        {
            // Both properties are bound in the view, so they are set on the UI thread.
            Executor.OnUIThread(delegate {
                FinishedValidatingLicense = true;
                LicenseInfo = licenseInfo;
            });
        }

        #endregion

        #region Browse

        /// <summary>
        /// The browse.
        /// </summary>
        public void Browse()
        {
            IOpenFolderDialogViewModel openFolderDialog =
                _viewModelFactory.Resolve<IOpenFolderDialogViewModel>();

            try {
                openFolderDialog.ShowNewFolderButton = true;
                openFolderDialog.InitialDirectory = AppSettings.DefaultSaveLocation;
                openFolderDialog.Description = global::A.DM.A(26285);
                WindowUtils.ShowDialog(openFolderDialog);
                bool? result = openFolderDialog.Result;
                // A null Result counts as false, so only an explicit true changes the folder. The
                // path is written straight to AppSettings, not staged like the hot keys and proxy
                // values.
                if ( result.GetValueOrDefault(false) && result.HasValue) {
                    AppSettings.DefaultSaveLocation = openFolderDialog.SelectedPath;
                }
            }
            finally {
                if (openFolderDialog != null) {
                    _viewModelFactory.Release(openFolderDialog);
                }
            }
        }

        #endregion

        #region Save and Close Methods

        /// <summary>
        /// Gets a value indicating whether can save.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return _changeTrackingService.IsChanged;
            }
        }

        /// <summary>
        /// The save.
        /// </summary>
        public void Save()
        {
            // Validation comes before any copying. A hot key clash moves the view to the hot keys tab,
            // and a non-empty proxy message is shown; either one returns before AppSettings is
            // touched.
            if (HasHotKeyError) {
                TabIndex = SelectionModes.Hotkeys;
                return;
            }

            string text = ProxySetting.Validate();
            if (!string.IsNullOrEmpty(text)) {
                WindowUtils.ShowMessage(text);
                return;
            }

            // Url and UserName are trimmed in place on each row, and null or empty values are kept
            // as they are so Trim is never called on null. For example, "  tracker  " becomes
            // "tracker". The password is not trimmed.
            PublisherConnections.ToList().ForEach(
                x => {
                    x.Url = !string.IsNullOrEmpty(x.Url)
                                ? x.Url.Trim()
                                : x.Url;
                    x.UserName = String.IsNullOrEmpty(x.UserName)
                                     ? x.UserName
                                     : x.UserName.Trim();
                });

            // The stored list is replaced as a whole, in the current display order, which is
            // sorted by publisher and then by connection name after an add or edit.
            AppSettings.PublisherConnections = 
                PublisherConnections.Select(
                    a => a.GetModel()).ToList();

            AppSettings.RecordHotKey = RecordHotKey.GetModel();
            AppSettings.OpenHotKey = OpenHotKey.GetModel();
            AppSettings.StopHotKey = StopHotKey.GetModel();
            AppSettings.PauseHotKey = PauseHotKey.GetModel();
            AppSettings.NoteHotKey = NoteHotKey.GetModel();
            AppSettings.SnapHotKey = SnapHotKey.GetModel();

            AppSettings.ProxySetting = ProxySetting.ToModel();

            // ControlViewModel may be null. Hot keys are reset only after the new values are
            // stored above, so this call must stay after those assignments.
            if (App.Global.ControlViewModel != null) {
                App.Global.ControlViewModel.ResetHotKeys();
            }

            // This uses AppSettings.ProxySetting after it was replaced above, so it sees the new
            // values. The settings are then saved and the window closes with a true result.
            global::A.O.A(AppSettings.ProxySetting);
            App.Global.SettingService.Save();
            TryClose(true);
        }

        /// <summary>
        /// Activates the pro license.
        /// </summary>
        public void ActivateProLicense()
        {
            // The result is three-valued. Null does nothing. True refreshes the license info and
            // raises OnLicenseActivated. False while ForceActivation is set closes the window and
            // shuts the application down.
            bool? flag =
                App.Global.LicensingAgent.ShowActivation(true, View);
            if (flag.HasValue) {
                if (flag.Value) {
                    LicenseInfo = _licensingService.GetCurrentLicense();
                    // The field is read once into a local, so the invocation list cannot change
                    // between the check and the call. Handlers receive null event args and must
                    // not rely on them.
                    EventHandler eventHandler = _licenseActivated;
                    if (eventHandler != null) {
                        eventHandler(this, null);
                    }
                }
                else if (App.Global.LicensingAgent.ForceActivation) {
                    TryClose(true);
                    App.Global.Shutdown();
                }
            }
        }

        /// <summary>
        /// The cancel.
        /// </summary>
        public void Cancel()
        {
            TryClose(false);
        }

        /// <summary>
        /// Called when error occured.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void OnError(Exception exception)
        {
            // The class-level Rescue attribute names this method, so exceptions thrown by the
            // view's actions are routed here.
            WindowUtils.ResetMouseCursorToDefault(View);
            if (exception is DropboxException) {
                var dropboxException = (DropboxException)exception;
                if (!String.IsNullOrEmpty(dropboxException.Response.Content)) {
                    var item =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>
                                (dropboxException.Response.Content);
                    WindowUtils.ShowMessage(
                            (string)item[global::A.DM.A(26346)]);
                }
                WindowUtils.ShowMessage(global::A.DM.A(26357));
            }
            else {
                WindowUtils.ShowMessage(exception.Message);
            }
            Log.Error(exception.Message, exception);
        }

        #endregion

        #region Publisher methods

        /// <summary>
        /// The new connection.
        /// </summary>
        public void NewConnection()
        {
            PublisherConnectionViewModel publisherConnectionViewModel =
                _viewModelFactory.Resolve<PublisherConnectionViewModel>();
            // ToList hands the dialog a copy, so the dialog cannot add to or remove from the bound
            // collection.
            publisherConnectionViewModel.CurrentPublisherConnections = 
                PublisherConnections.ToList();
            publisherConnectionViewModel.EditMode = EditMode.Add;

            // A null dialog result counts as cancelled, and nothing is added.
            if (WindowUtils.ShowDialog(publisherConnectionViewModel).GetValueOrDefault()) {
                var publisherConnectionSettingViewModel = new PublisherConnectionSettingViewModel
                {
                    PublisherName = publisherConnectionViewModel.SelectedPublisherInfo.DisplayName,
                    ConnectionName = publisherConnectionViewModel.ConnectionName,
                    Url = publisherConnectionViewModel.Url,
                    SmallIconUri = publisherConnectionViewModel.SelectedPublisherInfo.SmallIconUri,
                    UserName = publisherConnectionViewModel.UserName,
                    Password = publisherConnectionViewModel.Password,
                    CustomSettingFields = new ObservableCollection<CustomSettingFieldViewModel>(
                                            publisherConnectionViewModel.SelectedPublisherInfo.CustomSettingsFields),
                    DisableDefaultSettingFields = publisherConnectionViewModel.SelectedPublisherInfo.DisableDefaultSettingsFields,
                    DisableVerification = publisherConnectionViewModel.SelectedPublisherInfo.DisableVerification

                };

                var publishers =
                PublisherConnections.ToList();

                // The new connection becomes the default. Any previous default is cleared first,
                // so at most one row is marked.
                publishers
                    .Where(a => a.IsDefault)
                    .Each(c => c.IsDefault = false);

                publisherConnectionSettingViewModel.IsDefault = true;

                publishers.Add(
                    publisherConnectionSettingViewModel);

                // The collection is replaced by a new sorted instance rather than inserted into,
                // so the property change below is needed for bindings to pick it up.
                PublisherConnections =
                    new ObservableCollection<PublisherConnectionSettingViewModel>(
                        publishers.OrderBy(a=>a.PublisherName)
                        .ThenBy(a=>a.ConnectionName)
                        .ToList());

                NotifyOfPropertyChange(() => PublisherConnections);
            }
        }

        /// <summary>
        /// Sets the default connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public void SetDefaultConnection(PublisherConnectionSettingViewModel connection)
        {
            // This keeps at most one default. The connection must not be null; it is marked even
            // if it is not in the list.
            PublisherConnections
                .Where(a => a.IsDefault)
                .Each(t => t.IsDefault = false);

            connection.IsDefault = true;
        }

        /// <summary>
        /// Deletes the connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public void DeleteConnection(PublisherConnectionSettingViewModel connection)
        {
            MessageBoxResult message = WindowUtils.ShowConfirm(
                global::A.DM.A(26396) +
                 connection.ConnectionName +
                 global::A.DM.A(26463),
                MessageBoxButton.YesNo);

            if (message == MessageBoxResult.Yes) {
                // If the deleted row was the default, the first remaining row becomes the default.
                // Deleting a non-default row keeps the current default. Deleting the last row
                // leaves no default.
                PublisherConnections.Remove(connection);
                if (connection.IsDefault &&
                    PublisherConnections.Count > 0) {
                    PublisherConnections[0].IsDefault = true;
                }

                NotifyOfPropertyChange(() => PublisherConnections);
            }
        }

        /// <summary>
        /// Edits the connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public void EditConnection(PublisherConnectionSettingViewModel connection)
        {
            // connectionModel is the same object as connection. Fields are copied into the row
            // only after the dialog returns true, so a cancelled edit leaves the row untouched.
            var connectionModel = connection;
            var publisherConnectionViewModel =
                _viewModelFactory.Resolve<PublisherConnectionViewModel>();
            publisherConnectionViewModel.CurrentPublisherConnections = 
                PublisherConnections.ToList();
            publisherConnectionViewModel.EditMode = EditMode.Edit;
            publisherConnectionViewModel.EditingConnection = connection;
            publisherConnectionViewModel.Url = connection.Url;
            publisherConnectionViewModel.ConnectionName = connection.ConnectionName;

            publisherConnectionViewModel.UserName = connection.UserName;
            publisherConnectionViewModel.Password = connection.Password;

            if (WindowUtils.ShowDialog(publisherConnectionViewModel).GetValueOrDefault()) {
                connectionModel.PublisherName = publisherConnectionViewModel.SelectedPublisherInfo.DisplayName;
                connectionModel.Url = publisherConnectionViewModel.Url;
                connectionModel.ConnectionName = publisherConnectionViewModel.ConnectionName;

                connectionModel.UserName = publisherConnectionViewModel.UserName;
                connectionModel.Password = publisherConnectionViewModel.Password;
                connectionModel.CustomSettingFields = new ObservableCollection<CustomSettingFieldViewModel>(
                                            publisherConnectionViewModel.SelectedPublisherInfo.CustomSettingsFields);

                // connection.PublisherName was already overwritten above on this same object, so
                // the icon lookup uses the newly selected publisher.
                connectionModel.SmallIconUri = _publishingPluginHost.Publishers.Select(p => p.GetMetadata()).FirstOrDefault(p => p.DisplayName == connection.PublisherName).SmallIconUri;
                // Names may have changed in the edit, so the list is re-sorted and the collection
                // replaced.
                var publishers =
                PublisherConnections.ToList();
               
                PublisherConnections =
                    new ObservableCollection<PublisherConnectionSettingViewModel>(
                        publishers.OrderBy(a => a.PublisherName)
                        .ThenBy(a => a.ConnectionName).ToList());

                NotifyOfPropertyChange(() => PublisherConnections);
            }
        }

        #endregion

        #region implement the OnClosing method
        /// <summary>
        /// The on closing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnClosing(object sender, CancelEventArgs e)
        {
            base.OnClosing(sender, e);
            
            // Stops the background Dropbox polling loop. The field is volatile, so the loop thread
            // sees this write.
            _cancelDropboxConnection = true;
        }

        #endregion

        #region Can Save methods

        /// <summary>
        /// Refreshes the can connect.
        /// </summary>
        /// <param name="url">
        /// The URL.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        private void RefreshCanConnect(string url, string userName)
        {
            // Whitespace-only values count as missing. For example, url "  " with any user name
            // gives false.
            CanConnect =
                !String.IsNullOrWhiteSpace(url) &&
                !String.IsNullOrWhiteSpace(userName);
        }

        /// <summary>
        /// Whether a connection can be made.
        /// </summary>
        private bool _canConnect;

        /// <summary>
        /// Gets or sets a value indicating whether can connect.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                return _canConnect;
            }

            set
            {
                if (_canConnect != value) {
                    _canConnect = value;
                    NotifyOfPropertyChange(() => CanConnect);
                }
            }
        }
        #endregion

        #region Dropbox Methods

        /// <summary>
        /// Gets a value indicating whether is dropbox connected.
        /// </summary>
        public bool IsDropboxConnected
        {
            get
            {
                // Connected only when all four stored values are non-empty. Empty strings, as
                // written by DisconnectDropbox, mean not connected.
                return !String.IsNullOrEmpty(AppSettings.DropboxUserId) &&
                    !String.IsNullOrEmpty(AppSettings.DropboxEmail) &&
                    !String.IsNullOrEmpty(AppSettings.DropboxAccessToken) &&
                    !String.IsNullOrEmpty(AppSettings.DropboxAccessSecret);
            }
        }

        /// <summary>
        /// The dropbox authorize url.
        /// </summary>
        private string _dropboxAuthorizeUrl;

        /// <summary>
        /// Gets or sets the dropbox authorize url.
        /// </summary>
        public string DropboxAuthorizeUrl
        {
            get
            {
                return _dropboxAuthorizeUrl;
            }

            set
            {
                if (_dropboxAuthorizeUrl != value) {
                    _dropboxAuthorizeUrl = value;
                    NotifyOfPropertyChange(() => DropboxAuthorizeUrl);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is dropbox connection showed.
        /// </summary>
        public bool IsDropboxConnectionShowed
        {
            get
            {
                // The complement of IsDropboxConnected, but hidden while an authorization is
                // pending. Neither property raises its own change; the code that writes the
                // Dropbox settings raises it.
                return (String.IsNullOrEmpty(AppSettings.DropboxUserId) ||
                    String.IsNullOrEmpty(AppSettings.DropboxEmail) ||
                    String.IsNullOrEmpty(AppSettings.DropboxAccessToken) ||
                    String.IsNullOrEmpty(AppSettings.DropboxAccessSecret)) &&
                    !WaitingDropboxAuthorize;
            }
        }

        /// <summary>
        /// Whether the Dropbox authorization is awaited.
        /// </summary>
        private bool _waitingDropboxAuthorize;

        /// <summary>
        /// Gets or sets a value indicating whether waiting dropbox authorize.
        /// </summary>
        public bool WaitingDropboxAuthorize
        {
            get
            {
                return _waitingDropboxAuthorize;
            }

            set
            {
                if (_waitingDropboxAuthorize != value) {
                    _waitingDropboxAuthorize = value;
                    NotifyOfPropertyChange(() => WaitingDropboxAuthorize);
                    NotifyOfPropertyChange(() => IsDropboxConnectionShowed);
                }
            }
        }
        
        /// <summary>
        /// Connects the dropbox.
        /// </summary>
        public void ConnectDropbox()
        {
            // If fetching the authorize URL fails, the error is shown and the URL stays empty, so
            // no browser is opened.
            string dropboxAuthorizeUrl = "";

            try {
                dropboxAuthorizeUrl = _dropboxService.AuthorizuUrl();
            }
            catch (Exception ex) {
                OnDropboxError(ex, global::A.DM.A(26468));
            }
            
            if (!string.IsNullOrEmpty(dropboxAuthorizeUrl)) {
                // Topmost is turned off so the browser window can come in front of the settings
                // window.
                View.Topmost = false;
                WindowUtils.ShowOnBrowser(dropboxAuthorizeUrl);
                DropboxAuthorizeUrl = dropboxAuthorizeUrl;
                WaitingDropboxAuthorize = true;
            }

            // Reset before the loop starts. Otherwise a flag left set by an earlier close or a
            // successful connection would end the new loop at once.
            _cancelDropboxConnection = false;

            Executor.OnBackgroundThread(delegate {
                // Polls about once a second. Any exception from fetching the token or account info
                // counts as not yet authorized and is followed by a 1000 ms sleep. The loop ends
                // only when the flag is set by a success or by OnClosing.
                while (!_cancelDropboxConnection) {
                    try
                    {
                        var userToken = _dropboxService.GetLogin();
                        var accountInfo = _dropboxService.GetAccountInfo();

                        // ok we get connected now
                        Executor.OnUIThread(delegate {
                            // The flag and the settings are written inside the UI callback, so
                            // they change on the UI thread, where they are bound.
                            _cancelDropboxConnection = true;
                            AppSettings.DropboxUserId = accountInfo.uid.ToString();
                            AppSettings.DropboxEmail = accountInfo.email;
                            AppSettings.DropboxAccessToken = userToken.Token;
                            AppSettings.DropboxAccessSecret = userToken.Secret;

                            NotifyOfPropertyChange(() => IsDropboxConnected);
                            // IsDropboxConnectionShowed is refreshed through this setter, which
                            // raises it only when the value actually changes.
                            WaitingDropboxAuthorize = false;
                        });
                    }
                    catch {
                        Thread.Sleep(1000);
                        continue;
                    }
                }
            });
        }

        /// <summary>
        /// Authorizes the dropbox.
        /// </summary>
        public void AuthorizeDropbox()
        {
            // Reopens the URL obtained by ConnectDropbox, and does nothing until one is stored.
            if (!string.IsNullOrEmpty(DropboxAuthorizeUrl)) {
                WindowUtils.ShowOnBrowser(DropboxAuthorizeUrl);
            }
        }

        /// <summary>
        /// Disconnects the dropbox.
        /// </summary>
        public void DisconnectDropbox()
        {
            if (WindowUtils.ShowConfirm(
                global::A.DM.A(26515),
                MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                // All four values are cleared to empty strings, which IsDropboxConnected and
                // IsDropboxConnectionShowed treat as disconnected.
                AppSettings.DropboxUserId = "";
                AppSettings.DropboxEmail = "";
                AppSettings.DropboxAccessToken = "";
                AppSettings.DropboxAccessSecret = "";

                NotifyOfPropertyChange(() => IsDropboxConnected);
                NotifyOfPropertyChange(() => IsDropboxConnectionShowed);
            }
        }

        /// <summary>
        /// Called when error occured.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        public void OnDropboxError(Exception exception, string caption)
        {
            // Logged before any message box is shown, so the error is recorded even if the user
            // never dismisses the dialog.
            Log.Error(exception.Message, exception);
            if (exception is DropboxException) {
                var dropboxException = (DropboxException)exception;
                if (!String.IsNullOrEmpty(dropboxException.Response.Content)) {
                    // A body that is not JSON, lacks the key or holds a non-string value throws
                    // here. Any of these falls back to the generic message instead of escaping
                    // from the error handler.
                    try
                    {
                        var error =
                            JsonConvert.DeserializeObject<Dictionary<string, object>>
                                    (dropboxException.Response.Content);
                        WindowUtils.ShowMessage(
                            (string)error[global::A.DM.A(26346)],
                            caption);
                    }
                    catch {
                        WindowUtils.ShowMessage(global::A.DM.A(26608), caption);
                    }
                }
                else {
                    WindowUtils.ShowMessage(global::A.DM.A(26608), caption);
                }
            }
            else {
                WindowUtils.ShowMessage(exception.Message, caption);
            }
        }

        #endregion
    }
}
