/*
 * Flags, one per part of the settings, recording which parts an export contains; all start false,
 * so a new instance describes an export that includes nothing.
 */
namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// Which parts of the settings an export holds.
    /// </summary>
    internal class PartialOptionSettings
    {
        public bool IncludedEditorSettings { get; set; }

        public bool IncludedOutputSettings { get; set; }

        public bool IncludedHotkeys { get; set; }

        public bool IncludedSystemInfo { get; set; }

        public bool IncludedTrackers { get; set; }

        public bool IncludedTrackerCredentials { get; set; }

        public bool IncludedTrackerFields { get; set; }

        public bool IncludedProxy { get; set; }

        public bool IncludedProxyCredential { get; set; }
    }
}
