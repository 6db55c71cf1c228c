/*
 * Flags that choose which setting groups go into an export: editor, output, hotkeys, system info,
 * snapshot mode, trackers and proxy. Tracker credentials, tracker fields and proxy credentials
 * each have their own flag, and nothing here ties them to their parent flag.
 */
namespace Brarozo.Shell.Models
{
    class ExportContent
    {
        public ExportContent()
        {
        }

        public bool IncludedEditorSettings { get; set; }

        public bool IncludedOutputSettings { get; set; }

        public bool IncludedHotkeys { get; set; }

        public bool IncludedSystemInfo { get; set; }

        public bool IncludedSnapshotMode { get; set; }
        

        // tracker settings        
        public bool IncludedTrackers { get; set; }

        public bool IncludedTrackerCredentials { get; set; }

        public bool IncludedTrackerFields { get; set; }

        // proxy settings        
        public bool IncludedProxy { get; set; }

        public bool IncludedProxyCredential{ get; set; }
    }
}
