namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// Pack URIs of the shell's status images.
    /// </summary>
    internal static class ImageUri
    {
        public const string Checked = "pack://application:,,,/Brarozo;component/Resources/Images/checked.png";

        public const string Unchecked = "pack://application:,,,/Brarozo;component/Resources/Images/unchecked.png";
    }
}
