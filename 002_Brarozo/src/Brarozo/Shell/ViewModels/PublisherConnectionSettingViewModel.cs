/*
 * Holds one tracker connection for editing and turns it back into the stored setting, building the
 * custom value dictionary from the field rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.PresentationFramework;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// One tracker connection as listed in the settings window and the editor. The password is
    /// held as typed; GetModel encrypts it. The publisher's own stored settings (AddonSettings)
    /// are carried through unchanged.
    /// </summary>
    internal class PublisherConnectionSettingViewModel : PropertyChangedBase
    {
        private string _publisherName;
        private string _connectionName;
        private string _url;
        private string _userName;
        private bool _isDefault;

        public string PublisherName
        {
            get { return _publisherName; }
            set { _publisherName = value; NotifyOfPropertyChange(() => PublisherName); }
        }

        public string ConnectionName
        {
            get { return _connectionName; }
            set { _connectionName = value; NotifyOfPropertyChange(() => ConnectionName); }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; NotifyOfPropertyChange(() => Url); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; NotifyOfPropertyChange(() => UserName); }
        }

        /// <summary>
        /// Unlike the other editable text properties, Password raises no notification, so bindings
        /// are not told when it changes.
        /// </summary>
        public string Password { get; set; }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; NotifyOfPropertyChange(() => IsDefault); }
        }

        /// <summary>
        /// SmallIconUri becomes the model's IconUri, because the two sides name this field
        /// differently.
        /// </summary>
        public string SmallIconUri { get; set; }

        /// <summary>
        /// SettingsViewModelUtils fills this from the publisher's field definitions. If it is null,
        /// GetModel stores an empty dictionary.
        /// </summary>
        public ObservableCollection<CustomSettingFieldViewModel> CustomSettingFields { get; set; }

        /// <summary>
        /// DisableDefaultSettingFields and DisableVerification come from publisher metadata;
        /// GetModel does not store them, so they are rebuilt on each load.
        /// </summary>
        public bool DisableDefaultSettingFields { get; set; }

        public bool DisableVerification { get; set; }

        /// <summary>
        /// GetModel passes this same dictionary reference to the model, so a change made through
        /// either side reaches both.
        /// </summary>
        public IDictionary<string, string> AddonSettings { get; set; }

        public PublisherConnectionSetting GetModel()
        {
            // A null or empty password becomes a null EncryptedPassword. Field rows become
            // name-to-value pairs; two rows with the same name make ToDictionary throw.
            return new PublisherConnectionSetting
            {
                PublisherName = PublisherName,
                ConnectionName = ConnectionName,
                IsDefault = IsDefault,
                IconUri = SmallIconUri,
                Url = Url,
                UserName = UserName,
                EncryptedPassword = string.IsNullOrEmpty(Password) ? null : EncryptionUtils.Encrypt(Password),
                CustomSettingValues = CustomSettingFields == null
                    ? new Dictionary<string, string>()
                    : CustomSettingFields.ToDictionary(f => f.Name, f => f.Value),
                AddonSettings = AddonSettings
            };
        }
    }
}
