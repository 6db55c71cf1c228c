/*
 * Stores every setting in one dictionary keyed by property name: each getter and setter passes its
 * own name, supplied by CallerMemberName, to Get or Set. Set writes the value and raises a change
 * notice under that name, which keeps bound views current. A property never assigned reads as its
 * type's default: null for strings, arrays and lists, 0 for numbers, false for flags, Point.Empty
 * or Color.Empty for the drawing types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.PresentationFramework;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services.Exporting;

namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// The program's settings in memory (Global.AppSettings), filled from the stored settings by
    /// OptionSettingsService. The settings window binds to it, so each change is announced.
    /// </summary>
    internal class AppSettings : PropertyChangedBase
    {
        /// <summary>
        /// Only Set writes here, always from the property of the same name and type, so the cast in
        /// Get matches what was stored; value types are boxed on the way in.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public System.Drawing.Point ControlViewPosition { get { return Get<System.Drawing.Point>(); } set { Set(value); } }

        public HotKey RecordHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public HotKey OpenHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public HotKey StopHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public HotKey PauseHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public HotKey NoteHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public HotKey SnapHotKey { get { return Get<HotKey>(); } set { Set(value); } }

        public string DefaultSaveLocation { get { return Get<string>(); } set { Set(value); } }

        public ExportFormat DefaultExportFormat { get { return Get<ExportFormat>(); } set { Set(value); } }

        public ImageQuality DefaultImageQuality { get { return Get<ImageQuality>(); } set { Set(value); } }

        public string DefaultFontType { get { return Get<string>(); } set { Set(value); } }

        public float DefaultFontSize { get { return Get<float>(); } set { Set(value); } }

        public float DefaultBorderSize { get { return Get<float>(); } set { Set(value); } }

        public System.Drawing.Color DefaultBorderColor { get { return Get<System.Drawing.Color>(); } set { Set(value); } }

        public System.Drawing.Color DefaultBackgroundColor { get { return Get<System.Drawing.Color>(); } set { Set(value); } }

        public System.Drawing.Color DefaultFontColor { get { return Get<System.Drawing.Color>(); } set { Set(value); } }

        public bool TraceStepRestartAtOne { get { return Get<bool>(); } set { Set(value); } }

        public bool IncludeTraceStepsInTrackers { get { return Get<bool>(); } set { Set(value); } }

        public string[] SelectedProcessNames { get { return Get<string[]>(); } set { Set(value); } }

        public bool DisplayLicenseExpirationReminder { get { return Get<bool>(); } set { Set(value); } }

        public int LastSavedExtensionIndex { get { return Get<int>(); } set { Set(value); } }

        public int TrackerVerificationTimeout { get { return Get<int>(); } set { Set(value); } }

        public int TrackerSubmissionTimeout { get { return Get<int>(); } set { Set(value); } }

        public string SelectedTrackerName { get { return Get<string>(); } set { Set(value); } }

        public int LastSavedExportedImageQualityIndex { get { return Get<int>(); } set { Set(value); } }

        public bool KeepScreens { get { return Get<bool>(); } set { Set(value); } }

        public int LastScreensKept { get { return Get<int>(); } set { Set(value); } }

        public bool ShowTimestamp { get { return Get<bool>(); } set { Set(value); } }

        public bool IncludeFooterInOutput { get { return Get<bool>(); } set { Set(value); } }

        public bool IncludeHeaderInOutput { get { return Get<bool>(); } set { Set(value); } }

        public EnvironmentInformation EnvironmentInfo { get { return Get<EnvironmentInformation>(); } set { Set(value); } }

        public CaptureAction DefaultCaptureAction { get { return Get<CaptureAction>(); } set { Set(value); } }

        public List<PublisherConnectionSetting> PublisherConnections { get { return Get<List<PublisherConnectionSetting>>(); } set { Set(value); } }

        public ProxySetting ProxySetting { get { return Get<ProxySetting>(); } set { Set(value); } }

        public string DropboxUserId { get { return Get<string>(); } set { Set(value); } }

        public string DropboxEmail { get { return Get<string>(); } set { Set(value); } }

        public string DropboxAccessToken { get { return Get<string>(); } set { Set(value); } }

        /// <summary>
        /// The Dropbox access secret as stored: encrypted.
        /// </summary>
        public string EncryptedDropboxAccessSecret { get { return Get<string>(); } set { Set(value); } }

        /// <summary>
        /// The Dropbox access secret in plain text, kept encrypted in EncryptedDropboxAccessSecret.
        /// </summary>
        public string DropboxAccessSecret
        {
            // Null or empty is returned as is with no decryption attempted; any other value is
            // decrypted anew on every read.
            get { return string.IsNullOrEmpty(EncryptedDropboxAccessSecret) ? EncryptedDropboxAccessSecret : EncryptionUtils.Decrypt(EncryptedDropboxAccessSecret); }
            // The write goes through EncryptedDropboxAccessSecret, so the change notice names that
            // property, not DropboxAccessSecret.
            set { EncryptedDropboxAccessSecret = string.IsNullOrEmpty(value) ? value : EncryptionUtils.Encrypt(value); }
        }

        /// <summary>
        /// The connection marked as default, or null.
        /// </summary>
        public PublisherConnectionSetting DefaultPublisherConnection
        {
            // Takes the first connection flagged IsDefault in list order; null when the list is
            // unset, empty or has no flag. Being computed, it raises no change notice of its own.
            get { return PublisherConnections == null ? null : PublisherConnections.FirstOrDefault(c => c.IsDefault); }
        }

        /// <summary>
        /// name arrives as the calling property's name, e.g. DefaultFontSize; a missing entry gives
        /// default(T), so an unset float reads 0.
        /// </summary>
        private T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores and notifies even when the value is unchanged. Lists and arrays are kept by
        /// reference, so changing their items in place raises no notice.
        /// </summary>
        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            _values[name] = value;
            NotifyOfPropertyChange(name);
        }
    }
}
