/*
 * Wraps a DropNetClient that already carries the user's token and secret. It uploads local files
 * into folders under the /solreVan root and returns a share link, and it deletes files by the same
 * rooted path.
 */
using System;
using System.Linq;
using Brarozo.Shell.Services.Dropbox;
using A;
using DropNet;
using DropNet.Models;
using System.IO;

namespace A
{
    /// <summary>
    /// A wrapper around the DropNet client providing simple functionality for uploading and deleting files from Dropbox
    /// 
    /// This is written as an adapter to allow us to change the underlying Dropbox library with minimal code changes
    /// </summary>
    class DropboxAdapter : IDropboxAdapter
    {
        /// <summary>
        /// Format pattern: destinationPath reports becomes /solreVan/reports.
        /// </summary>
        private const string DROPBOX_ROOT_PATH = "/solreVan/{0}";
        private readonly DropNetClient _client;

        public DropboxAdapter(string appKey, string appSecret, string appTokenSecret, string appToken)
        {
            _client = new DropNetClient(appKey, appSecret) { UserLogin = new UserLogin() { Secret = appTokenSecret, Token = appToken } };
        }

        public string UploadFile(string sourceFilePath, string destinationPath)
        {
            using (FileStream dropboxFileStream = File.OpenRead(sourceFilePath))
            {
                string fullDropboxPath = string.Format(DROPBOX_ROOT_PATH, destinationPath);

                // The uploaded file keeps the source file's name inside the destination folder.
                MetaData metaData = _client.UploadFile(fullDropboxPath, Path.GetFileName(sourceFilePath), dropboxFileStream);
                // A null result or empty path counts as failure. The share link is then requested
                // for the path Dropbox reports, not the one sent.
                if (metaData == null || string.IsNullOrEmpty(metaData.Path))
                    throw new Exception("Error uploading file, please try again");

                return _client.GetShare(metaData.Path).Url;
            }
        }

        public void DeleteFile(string destinationPath)
        {
            string fullDropboxPath = string.Format(DROPBOX_ROOT_PATH, destinationPath);
            _client.DeleteAsync(fullDropboxPath, null, null);
        }
    }
}
