/*
 * Exposes strings from the embedded Resources resource set; each property asks one shared
 * ResourceManager for its key in Culture. The manager is created on first use and every read goes
 * through it, so nothing is cached here and a Culture change shows at the next read. When Culture
 * is null the manager uses the thread's current UI culture and falls back to the neutral
 * resources; a key missing from all of them yields null rather than throwing.
 */
namespace Brarozo.Shell.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's plain strings (Resources.resx). One property per string, in the order of
    /// the .resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Null until the ResourceManager property first runs, then kept for the life of the
        /// process.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must equal the manifest name of the embedded resources; if it
                    // differs, lookups fail with a missing-resource error instead of returning
                    // null.
                    resourceMan = new ResourceManager("Brarozo.Shell.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Null by default, meaning the thread's UI culture; setting it forces one culture for
        /// every property below.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Lookup uses the literal key, not the property name, so renaming a property is harmless
        /// while changing the literal breaks the match with the .resx entry.
        /// </summary>
        internal static string ExportName
        {
            get { return ResourceManager.GetString("ExportName", Culture); }
        }

        internal static string ImportName
        {
            get { return ResourceManager.GetString("ImportName", Culture); }
        }

        internal static string ImportSettingsMessageChangeNeedToRestartToBeActive
        {
            get { return ResourceManager.GetString("ImportSettingsMessageChangeNeedToRestartToBeActive", Culture); }
        }

        internal static string ProxyAddressRequired
        {
            get { return ResourceManager.GetString("ProxyAddressRequired", Culture); }
        }

        internal static string ProxyPortInvalid
        {
            get { return ResourceManager.GetString("ProxyPortInvalid", Culture); }
        }

        /// <summary>
        /// Returned as plain text; turning it into a Uri is left to the caller.
        /// </summary>
        internal static string SettingExportIconUri
        {
            get { return ResourceManager.GetString("SettingExportIconUri", Culture); }
        }

        internal static string SettingImportIconUri
        {
            get { return ResourceManager.GetString("SettingImportIconUri", Culture); }
        }

        /// <summary>
        /// Read anew on every call, so two calls can give different text if Culture changes between
        /// them.
        /// </summary>
        internal static string SettingsFileFilter
        {
            get { return ResourceManager.GetString("SettingsFileFilter", Culture); }
        }

        internal static string SettingsFileName
        {
            get { return ResourceManager.GetString("SettingsFileName", Culture); }
        }

        /// <summary>
        /// Matched exactly as written, capitals included: ResourceManager does not ignore case
        /// unless IgnoreCase is set.
        /// </summary>
        internal static string TRACKER_TRACE_STEPS_CANDIDATES
        {
            get { return ResourceManager.GetString("TRACKER_TRACE_STEPS_CANDIDATES", Culture); }
        }

        internal static string TRACKER_TRACE_STEPS_CANDIDATE_CHANGE_INSTRUCTIONS
        {
            get { return ResourceManager.GetString("TRACKER_TRACE_STEPS_CANDIDATE_CHANGE_INSTRUCTIONS", Culture); }
        }
    

        /// <summary>
        /// Keys with trailing or doubled underscores are matched as written, underscores included.
        /// </summary>
        internal static string PublisherConnectionView_Connection_verified_
        {
            get { return ResourceManager.GetString("PublisherConnectionView_Connection_verified_", Culture); }
        }

        internal static string PublisherConnectionView_OnViewLoaded_Add_New_Connection
        {
            get { return ResourceManager.GetString("PublisherConnectionView_OnViewLoaded_Add_New_Connection", Culture); }
        }

        internal static string PublisherConnectionView_OnViewLoaded_Edit__0__Connection
        {
            get { return ResourceManager.GetString("PublisherConnectionView_OnViewLoaded_Edit__0__Connection", Culture); }
        }

        internal static string PublisherConnectionView_SelectConnection_Invalid_provider_name___0_
        {
            get { return ResourceManager.GetString("PublisherConnectionView_SelectConnection_Invalid_provider_name___0_", Culture); }
        }

        internal static string PublisherConnectionView_VerifyConnectionName
        {
            get { return ResourceManager.GetString("PublisherConnectionView_VerifyConnectionName", Culture); }
        }

        internal static string PublishingContext_UploadToDropbox_Not_connected_to_dropbox
        {
            get { return ResourceManager.GetString("PublishingContext_UploadToDropbox_Not_connected_to_dropbox", Culture); }
        }

        internal static string TitleDefault
        {
            get { return ResourceManager.GetString("TitleDefault", Culture); }
        }

        internal static string TitleApplicationName
        {
            get { return ResourceManager.GetString("TitleApplicationName", Culture); }
        }

        internal static string ApplicationName
        {
            get { return ResourceManager.GetString("ApplicationName", Culture); }
        }

        /// <summary>
        /// The extension strings come back exactly as stored; any dot or casing they carry is
        /// whatever the resources hold.
        /// </summary>
        internal static string ApplicationDocumentExtension
        {
            get { return ResourceManager.GetString("ApplicationDocumentExtension", Culture); }
        }

        internal static string ExtensionDoc
        {
            get { return ResourceManager.GetString("ExtensionDoc", Culture); }
        }

        internal static string ExtensionPdf
        {
            get { return ResourceManager.GetString("ExtensionPdf", Culture); }
        }

        internal static string JpgExtension
        {
            get { return ResourceManager.GetString("JpgExtension", Culture); }
        }

        internal static string BrarozoExportableFileFilter
        {
            get { return ResourceManager.GetString("BrarozoExportableFileFilter", Culture); }
        }

        internal static string ApplicationExportableFileFilter
        {
            get { return ResourceManager.GetString("ApplicationExportableFileFilter", Culture); }
        }

        internal static string UnsupportedFileFormat
        {
            get { return ResourceManager.GetString("UnsupportedFileFormat", Culture); }
        }

        internal static string WaitingMessageLoadingTitle
        {
            get { return ResourceManager.GetString("WaitingMessageLoadingTitle", Culture); }
        }

        internal static string WaitingMessageSavingTitle
        {
            get { return ResourceManager.GetString("WaitingMessageSavingTitle", Culture); }
        }

        internal static string WaitingMessageExportingTitle
        {
            get { return ResourceManager.GetString("WaitingMessageExportingTitle", Culture); }
        }

        internal static string InvalidApiActiontrace4DoawtFile
        {
            get { return ResourceManager.GetString("InvalidApiActiontrace4DoawtFile", Culture); }
        }

        internal static string ActiontraceWarningDocumentIsNotSaved
        {
            get { return ResourceManager.GetString("ActiontraceWarningDocumentIsNotSaved", Culture); }
        }

        internal static string WarningFileNameIsEmpty
        {
            get { return ResourceManager.GetString("WarningFileNameIsEmpty", Culture); }
        }

        internal static string WarningMessageImageFileMissingTitle
        {
            get { return ResourceManager.GetString("WarningMessageImageFileMissingTitle", Culture); }
        }

        internal static string WarningPublisherConnectionNotConfigured
        {
            get { return ResourceManager.GetString("WarningPublisherConnectionNotConfigured", Culture); }
        }

        internal static string ActiontraceMenuAndPublisherActionsFileTypeSelected
        {
            get { return ResourceManager.GetString("ActiontraceMenuAndPublisherActionsFileTypeSelected", Culture); }
        }

        internal static string ActiontraceViaEmail
        {
            get { return ResourceManager.GetString("ActiontraceViaEmail", Culture); }
        }

        internal static string ActiontracePngImages
        {
            get { return ResourceManager.GetString("ActiontracePngImages", Culture); }
        }

        internal static string ActiontraceSubmittedTo
        {
            get { return ResourceManager.GetString("ActiontraceSubmittedTo", Culture); }
        }

        internal static string ActiontraceUrl
        {
            get { return ResourceManager.GetString("ActiontraceUrl", Culture); }
        }

        internal static string SubmitSuccessMessage
        {
            get { return ResourceManager.GetString("SubmitSuccessMessage", Culture); }
        }

        /// <summary>
        /// These format strings are returned raw; filling them in is the caller's job.
        /// </summary>
        internal static string SubmitSuccessRecordIdAndUrlFormat
        {
            get { return ResourceManager.GetString("SubmitSuccessRecordIdAndUrlFormat", Culture); }
        }

        internal static string SubmitSuccessRecordUrlFormat
        {
            get { return ResourceManager.GetString("SubmitSuccessRecordUrlFormat", Culture); }
        }

        internal static string SubmitSuccessRecordIdFormat
        {
            get { return ResourceManager.GetString("SubmitSuccessRecordIdFormat", Culture); }
        }

        /// <summary>
        /// Key and value are two separate entries, each read on its own.
        /// </summary>
        internal static string QZenoSubmitCountKey
        {
            get { return ResourceManager.GetString("QZenoSubmitCountKey", Culture); }
        }

        internal static string QZenoSubmitCountValue
        {
            get { return ResourceManager.GetString("QZenoSubmitCountValue", Culture); }
        }

        internal static string SubmitCountValueFormat
        {
            get { return ResourceManager.GetString("SubmitCountValueFormat", Culture); }
        }

        /// <summary>
        /// Like every property here, this returns null when the key is in none of the cultures
        /// searched, so callers that display it need to handle null.
        /// </summary>
        internal static string RegistryErrorTryAgain
        {
            get { return ResourceManager.GetString("RegistryErrorTryAgain", Culture); }
        }
    }
}
