namespace Brarozo.Shell.Infrastructure.Dialogs
{
    /// <summary>
    /// The file chosen in the save-as dialog, and the image quality's name.
    /// </summary>
    public class SaveAsDialogResult
    {
        public string FileName { get; set; }

        public string ImageQuality { get; set; }
    }
}
