namespace Brarozo.Shell.Models
{
    /// <summary>
    /// The direction a scroll capture of a snapshot region scrolls in.
    /// </summary>
    internal enum AreaScroll
    {
        Horizontal,
        Vertical
    }
}
