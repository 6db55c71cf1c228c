namespace Brarozo.Shell.Models
{
    /// <summary>
    /// Restarted is 0, so it applies whenever the value is left unset.
    /// </summary>
    public enum TraceStepNumbering
    {
        Restarted,
        Continuous,
        /// <summary>
        /// The editor's names: StartAtOne and Bottom restart at one on each screen (Restarted);
        /// StartAtTwo runs on across the document (Continuous).
        /// </summary>
        StartAtOne = Restarted,
        Bottom = Restarted,
        StartAtTwo = Continuous
    }
}
