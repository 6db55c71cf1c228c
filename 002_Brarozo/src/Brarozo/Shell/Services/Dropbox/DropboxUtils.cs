/*
 * Supplies the application's Dropbox key and secret, set once by the static constructor, and
 * builds DropNet clients from them. GetClient returns a new client on every call with no UserLogin
 * set here, unlike DropboxAdapter, which attaches a token and secret.
 */
using DropNet;

namespace Brarozo.Shell.Services.Dropbox
{
    public static class DropboxUtils
    {
        private const string EncryptedAppKey = "YOUR_ENCRYPTED_APP_KEY";
        private const string EncryptedAppSecret = "YOUR_ENCRYPTED_APP_SECRET";

        /// <summary>
        /// The app's Dropbox key and secret are not in the source, only placeholders: they are
        /// used as they stand, with no decoding (the DropNet stand-in serves one local app).
        /// </summary>
        static DropboxUtils()
        {
            AppKey = "YOUR_ENCRYPTED_DROPBOX_APP_KEY";
            AppSecret = "YOUR_ENCRYPTED_DROPBOX_APP_SECRET";
        }

        /// <summary>
        /// Private setters leave the static constructor as the only writer.
        /// </summary>
        public static string AppKey { get; private set; }
        public static string AppSecret { get; private set; }

        public static DropNetClient GetClient()
        {
            DropNetClient client = new DropNetClient(AppKey, AppSecret);
            return client;
        }
    }
}
