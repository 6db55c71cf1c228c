/*
 * Each key is its group's name, a dot, then the setting's name, so keys in different groups never
 * collide even when the setting names match.
 */
namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// The keys of exported settings, one group per part of the settings.
    /// </summary>
    internal static class SettingKeys
    {
        public static class Editor
        {
            /// <summary>
            /// These names match the AppSettings properties they go with, e.g.
            /// Editor.DefaultFontSize for DefaultFontSize.
            /// </summary>
            public const string DefaultFontType = "Editor.DefaultFontType";
            public const string DefaultFontSize = "Editor.DefaultFontSize";
            public const string DefaultBorderSize = "Editor.DefaultBorderSize";
            public const string DefaultBorderColor = "Editor.DefaultBorderColor";
            public const string DefaultBackgroundColor = "Editor.DefaultBackgroundColor";
            public const string DefaultFontColor = "Editor.DefaultFontColor";
        }

        public static class Output
        {
            public const string DefaultSaveLocation = "Output.DefaultSaveLocation";
            public const string DefaultExportFormat = "Output.DefaultExportFormat";
            public const string DefaultImageQuality = "Output.DefaultImageQuality";
            public const string IncludeHeaderInOutput = "Output.IncludeHeaderInOutput";
            public const string IncludeFooterInOutput = "Output.IncludeFooterInOutput";
            public const string IncludeTraceStepsInTrackers = "Output.IncludeTraceStepsInTrackers";
            /// <summary>
            /// Unlike its neighbours, this key's name matches no AppSettings property.
            /// </summary>
            public const string TraceStepNumbering = "Output.TraceStepNumbering";
            public const string ShowTimestamp = "Output.ShowTimestamp";
        }

        public static class Hotkeys
        {
            /// <summary>
            /// These keys drop the HotKey ending of the AppSettings names, so Hotkeys.Record goes
            /// with RecordHotKey.
            /// </summary>
            public const string Record = "Hotkeys.Record";
            public const string Open = "Hotkeys.Open";
            public const string Stop = "Hotkeys.Stop";
            public const string Pause = "Hotkeys.Pause";
            public const string Note = "Hotkeys.Note";
            public const string Snap = "Hotkeys.Snap";
        }

        public static class Trackers
        {
            public const string Connections = "Trackers.Connections";
            /// <summary>
            /// AppSettings has no property of this name; Connections matches the
            /// PublisherConnections list.
            /// </summary>
            public const string Addons = "Trackers.Addons";
        }

        public static class SystemInfos
        {
            public const string EnvironmentInformations = "SystemInfos.EnvironmentInformations";
        }

        /// <summary>
        /// Inside SettingKeys the simple name ProxySetting means this nested class, not the model
        /// type of the same name.
        /// </summary>
        public static class ProxySetting
        {
            public const string Proxy = "ProxySetting.Proxy";
        }
    }
}
