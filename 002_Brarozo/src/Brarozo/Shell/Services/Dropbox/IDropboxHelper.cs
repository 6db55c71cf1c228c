using DropNet.Models;

namespace Brarozo.Shell.Services.Dropbox
{
    /// <summary>
    /// Links a Dropbox account in the settings: the URL where the user approves access, then the
    /// access token and the account it belongs to.
    /// </summary>
    internal interface IDropboxHelper
    {
        string AuthorizuUrl();

        UserLogin GetLogin();

        AccountInfo GetAccountInfo();
    }
}
