// Stand-in for DropNet's DropNetClient, the Dropbox client. Dropbox is a storage and sign-in
// service and is not rebuilt: this one keeps an account's files in a local folder
// (<local application data>/DropNet/<account>), links to a stored file by its file URL and
// deletes on request. Signing in hands back a token for the local account (the user signed in to
// this machine) and a secret kept beside its folder; every file call checks the pair.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DropNet.Exceptions;
using DropNet.Models;

namespace DropNet
{
    public class DropNetClient
    {
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DropNet");

        /// <summary>The app's key and secret name the app to Dropbox; the local store has one app.</summary>
        public DropNetClient(string apiKey, string appSecret)
        {
        }

        /// <summary>The token pair the calls are made with: a request token after GetToken, an access token after GetAccessToken.</summary>
        public UserLogin UserLogin { get; set; }

        /// <summary>Starts a sign-in: a new request token, kept on the client.</summary>
        public UserLogin GetToken()
        {
            UserLogin = new UserLogin { Token = NewKey(), Secret = NewKey() };
            return UserLogin;
        }

        /// <summary>Where the user looks at the account signed in to: its local folder.</summary>
        public string BuildAuthorizeUrl(UserLogin userLogin)
        {
            if (userLogin == null || string.IsNullOrEmpty(userLogin.Token)) throw Error("Missing request token.");
            return new Uri(AccountFolder(Environment.UserName) + Path.DirectorySeparatorChar).AbsoluteUri;
        }

        /// <summary>Ends a sign-in begun by GetToken: the local account's access token and secret.</summary>
        public UserLogin GetAccessToken()
        {
            if (UserLogin == null || string.IsNullOrEmpty(UserLogin.Token)) throw Error("No request token: call GetToken first.");
            var account = Environment.UserName;
            var secretFile = Path.Combine(Root, account + ".secret");
            Directory.CreateDirectory(AccountFolder(account));
            if (!File.Exists(secretFile)) File.WriteAllText(secretFile, NewKey());
            UserLogin = new UserLogin { Token = account, Secret = File.ReadAllText(secretFile) };
            return UserLogin;
        }

        public AccountInfo AccountInfo()
        {
            var account = SignedInAccount();
            var hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(account));
            return new AccountInfo { uid = BitConverter.ToInt64(hash, 0) & int.MaxValue, email = account + "@" + Environment.MachineName.ToLowerInvariant() };
        }

        /// <summary>Stores the stream as the file name in the folder path of the account.</summary>
        public MetaData UploadFile(string path, string filename, Stream fileStream)
        {
            var remotePath = path.TrimEnd('/') + "/" + filename;
            var file = LocalPath(remotePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var target = File.Create(file)) fileStream.CopyTo(target);
            return new MetaData { Path = remotePath };
        }

        /// <summary>A link to a stored file or folder.</summary>
        public ShareResponse GetShare(string path)
        {
            var local = LocalPath(path);
            if (!File.Exists(local) && !Directory.Exists(local)) throw Error("Path '" + path + "' not found.");
            return new ShareResponse { Url = new Uri(local).AbsoluteUri };
        }

        /// <summary>Deletes a stored file or folder in the background, then calls success or failure.</summary>
        public void DeleteAsync(string path, Action<DropboxResponse> success, Action<DropboxException> failure)
        {
            Task.Run(() =>
            {
                try
                {
                    var local = LocalPath(path);
                    if (Directory.Exists(local)) Directory.Delete(local, true);
                    else if (File.Exists(local)) File.Delete(local);
                    else throw Error("Path '" + path + "' not found.");
                    if (success != null) success(new DropboxResponse { Content = "{}" });
                }
                catch (DropboxException ex)
                {
                    if (failure != null) failure(ex);
                }
            });
        }

        private string LocalPath(string remotePath)
        {
            var folder = AccountFolder(SignedInAccount());
            var parts = remotePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == "..")) throw Error("Invalid path '" + remotePath + "'.");
            return Path.Combine(new[] { folder }.Concat(parts).ToArray());
        }

        /// <summary>The account whose access token and secret the client holds.</summary>
        private string SignedInAccount()
        {
            var login = UserLogin;
            var secretFile = login == null || string.IsNullOrEmpty(login.Token) || login.Token.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                ? null : Path.Combine(Root, login.Token + ".secret");
            if (secretFile == null || !File.Exists(secretFile) || File.ReadAllText(secretFile) != login.Secret)
                throw Error("Invalid or missing access token.");
            return login.Token;
        }

        private static string AccountFolder(string account)
        {
            return Path.Combine(Root, account);
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static DropboxException Error(string message)
        {
            return new DropboxException(new DropboxResponse { Content = "{\"error\": \"" + message.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}" });
        }
    }
}
