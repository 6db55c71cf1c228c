namespace Brarozo.Shell.Services.Dropbox
{
    public interface IDropboxAdapter
    {
        /// <summary>
        /// The remote path comes first and the local file path second. Both are strings, so the
        /// compiler will not catch them being swapped.
        /// </summary>
        string UploadFile(string path, string localFilePath);

        void RevokeToken(string accountId);
    }
}
