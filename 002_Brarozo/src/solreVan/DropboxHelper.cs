/*
 * Wraps one DropNet client, created by DropboxUtils, for the Dropbox sign-in steps: AuthorizuUrl
 * gets a request token and builds its authorize URL, GetLogin then fetches the access token, and
 * GetAccountInfo reads the account.
 */
using System;

using DropNet;
using DropNet.Models;

using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services;
using Brarozo.Shell.Services.Dropbox;

namespace solreVan
{
    class DropboxHelper : IDropboxHelper, IDisposable
    {
        private DropNetClient _client = null;

        public DropboxHelper()
        {
            _client = DropboxUtils.GetClient();
        }

        public string AuthorizuUrl()
        {
            var token = _client.GetToken();
            return _client.BuildAuthorizeUrl(token);
        }

        public UserLogin GetLogin()
        {
            return _client.GetAccessToken();
        }

        public AccountInfo GetAccountInfo()
        {
            return _client.AccountInfo();
        }

        public void Dispose()
        {
            // Dispose only drops the client reference; the client itself is not closed or disposed
            // here.
            if(_client != null)
            {
                _client = null;
            }
        }
    }
}
