namespace Brarozo.Shell.Models
{
    /// <summary>
    /// Members are implicitly 0 to 2 in order, so inserting one renumbers the members after it.
    /// </summary>
    public enum CaptureMode
    {
        Desktop,
        Application,
        Form,
        /// <summary>
        /// The whole screen, as Desktop.
        /// </summary>
        Screen = Desktop
    }
}
