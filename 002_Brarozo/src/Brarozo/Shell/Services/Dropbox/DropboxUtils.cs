using DropNet;

namespace Brarozo.Shell.Services.Dropbox
{
    public static class DropboxUtils
    {
        private const string EncryptedAppKey = "YOUR_ENCRYPTED_APP_KEY";
        private const string EncryptedAppSecret = "YOUR_ENCRYPTED_APP_SECRET";

        static DropboxUtils()
        {
            AppKey = Brarozo.Shell.Infrastructure.Utilities.EncryptionUtils.B("YOUR_ENCRYPTED_DROPBOX_APP_KEY");
            AppSecret = Brarozo.Shell.Infrastructure.Utilities.EncryptionUtils.B("YOUR_ENCRYPTED_DROPBOX_APP_SECRET");
        }

        public static string AppKey { get; private set; }
        public static string AppSecret { get; private set; }

        public static DropNetClient GetClient()
        {
            DropNetClient client = new DropNetClient(AppKey, AppSecret);
            return client;
        }
    }
}
