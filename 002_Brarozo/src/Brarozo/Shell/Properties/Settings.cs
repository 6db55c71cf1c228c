/*
 * Declares the program's user-scoped settings on ApplicationSettingsBase. Each property reads and
 * writes the base indexer under its own name and casts the stored object back to the declared
 * type. When user.config has no value, the attribute's default text is converted to that type. One
 * static instance is shared by every caller, and changes reach disk only when the inherited Save
 * is called. Colors is a static, unstored list for the colour pickers.
 */
namespace Brarozo.Shell.Properties
{
    /// <summary>
    /// The stored user settings (user.config), as strings and XML where the value is an object.
    /// OptionSettingsService turns them into Global.AppSettings and back.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once when the type initializes. Synchronized hands back this same object marked
        /// for locked access to its values, which is why the cast back to Settings works.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// The same instance on every call. A value set through it is held in memory until Save
        /// writes user.config, and Reload drops unsaved changes.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The colours the colour pickers offer (System.Windows.Media.Color); a transparent one
        /// is left out of text pickers.
        /// </summary>
        public static global::System.Collections.IEnumerable Colors
        {
            // Builds a new array on each read, so a caller that changes its copy leaves later
            // reads unchanged. The list is static and has no setting attribute, so it is never
            // written to user.config.
            get
            {
                // Ten entries, with Transparent first, so a text picker that leaves out the
                // transparent colour can skip the first item.
                return new[]
                {
                    global::System.Windows.Media.Colors.Transparent, global::System.Windows.Media.Colors.Black,
                    global::System.Windows.Media.Colors.White, global::System.Windows.Media.Colors.Gray,
                    global::System.Windows.Media.Colors.Red, global::System.Windows.Media.Colors.Orange,
                    global::System.Windows.Media.Colors.Yellow, global::System.Windows.Media.Colors.Green,
                    global::System.Windows.Media.Colors.Blue, global::System.Windows.Media.Colors.Purple
                };
            }
        }

        /// <summary>
        /// Every setting below follows this pattern: UserScopedSetting makes the value per user and
        /// writable, and DefaultSettingValue gives the text to convert when nothing is stored yet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultSaveLocation
        {
            // The indexer key must match the property name exactly; an unknown name makes the base
            // class throw instead of returning null.
            get { return ((string)(this["DefaultSaveLocation"])); }
            set { this["DefaultSaveLocation"] = value; }
        }

        /// <summary>
        /// Kept as text, not as an enum, so an existing user.config keeps whatever name it was
        /// saved with; a name the reading code no longer knows has to be handled there.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Word2007")]
        public string DefaultExportFormat
        {
            get { return ((string)(this["DefaultExportFormat"])); }
            set { this["DefaultExportFormat"] = value; }
        }

        /// <summary>
        /// The default text is the name of an image quality value; WindowUtils.ShowSaveAsDialog
        /// passes Models.ImageQuality.Medium.ToString(), which gives this same text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Medium")]
        public string DefaultImageQuality
        {
            get { return ((string)(this["DefaultImageQuality"])); }
            set { this["DefaultImageQuality"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial")]
        public string DefaultFontType
        {
            get { return ((string)(this["DefaultFontType"])); }
            set { this["DefaultFontType"] = value; }
        }

        /// <summary>
        /// The default text "12" is converted to the float 12. The getter casts the stored object
        /// to float, so a value of another boxed type set through the indexer would fail here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public float DefaultFontSize
        {
            get { return ((float)(this["DefaultFontSize"])); }
            set { this["DefaultFontSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public float DefaultBorderSize
        {
            get { return ((float)(this["DefaultBorderSize"])); }
            set { this["DefaultBorderSize"] = value; }
        }

        /// <summary>
        /// The converter for System.Drawing.Color turns "Red" into the named colour Red. This is
        /// the drawing colour, not Models.Color or the WPF colours in Colors, so callers convert
        /// between them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color DefaultBorderColor
        {
            get { return ((global::System.Drawing.Color)(this["DefaultBorderColor"])); }
            set { this["DefaultBorderColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color DefaultBackgroundColor
        {
            get { return ((global::System.Drawing.Color)(this["DefaultBackgroundColor"])); }
            set { this["DefaultBackgroundColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color DefaultFontColor
        {
            get { return ((global::System.Drawing.Color)(this["DefaultFontColor"])); }
            set { this["DefaultFontColor"] = value; }
        }

        /// <summary>
        /// Stored as a name, like the export format, with "Continuous" as the default text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Continuous")]
        public string TraceStepNumbering
        {
            get { return ((string)(this["TraceStepNumbering"])); }
            set { this["TraceStepNumbering"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeTraceStepsInTrackers
        {
            get { return ((bool)(this["IncludeTraceStepsInTrackers"])); }
            set { this["IncludeTraceStepsInTrackers"] = value; }
        }

        /// <summary>
        /// The point converter parses "0, 0" into X = 0 and Y = 0. Nothing here keeps the point on
        /// a current screen.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point ControlViewPosition
        {
            get { return ((global::System.Drawing.Point)(this["ControlViewPosition"])); }
            set { this["ControlViewPosition"] = value; }
        }

        /// <summary>
        /// Holds several process names in a single string; splitting and joining them is left to
        /// the code that reads and writes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedProcessNames
        {
            get { return ((string)(this["SelectedProcessNames"])); }
            set { this["SelectedProcessNames"] = value; }
        }

        /// <summary>
        /// The default text "True" becomes the bool true, so the reminder is on until the user
        /// turns it off.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayLicenseExpirationReminder
        {
            get { return ((bool)(this["DisplayLicenseExpirationReminder"])); }
            set { this["DisplayLicenseExpirationReminder"] = value; }
        }

        /// <summary>
        /// A stored index with default 1. Nothing here checks it against the length of the list it
        /// selects from, so a reader must check the range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LastSavedExtensionIndex
        {
            get { return ((int)(this["LastSavedExtensionIndex"])); }
            set { this["LastSavedExtensionIndex"] = value; }
        }

        /// <summary>
        /// The default text "30000" becomes the int 30000. No bound is enforced here, so zero or a
        /// negative value reaches the caller unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int TrackerVerificationTimeout
        {
            get { return ((int)(this["TrackerVerificationTimeout"])); }
            set { this["TrackerVerificationTimeout"] = value; }
        }

        /// <summary>
        /// Same as the verification timeout, with the default int 60000 and no bound enforced.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int TrackerSubmissionTimeout
        {
            get { return ((int)(this["TrackerSubmissionTimeout"])); }
            set { this["TrackerSubmissionTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedTrackerName
        {
            get { return ((string)(this["SelectedTrackerName"])); }
            set { this["SelectedTrackerName"] = value; }
        }

        /// <summary>
        /// An index with default 1, unchecked here in the same way as LastSavedExtensionIndex.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LastSavedExportedImageQualityIndex
        {
            get { return ((int)(this["LastSavedExportedImageQualityIndex"])); }
            set { this["LastSavedExportedImageQualityIndex"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KeepScreens
        {
            get { return ((bool)(this["KeepScreens"])); }
            set { this["KeepScreens"] = value; }
        }

        /// <summary>
        /// Defaults to 0 and is stored separately from KeepScreens, so the two can be changed
        /// independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastScreensKept
        {
            get { return ((int)(this["LastScreensKept"])); }
            set { this["LastScreensKept"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowTimestamp
        {
            get { return ((bool)(this["ShowTimestamp"])); }
            set { this["ShowTimestamp"] = value; }
        }

        /// <summary>
        /// Header and footer inclusion are separate flags, and both default to true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeFooterInOutput
        {
            get { return ((bool)(this["IncludeFooterInOutput"])); }
            set { this["IncludeFooterInOutput"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeHeaderInOutput
        {
            get { return ((bool)(this["IncludeHeaderInOutput"])); }
            set { this["IncludeHeaderInOutput"] = value; }
        }

        /// <summary>
        /// An object held as serialized text, per the class summary; the default has nothing to
        /// deserialize, so a reader must expect that before parsing.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EnvironmentInfoSetting
        {
            get { return ((string)(this["EnvironmentInfoSetting"])); }
            set { this["EnvironmentInfoSetting"] = value; }
        }

        /// <summary>
        /// A mode name stored as text, with "Record" as the default text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Record")]
        public string DefaultCaptureMode
        {
            get { return ((string)(this["DefaultCaptureMode"])); }
            set { this["DefaultCaptureMode"] = value; }
        }

        /// <summary>
        /// Each of the six hot key settings from here holds one serialized Models.HotKey. Each is
        /// read and written independently, so two settings can hold the same combination unless the
        /// caller checks for that.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecordHotKey
        {
            get { return ((string)(this["RecordHotKey"])); }
            set { this["RecordHotKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenHotKey
        {
            get { return ((string)(this["OpenHotKey"])); }
            set { this["OpenHotKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StopHotKey
        {
            get { return ((string)(this["StopHotKey"])); }
            set { this["StopHotKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PauseHotKey
        {
            get { return ((string)(this["PauseHotKey"])); }
            set { this["PauseHotKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NoteHotKey
        {
            get { return ((string)(this["NoteHotKey"])); }
            set { this["NoteHotKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SnapHotKey
        {
            get { return ((string)(this["SnapHotKey"])); }
            set { this["SnapHotKey"] = value; }
        }

        /// <summary>
        /// Accounts, add-on settings and proxy are serialized objects kept as plain strings; the
        /// structure of each is decided by the code that writes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TrackerAccounts
        {
            get { return ((string)(this["TrackerAccounts"])); }
            set { this["TrackerAccounts"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TrackerAddonSettings
        {
            get { return ((string)(this["TrackerAddonSettings"])); }
            set { this["TrackerAddonSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxySetting
        {
            get { return ((string)(this["ProxySetting"])); }
            set { this["ProxySetting"] = value; }
        }

        /// <summary>
        /// The four Dropbox values are separate keys. Setting them all before calling Save keeps
        /// user.config from holding a mix of old and new account values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DropboxUserId
        {
            get { return ((string)(this["DropboxUserId"])); }
            set { this["DropboxUserId"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DropboxEmail
        {
            get { return ((string)(this["DropboxEmail"])); }
            set { this["DropboxEmail"] = value; }
        }

        /// <summary>
        /// Whatever text is set here is written to user.config as given; this class does not
        /// transform it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DropboxAccessToken
        {
            get { return ((string)(this["DropboxAccessToken"])); }
            set { this["DropboxAccessToken"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DropboxAccessSecret
        {
            get { return ((string)(this["DropboxAccessSecret"])); }
            set { this["DropboxAccessSecret"] = value; }
        }
    }
}
