namespace solreVan.Publishing.Contracts.Dialogs
{
    // The shell maps these by property name onto its dialog view models.

    public class OpenFileDialogParameter
    {
        public bool MultiSelect { get; set; }
    }

    public class SaveFileDialogParameter
    {
        public string Filter { get; set; }
        public string FileName { get; set; }
    }

    public class OpenFolderDialogParameter
    {
        public string SelectedPath { get; set; }
    }

    /// <summary>
    /// ImageQuality is the quality's name as the save-as dialog shows it (an AttachmentImageQuality
    /// name).
    /// </summary>
    public class SaveAsDialogResult
    {
        public string FileName { get; set; }
        public string ImageQuality { get; set; }
    }

    public enum DialogIcon
    {
        Info,
        Error,
        Question,
        Warning
    }
}
