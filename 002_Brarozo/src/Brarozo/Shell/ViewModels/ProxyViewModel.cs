using Caliburn.PresentationFramework;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using Brarozo.Shell.Properties;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The proxy settings as edited in the settings window. RawPassword is the password as typed;
    /// the model keeps it encrypted.
    /// </summary>
    internal class ProxyViewModel : PropertyChangedBase
    {
        private DetectOption _detectOption;
        private string _address;
        private string _port;
        private bool _enableProxyAuthentication;
        private string _userID;
        private string _rawPassword;

        public DetectOption DetectOption
        {
            get { return _detectOption; }
            set { _detectOption = value; NotifyOfPropertyChange(() => DetectOption); NotifyOfPropertyChange(() => IsHttp); }
        }

        /// <summary>
        /// Whether the address and port are used (bound to the HTTP option).
        /// </summary>
        public bool IsHttp
        {
            get { return DetectOption == DetectOption.HTTP; }
            set { DetectOption = value ? DetectOption.HTTP : DetectOption.Auto; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; NotifyOfPropertyChange(() => Address); }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; NotifyOfPropertyChange(() => Port); }
        }

        public bool EnableProxyAuthentication
        {
            get { return _enableProxyAuthentication; }
            set { _enableProxyAuthentication = value; NotifyOfPropertyChange(() => EnableProxyAuthentication); }
        }

        public string UserID
        {
            get { return _userID; }
            set { _userID = value; NotifyOfPropertyChange(() => UserID); }
        }

        public string RawPassword
        {
            get { return _rawPassword; }
            set { _rawPassword = value; NotifyOfPropertyChange(() => RawPassword); }
        }

        /// <summary>
        /// Null when the settings can be applied, else the message to show. Only an HTTP proxy is
        /// checked: it needs an address and a port from 1 to 65535.
        /// </summary>
        public string Validate()
        {
            if (DetectOption != DetectOption.HTTP) return null;
            if (string.IsNullOrWhiteSpace(Address)) return Resources.ProxyAddressRequired;

            int port;
            if (!int.TryParse(Port, out port) || port < 1 || port > 65535) return Resources.ProxyPortInvalid;

            return null;
        }

        public ProxySetting ToModel()
        {
            return new ProxySetting
            {
                DetectOption = DetectOption,
                Address = Address,
                Port = Port,
                EnableProxyAuthentication = EnableProxyAuthentication,
                UserID = UserID,
                RawPassword = RawPassword,
                Password = string.IsNullOrEmpty(RawPassword) ? null : EncryptionUtils.Encrypt(RawPassword)
            };
        }
    }
}
