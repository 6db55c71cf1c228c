namespace Brarozo.Shell.Services.Dropbox
{
    public interface IDropboxAdapter
    {
        /// <summary>
        /// The local file path comes first and the remote folder second; returns a link to the
        /// stored file.
        /// </summary>
        string UploadFile(string sourceFilePath, string destinationPath);

        void DeleteFile(string destinationPath);
    }
}
