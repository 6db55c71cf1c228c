/*
 * Moves option settings between the persisted Settings.Default store and the in-memory
 * Global.AppSettings. The store keeps enums, hotkeys, trackers, proxy and environment data as
 * strings or XML. Initialize reads the store into AppSettings, using defaults where a value is
 * blank or unreadable, then hands AppSettings to the application service. Save writes AppSettings
 * back, persists it and re-reads everything through Reload. It raises ConfigurationSaved only when
 * the application service reports modified settings. ToSettings exports chosen groups as a
 * dictionary of plain values and XML strings. Update imports such a dictionary and ends by calling
 * Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;

using Brarozo.Shell.Models;
using Brarozo.Shell.Services.Exporting;
using Brarozo.Shell.Properties;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Infrastructure;

namespace solreVan
{
    class OptionSettingsService : IOptionSettingsService
    {
        private readonly IApplicationService _applicationService;
        /// <summary>
        /// Queried on every IsProVersion read, so the current license is looked up each time.
        /// </summary>
        private Brarozo.Shell.Services.Licensing.ILicensingService _productService;
        /// <summary>
        /// Backing delegate for ConfigurationSaved; the accessors below replace it as a whole
        /// instead of changing it.
        /// </summary>
        private EventHandler _configurationSaved;

        public OptionSettingsService(IApplicationService applicationService, Brarozo.Shell.Services.Licensing.ILicensingService productService)
        {
            _applicationService = applicationService;
            _productService = productService;
        }

        public event EventHandler ConfigurationSaved
        {
            add
            {
                var oldEventHandler = _configurationSaved;
                EventHandler comparand;
                EventHandler newEventHandler;

                // This is a lock-free add. Delegate.Combine builds a new delegate, and
                // CompareExchange stores it only if the field still holds the delegate it was
                // built from. If another thread changed the field in the meantime, the loop
                // retries with the newer value, so no subscription is lost.
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Combine(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _configurationSaved, newEventHandler, comparand);
                } while (oldEventHandler != comparand);
            }
            remove
            {
                var oldEventHandler = _configurationSaved;
                EventHandler comparand;
                EventHandler newEventHandler;

                // This uses the same retry loop. Delegate.Remove takes out the last occurrence of
                // value, and removing a handler that was never added leaves the field unchanged.
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Remove(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _configurationSaved, newEventHandler, comparand);
                } while (oldEventHandler != comparand);
            }
        }

        #region Default hotkeys
        /// <summary>
        /// Fallback hotkeys, each Ctrl+Alt plus a letter, used when a stored or imported hotkey is
        /// blank or cannot be read.
        /// </summary>
        private readonly HotKey record = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.R
        };

        private readonly HotKey open = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.O
        };

        private readonly HotKey stop = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.S
        };

        private readonly HotKey pause = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.P
        };

        private readonly HotKey note = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.N
        };

        private readonly HotKey snap = new HotKey()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt,
            Key = System.Windows.Forms.Keys.A
        };
        #endregion

        /// <summary>
        /// Splits and joins SelectedProcessNames. For example, stored "a.exe;;b.exe" loads as two
        /// names, a.exe and b.exe, because empty entries are dropped. It is then saved back as
        /// "a.exe;b.exe".
        /// </summary>
        private static readonly string[] SelectedProcessNamesSeparator = new string[] { ";" };
        /// <summary>
        /// Both properties are read on every access, so every method works on the same shared
        /// instances rather than on copies held by this service.
        /// </summary>
        private Settings Settings
        {
            get { return Settings.Default; }
        }

        private AppSettings AppSettings
        {
            get { return Global.AppSettings; }
        }

        private bool IsProVersion
        {
            get
            {
                // A missing license counts as professional; otherwise the result comes only from
                // comparing the license's License value with global::A.JF.B.
                var product = _productService.GetCurrentLicense();
                if (product != null)
                {
                    return product.License == global::A.JF.B;
                }

                return true; // Professional as default
            }
        }

        #region Load Configurations
        public void Initialize()
        {
            // Load default location
            AppSettings.DefaultSaveLocation = Settings.DefaultSaveLocation;
           
            // Load default export format
            AppSettings.DefaultExportFormat = GetEnumValue<ExportFormat>(Settings.DefaultExportFormat, ExportFormat.Word2007);

            // Load default export image quality
            AppSettings.DefaultImageQuality = GetEnumValue<ImageQuality>(Settings.DefaultImageQuality, ImageQuality.Medium);

            // Load default setting for font type and font size.
            AppSettings.DefaultFontType = Settings.DefaultFontType;
            AppSettings.DefaultFontSize = Settings.DefaultFontSize;
            AppSettings.DefaultBorderSize = Settings.DefaultBorderSize;
            AppSettings.DefaultBorderColor = Settings.DefaultBorderColor;
            AppSettings.DefaultBackgroundColor = Settings.DefaultBackgroundColor;
            AppSettings.DefaultFontColor = Settings.DefaultFontColor;
            // The numbering is stored as an enum name. Only "Restarted" yields true; any other or
            // unreadable text falls back to Continuous and yields false.
            AppSettings.TraceStepRestartAtOne = GetEnumValue<TraceStepNumbering>(Settings.TraceStepNumbering, TraceStepNumbering.Continuous) == TraceStepNumbering.Restarted;
            AppSettings.IncludeTraceStepsInTrackers = Settings.IncludeTraceStepsInTrackers;
            AppSettings.ControlViewPosition = Settings.ControlViewPosition;
            // An empty stored string gives an empty array.
            AppSettings.SelectedProcessNames = Settings.SelectedProcessNames.Split(SelectedProcessNamesSeparator, StringSplitOptions.RemoveEmptyEntries);
            AppSettings.DisplayLicenseExpirationReminder = Settings.DisplayLicenseExpirationReminder;
            AppSettings.LastSavedExtensionIndex = Settings.LastSavedExtensionIndex;
            AppSettings.TrackerVerificationTimeout = Settings.TrackerVerificationTimeout;
            AppSettings.TrackerSubmissionTimeout = Settings.TrackerSubmissionTimeout;
            AppSettings.SelectedTrackerName = Settings.SelectedTrackerName;
            AppSettings.LastSavedExportedImageQualityIndex = Settings.LastSavedExportedImageQualityIndex;
            AppSettings.KeepScreens = Settings.KeepScreens;
            AppSettings.LastScreensKept = Settings.LastScreensKept;
            AppSettings.ShowTimestamp = Settings.ShowTimestamp;
            AppSettings.IncludeFooterInOutput = Settings.IncludeFooterInOutput;
            AppSettings.IncludeHeaderInOutput = Settings.IncludeHeaderInOutput;
            // Blank or unreadable XML is replaced by the default information built in
            // FromEnvironmentInfoXml.
            AppSettings.EnvironmentInfo = FromEnvironmentInfoXml(Settings.EnvironmentInfoSetting);
            // The type argument is inferred from the default, so unreadable text gives
            // CaptureAction.Record.
            AppSettings.DefaultCaptureAction = GetEnumValue(Settings.DefaultCaptureMode, CaptureAction.Record);

            // Each hotkey falls back to its matching default field when its stored XML is blank or
            // cannot be read.
            AppSettings.RecordHotKey = FromHotKeyXml(Settings.RecordHotKey, record);
            AppSettings.OpenHotKey = FromHotKeyXml(Settings.OpenHotKey, open);
            AppSettings.StopHotKey = FromHotKeyXml(Settings.StopHotKey, stop);
            AppSettings.PauseHotKey = FromHotKeyXml(Settings.PauseHotKey, pause);
            AppSettings.NoteHotKey = FromHotKeyXml(Settings.NoteHotKey, note);
            AppSettings.SnapHotKey = FromHotKeyXml(Settings.SnapHotKey, snap);

            // Stored trackers are first checked for the older layout; see
            // FromPublisherConnectionsXml.
            AppSettings.PublisherConnections = FromPublisherConnectionsXml(Settings.TrackerAccounts, Settings.TrackerAddonSettings);
            AppSettings.ProxySetting = FromProxySettingXml(Settings.ProxySetting);

            // The application service gets AppSettings once all values above are set. The Dropbox
            // fields below are copied afterwards, so during this call they still hold whatever
            // AppSettings had before.
            _applicationService.LoadOptionSettings(AppSettings);

            //Dropbox Account
            AppSettings.DropboxUserId = Settings.DropboxUserId;
            AppSettings.DropboxEmail = Settings.DropboxEmail;
            AppSettings.DropboxAccessToken = Settings.DropboxAccessToken;
            AppSettings.EncryptedDropboxAccessSecret = Settings.DropboxAccessSecret;
        }

        public void Save()
        {
            // Save default location
            Settings.DefaultSaveLocation = AppSettings.DefaultSaveLocation;

            // Save default export format
            Settings.DefaultExportFormat = AppSettings.DefaultExportFormat.ToString();

            // Save default export image quality
            Settings.DefaultImageQuality = AppSettings.DefaultImageQuality.ToString();

            // Save default setting for font type and font size.
            Settings.DefaultFontType = AppSettings.DefaultFontType;
            Settings.DefaultFontSize = AppSettings.DefaultFontSize;
            Settings.DefaultBorderSize = AppSettings.DefaultBorderSize;
            Settings.DefaultBorderColor = AppSettings.DefaultBorderColor;
            Settings.DefaultBackgroundColor = AppSettings.DefaultBackgroundColor;
            Settings.DefaultFontColor = AppSettings.DefaultFontColor;
            // The numbering is written back as the enum name that Initialize parses.
            Settings.TraceStepNumbering = (AppSettings.TraceStepRestartAtOne
                                              ? TraceStepNumbering.Restarted
                                              : TraceStepNumbering.Continuous).ToString();
            Settings.IncludeTraceStepsInTrackers = AppSettings.IncludeTraceStepsInTrackers;
            Settings.ControlViewPosition = AppSettings.ControlViewPosition;
            // Joined with ";" as the inverse of the split in Initialize.
            Settings.SelectedProcessNames = string.Join(SelectedProcessNamesSeparator[0], AppSettings.SelectedProcessNames);
            Settings.DisplayLicenseExpirationReminder = AppSettings.DisplayLicenseExpirationReminder;
            Settings.LastSavedExtensionIndex = AppSettings.LastSavedExtensionIndex;
            Settings.TrackerVerificationTimeout = AppSettings.TrackerVerificationTimeout;
            Settings.TrackerSubmissionTimeout = AppSettings.TrackerSubmissionTimeout;
            Settings.SelectedTrackerName = AppSettings.SelectedTrackerName;
            Settings.LastSavedExportedImageQualityIndex = AppSettings.LastSavedExportedImageQualityIndex;
            Settings.KeepScreens = AppSettings.KeepScreens;
            Settings.LastScreensKept = AppSettings.LastScreensKept;
            Settings.ShowTimestamp = AppSettings.ShowTimestamp;
            Settings.IncludeFooterInOutput = AppSettings.IncludeFooterInOutput;
            Settings.IncludeHeaderInOutput = AppSettings.IncludeHeaderInOutput;
            // A null EnvironmentInfo is stored as an empty string, which Initialize turns back
            // into the default information.
            Settings.EnvironmentInfoSetting = AppSettings.EnvironmentInfo != null ? AppSettings.EnvironmentInfo.ToXml() : String.Empty;
            Settings.DefaultCaptureMode = AppSettings.DefaultCaptureAction.ToString();

            Settings.RecordHotKey = AppSettings.RecordHotKey.ToXml();
            Settings.OpenHotKey = AppSettings.OpenHotKey.ToXml();
            Settings.StopHotKey = AppSettings.StopHotKey.ToXml();
            Settings.PauseHotKey = AppSettings.PauseHotKey.ToXml();
            Settings.NoteHotKey = AppSettings.NoteHotKey.ToXml();
            Settings.SnapHotKey = AppSettings.SnapHotKey.ToXml();
            // Null connections or proxy are stored as empty strings, which load back as an empty
            // list and an Auto-detect proxy.
            Settings.TrackerAccounts = AppSettings.PublisherConnections != null ? AppSettings.PublisherConnections.ToXml() : string.Empty;
            Settings.ProxySetting = AppSettings.ProxySetting != null ? AppSettings.ProxySetting.ToXml() : string.Empty;

            // Save Dropbox Account
            Settings.DropboxUserId = AppSettings.DropboxUserId;
            Settings.DropboxEmail = AppSettings.DropboxEmail;
            Settings.DropboxAccessToken = AppSettings.DropboxAccessToken;
            Settings.DropboxAccessSecret = AppSettings.EncryptedDropboxAccessSecret;

            // Settings.Save writes the store, and Reload then re-reads it and reruns Initialize.
            // AppSettings is therefore rebuilt from the stored text: the proxy's RawPassword is
            // decrypted again and tracker add-on upgrades run again.
            Settings.Save();

            // Reload setting
            Reload();

            // Only when the application service flags a change is the flag cleared, AppSettings
            // handed over again and ConfigurationSaved raised. A save with no flagged change
            // raises nothing, although Initialize inside Reload has already called
            // LoadOptionSettings once.
            if (_applicationService.IsSettingsModified)
            {
                _applicationService.IsSettingsModified = false;
                _applicationService.LoadOptionSettings(AppSettings);

                if (_configurationSaved != null)
                {
                    _configurationSaved(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Settings.Reload brings the store back to its persisted state, and Initialize then
        /// overwrites AppSettings from it. Any unsaved change in either is lost.
        /// </summary>
        public void Reload()
        {
            Settings.Reload();
            Initialize();
        }

        /// <summary>
        /// Keys missing from settings leave the matching AppSettings values untouched. After every
        /// group is applied, Save persists them, reloads them and may raise ConfigurationSaved.
        /// </summary>
        public void Update(IDictionary<string, object> settings)
        {
            LoadEditorSettings(AppSettings, settings);
            LoadOutputSettings(AppSettings, settings);
            LoadHotkeys(AppSettings, settings);
            LoadTrackers(AppSettings, settings);
            LoadSystemInfos(AppSettings, settings);
            LoadProxySetting(AppSettings, settings);

            Save();
        }

        /// <summary>
        /// Builds a fresh dictionary holding only the groups whose flags are set. Tracker and proxy
        /// credentials, and tracker add-on fields, are left out unless their own flags allow them.
        /// Update reads the same keys back.
        /// </summary>
        public IDictionary<string, object> ToSettings(PartialOptionSettings options)
        {
            var setting = new Dictionary<string, object>();

            if (options.IncludedEditorSettings)
            {
                GetEditorSettings(AppSettings, setting);
            }

            if (options.IncludedOutputSettings)
            {
                GetOutputSettings(AppSettings, setting);
            }

            if (options.IncludedHotkeys)
            {
                GetHotkeys(AppSettings, setting);
            }

            if (options.IncludedSystemInfo)
            {
                GetSystemInfos(AppSettings, setting);
            }

            if (options.IncludedTrackers)
            {
                GetTrackers(AppSettings, setting, options.IncludedTrackerCredentials, options.IncludedTrackerFields);
            }

            if (options.IncludedProxy)
            {
                GetProxySetting(AppSettings, setting, options.IncludedProxyCredential);
            }

            return setting;
        }
        #endregion

        #region ToSettings
        /// <summary>
        /// Also writes three Output keys (trace steps in trackers, step numbering, timestamp), so
        /// these travel with the editor group. Colors go out as ToArgb ints, which
        /// LoadEditorSettings turns back with Color.FromArgb.
        /// </summary>
        private void GetEditorSettings(AppSettings appSettings, IDictionary<string, object> setting)
        {
            setting.Add(SettingKeys.Editor.DefaultFontType, appSettings.DefaultFontType);
            setting.Add(SettingKeys.Editor.DefaultFontSize, appSettings.DefaultFontSize);
            setting.Add(SettingKeys.Editor.DefaultBorderSize, appSettings.DefaultBorderSize);
            setting.Add(SettingKeys.Editor.DefaultBorderColor, appSettings.DefaultBorderColor.ToArgb());
            setting.Add(SettingKeys.Editor.DefaultBackgroundColor, appSettings.DefaultBackgroundColor.ToArgb());
            setting.Add(SettingKeys.Editor.DefaultFontColor, appSettings.DefaultFontColor.ToArgb());
            setting.Add(SettingKeys.Output.IncludeTraceStepsInTrackers, appSettings.IncludeTraceStepsInTrackers);
            setting.Add(SettingKeys.Output.TraceStepNumbering, (appSettings.TraceStepRestartAtOne
                                              ? TraceStepNumbering.Restarted
                                              : TraceStepNumbering.Continuous).ToString());
            setting.Add(SettingKeys.Output.ShowTimestamp, appSettings.ShowTimestamp);
        }

        /// <summary>
        /// Header and footer flags are exported whatever the license, while LoadOutputSettings
        /// reads them only when IsProVersion is false.
        /// </summary>
        private void GetOutputSettings(AppSettings appSettings, IDictionary<string, object> setting)
        {
            setting.Add(SettingKeys.Output.DefaultSaveLocation, appSettings.DefaultSaveLocation);
            setting.Add(SettingKeys.Output.DefaultExportFormat, appSettings.DefaultExportFormat.ToString());
            setting.Add(SettingKeys.Output.DefaultImageQuality, appSettings.DefaultImageQuality.ToString());

            setting.Add(SettingKeys.Output.IncludeHeaderInOutput, appSettings.IncludeHeaderInOutput);
            setting.Add(SettingKeys.Output.IncludeFooterInOutput, appSettings.IncludeFooterInOutput);
        }

        /// <summary>
        /// Each hotkey goes out as the same XML that Save stores, so LoadHotkeys can parse it with
        /// FromHotKeyXml.
        /// </summary>
        private void GetHotkeys(AppSettings appSettings, IDictionary<string, object> setting)
        {
            setting.Add(SettingKeys.Hotkeys.Record, appSettings.RecordHotKey.ToXml());
            setting.Add(SettingKeys.Hotkeys.Pause, appSettings.PauseHotKey.ToXml());
            setting.Add(SettingKeys.Hotkeys.Stop, appSettings.StopHotKey.ToXml());
            setting.Add(SettingKeys.Hotkeys.Open, appSettings.OpenHotKey.ToXml());
            setting.Add(SettingKeys.Hotkeys.Note, appSettings.NoteHotKey.ToXml());
            setting.Add(SettingKeys.Hotkeys.Snap, appSettings.SnapHotKey.ToXml());
        }

        private void GetSystemInfos(AppSettings appSettings, IDictionary<string, object> setting)
        {
            // Initialize and LoadSystemInfos set EnvironmentInfo through FromEnvironmentInfoXml,
            // which falls back to a default object for blank or unreadable XML.
            setting.Add(SettingKeys.SystemInfos.EnvironmentInformations, appSettings.EnvironmentInfo.ToXml());
        }

        private void GetTrackers(AppSettings appSettings, IDictionary<string, object> setting, bool includedCredentials, bool includedFields)
        {
            // Each connection is copied, so clearing credentials or add-on fields affects only the
            // export and not AppSettings. Without credentials, user name and password become empty
            // strings; without fields, AddonSettings is null. Custom setting values are copied
            // every time, as an empty dictionary when null.
            var list = new List<PublisherConnectionSetting>();
            if (appSettings.PublisherConnections != null)
            {
                foreach (var item in appSettings.PublisherConnections)
                {
                    list.Add(new PublisherConnectionSetting
                    {
                        PublisherName = item.PublisherName,
                        ConnectionName = item.ConnectionName,
                        IsDefault = item.IsDefault,
                        IconUri = item.IconUri,
                        Url = item.Url,

                        UserName = includedCredentials ? item.UserName : string.Empty,
                        EncryptedPassword = includedCredentials ? item.EncryptedPassword : string.Empty,
                        CustomSettingValues = item.CustomSettingValues != null ? new Dictionary<string, string>(item.CustomSettingValues) : new Dictionary<string, string>(),
                        AddonSettings = includedFields ? (item.AddonSettings != null ? new Dictionary<string, string>(item.AddonSettings) : null) : null
                    });
                }
            }

            // A null connection list exports as the XML of an empty list.
            setting.Add(SettingKeys.Trackers.Connections, list.ToXml());
        }

        private void GetProxySetting(AppSettings appSettings, IDictionary<string, object> setting, bool includedCredential)
        {
            ProxySetting proxy = null;
            // This is also a copy. Without the credential flag, authentication is turned off and
            // the user ID and both passwords are null, while detection, address and port are kept.
            if (appSettings.ProxySetting != null)
            {
                proxy = new ProxySetting
                {
                    DetectOption = appSettings.ProxySetting.DetectOption,
                    Address = appSettings.ProxySetting.Address,
                    Port = appSettings.ProxySetting.Port,
                    EnableProxyAuthentication = includedCredential ? appSettings.ProxySetting.EnableProxyAuthentication : false,
                    UserID = includedCredential ? appSettings.ProxySetting.UserID : null,
                    Password = includedCredential ? appSettings.ProxySetting.Password : null,
                    RawPassword = includedCredential ? appSettings.ProxySetting.RawPassword : null
                };
            }
            else
            {
                // A missing proxy exports as Auto detection, the same default that
                // FromProxySettingXml uses.
                proxy = new ProxySetting { DetectOption = DetectOption.Auto };
            }

            setting.Add(SettingKeys.ProxySetting.Proxy, proxy.ToXml());
        }
        #endregion

        #region LoadSettings
        /// <summary>
        /// Each key is optional. Values are unboxed with exact casts, so a boxed value of another
        /// type, such as a double for a float size, throws InvalidCastException. ToArgb gives the
        /// int that the color casts expect.
        /// </summary>
        private void LoadEditorSettings(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.Editor.DefaultFontType))
            {
                appSettings.DefaultFontType = (string)settings[SettingKeys.Editor.DefaultFontType];
            }

            if (settings.ContainsKey(SettingKeys.Editor.DefaultFontSize))
            {
                appSettings.DefaultFontSize = (float)settings[SettingKeys.Editor.DefaultFontSize];
            }

            if (settings.ContainsKey(SettingKeys.Editor.DefaultBorderSize))
            {
                appSettings.DefaultBorderSize = (float)settings[SettingKeys.Editor.DefaultBorderSize];
            }

            if (settings.ContainsKey(SettingKeys.Editor.DefaultBorderColor))
            {
                appSettings.DefaultBorderColor = System.Drawing.Color.FromArgb((int)settings[SettingKeys.Editor.DefaultBorderColor]);
            }

            if (settings.ContainsKey(SettingKeys.Editor.DefaultBackgroundColor))
            {
                appSettings.DefaultBackgroundColor = System.Drawing.Color.FromArgb((int)settings[SettingKeys.Editor.DefaultBackgroundColor]);
            }

            if (settings.ContainsKey(SettingKeys.Editor.DefaultFontColor))
            {
                appSettings.DefaultFontColor = System.Drawing.Color.FromArgb((int)settings[SettingKeys.Editor.DefaultFontColor]);
            }

            if (settings.ContainsKey(SettingKeys.Output.IncludeTraceStepsInTrackers))
            {
                appSettings.IncludeTraceStepsInTrackers = (bool)settings[SettingKeys.Output.IncludeTraceStepsInTrackers];
            }

            if (settings.ContainsKey(SettingKeys.Output.TraceStepNumbering))
            {
                // Unreadable numbering text counts as Continuous, so the flag becomes false.
                appSettings.TraceStepRestartAtOne = GetEnumValue<TraceStepNumbering>((string)settings[SettingKeys.Output.TraceStepNumbering], TraceStepNumbering.Continuous) == TraceStepNumbering.Restarted;
            }

            if (settings.ContainsKey(SettingKeys.Output.ShowTimestamp))
            {
                appSettings.ShowTimestamp = (bool)settings[SettingKeys.Output.ShowTimestamp];
            }
        }

        private void LoadOutputSettings(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.Output.DefaultSaveLocation))
            {
                appSettings.DefaultSaveLocation = (string)settings[SettingKeys.Output.DefaultSaveLocation];
            }

            if (settings.ContainsKey(SettingKeys.Output.DefaultExportFormat))
            {
                // Unknown format names fall back to Word2007 and unknown quality names to Medium,
                // as in Initialize.
                appSettings.DefaultExportFormat = GetEnumValue<ExportFormat>((string)settings[SettingKeys.Output.DefaultExportFormat], ExportFormat.Word2007);
            }

            if (settings.ContainsKey(SettingKeys.Output.DefaultImageQuality))
            {
                appSettings.DefaultImageQuality = GetEnumValue<ImageQuality>((string)settings[SettingKeys.Output.DefaultImageQuality], ImageQuality.Medium);
            }

            // The header and footer keys are applied only when IsProVersion is false. With a
            // professional license, or no license at all, they are ignored.
            if (!IsProVersion)
            {
                if (settings.ContainsKey(SettingKeys.Output.IncludeHeaderInOutput))
                {
                    appSettings.IncludeHeaderInOutput = (bool)settings[SettingKeys.Output.IncludeHeaderInOutput];
                }

                if (settings.ContainsKey(SettingKeys.Output.IncludeFooterInOutput))
                {
                    appSettings.IncludeFooterInOutput = (bool)settings[SettingKeys.Output.IncludeFooterInOutput];
                }
            }
        }

        private void LoadHotkeys(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.Hotkeys.Record))
            {
                // Unreadable hotkey XML in an import resets that hotkey to its default rather than
                // keeping the current one.
                appSettings.RecordHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Record], record);
            }

            if (settings.ContainsKey(SettingKeys.Hotkeys.Pause))
            {
                appSettings.PauseHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Pause], pause);
            }

            if (settings.ContainsKey(SettingKeys.Hotkeys.Stop))
            {
                appSettings.StopHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Stop], stop);
            }

            if (settings.ContainsKey(SettingKeys.Hotkeys.Open))
            {
                appSettings.OpenHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Open], open);
            }

            if (settings.ContainsKey(SettingKeys.Hotkeys.Note))
            {
                appSettings.NoteHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Note], note);
            }

            if (settings.ContainsKey(SettingKeys.Hotkeys.Snap))
            {
                appSettings.SnapHotKey = FromHotKeyXml((string)settings[SettingKeys.Hotkeys.Snap], snap);
            }
        }

        private void LoadTrackers(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.Trackers.Connections))
            {
                // Add-on text is optional. An empty string makes LegacyConverter give old-layout
                // connections no add-on settings, and the newer list format does not use it at
                // all.
                string trackerAddons = string.Empty;
                if (settings.ContainsKey(SettingKeys.Trackers.Addons))
                {
                    trackerAddons = (string)settings[SettingKeys.Trackers.Addons];
                }

                appSettings.PublisherConnections = FromPublisherConnectionsXml(
                    (string)settings[SettingKeys.Trackers.Connections],
                    trackerAddons);
            }
        }

        private void LoadSystemInfos(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.SystemInfos.EnvironmentInformations))
            {
                // Unreadable information replaces the current value with the default information,
                // not with the previous setting.
                appSettings.EnvironmentInfo = FromEnvironmentInfoXml((string)settings[SettingKeys.SystemInfos.EnvironmentInformations]);
            }
        }

        private void LoadProxySetting(AppSettings appSettings, IDictionary<string, object> settings)
        {
            if (settings.ContainsKey(SettingKeys.ProxySetting.Proxy))
            {
                // Unreadable proxy XML likewise replaces the current proxy with the Auto-detect
                // default.
                appSettings.ProxySetting = FromProxySettingXml((string)settings[SettingKeys.ProxySetting.Proxy]);
            }
        }

        #endregion

        #region Convert
        /// <summary>
        /// The stored Password is decrypted into RawPassword once the XML is read. Blank or
        /// unreadable XML gives a proxy set to Auto detection with nothing else filled in.
        /// </summary>
        private ProxySetting FromProxySettingXml(string xml)
        {
            ProxySetting ps;
            if (!string.IsNullOrEmpty(xml) && MappingUtils.TryToObject(xml, out ps))
            {
                if (!string.IsNullOrEmpty(ps.Password))
                {
                    ps.RawPassword = EncryptionUtils.Decrypt(ps.Password);
                }

                return ps;
            }

            ps = new ProxySetting { DetectOption = DetectOption.Auto };
            return ps;
        }

        /// <summary>
        /// Text that LegacyConverter recognises, i.e. text containing "Trackers", is parsed as the
        /// old layout. Anything else is read as a serialized list, and blank or unreadable text
        /// gives an empty list. Both paths end in UpgradeAddonSettings. trackerAccounts must not be
        /// null, since LegacyConverter calls Contains on it first.
        /// </summary>
        private List<PublisherConnectionSetting> FromPublisherConnectionsXml(string trackerAccounts, string trackerAddons)
        {
            var x = LegacyConverter.ToPublisherConnectionSettings(trackerAccounts, trackerAddons);
            // ToList makes a new list from the converter's result before the upgrade.
            if (x != null) { return UpgradeAddonSettings(x.ToList()); }

            List<PublisherConnectionSetting> trackers;
            if (string.IsNullOrWhiteSpace(trackerAccounts) ||
                !MappingUtils.TryToObject(trackerAccounts, out trackers))
            {
                trackers = new List<PublisherConnectionSetting>();
            }

            return UpgradeAddonSettings(trackers);
        }

        /// <summary>
        /// A connection's stored publisher settings in an older format are upgraded as they are
        /// loaded or imported: TFS and VersionOne settings still under their old key are
        /// reconfigured, the others go through their publisher's format upgrades.
        /// </summary>
        private static List<PublisherConnectionSetting> UpgradeAddonSettings(List<PublisherConnectionSetting> connections)
        {
            // Connections with no add-on settings or no publisher name are left as they are. Each
            // dictionary is copied before the upgrade. "tfs" is tested before "VersionOne", so a
            // dictionary holding both keys goes to the first reconfigurer.
            foreach (var connection in connections.Where(c => c.AddonSettings != null && c.PublisherName != null))
            {
                var settings = new Dictionary<string, string>(connection.AddonSettings);
                connection.AddonSettings = settings.ContainsKey("tfs") ? new global::A.TfsReconfigurer().Reconfigure(connection.ConnectionName, settings)
                    : settings.ContainsKey("VersionOne") ? new global::A.VersionOneReconfigurer().Reconfigure(connection.ConnectionName, settings)
                    : global::A.UpgradeFactory.Upgrade(connection.PublisherName, connection.ConnectionName, settings);
            }

            // The connections were changed in place, and the same list comes back.
            return connections;
        }

        /// <summary>
        /// A null, empty or unreadable value returns defaultHotKey itself, so the caller gets the
        /// instance passed in rather than a copy.
        /// </summary>
        private HotKey FromHotKeyXml(string xml, HotKey defaultHotKey)
        {
            HotKey hotkey = null;

            if (string.IsNullOrEmpty(xml) ||
                !MappingUtils.TryToObject(xml, out hotkey))
            {
                hotkey = defaultHotKey;
            }

            return hotkey;
        }

        private EnvironmentInformation FromEnvironmentInfoXml(string xml)
        {
            EnvironmentInformation info;
            if (!string.IsNullOrEmpty(xml))
            {
                if (MappingUtils.TryToObject(xml, out info))
                {
                    return info;
                }
            }

            // The default turns on every system information flag, with empty other information and
            // an empty application list.
            info = new EnvironmentInformation();
            info.SystemInformation = new SystemInformation
            {
                IncludeAdo = true,
                IncludeAvailableRam = true,
                IncludeCpu = true,
                IncludeIe = true,
                IncludeOs = true,
                IncludeSolreVanVersion = true,
                IncludeRam = true,
                IncludeUser = true,
            };
            info.OtherInformation = new OtherInformation();
            info.ApplicationInformations = new System.Collections.ObjectModel.Collection<ApplicationInformation>();
            return info;
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric text; null, empty or
        /// unknown text gives defaultValue. For example, "Restarted" yields
        /// TraceStepNumbering.Restarted, while "restarted" yields the default passed in.
        /// </summary>
        private T GetEnumValue<T>(string xml, T defaultValue)
            where T : struct
        {
            T enumValue;
            if (!Enum.TryParse(xml, out enumValue))
            {
                enumValue = defaultValue;
            }

            return enumValue;
        }
        #endregion
    }
}
