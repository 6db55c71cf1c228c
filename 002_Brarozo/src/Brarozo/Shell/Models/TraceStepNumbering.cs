namespace Brarozo.Shell.Models
{
    /// <summary>
    /// Restarted is 0, so it applies whenever the value is left unset.
    /// </summary>
    public enum TraceStepNumbering
    {
        Restarted,
        Continuous
    }
}
