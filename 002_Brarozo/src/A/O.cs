namespace A
{
    using System.Net;
    using Brarozo.Shell.Models;

    /// <summary>
    /// Applies the proxy settings to the program's web requests.
    /// </summary>
    internal static class O
    {
        /// <summary>
        /// Auto uses the system's proxy; HTTP uses the given address and port, with the given
        /// credentials when proxy authentication is on.
        /// </summary>
        public static void A(ProxySetting proxy)
        {
            if (proxy == null || proxy.DetectOption == DetectOption.Auto)
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                return;
            }

            var webProxy = new WebProxy(proxy.Address, int.Parse(proxy.Port));
            if (proxy.EnableProxyAuthentication)
            {
                webProxy.Credentials = new NetworkCredential(proxy.UserID, proxy.RawPassword);
            }

            WebRequest.DefaultWebProxy = webProxy;
        }
    }
}
