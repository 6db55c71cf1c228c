/*
 * Stored connection to a publisher: names, a default flag, an icon, URL, user name, encrypted
 * password and two string dictionaries. GetPublisherSettings turns it into a PublisherSettings. In
 * doing so it decrypts the password and reads the submission timeout from the global app settings
 * at call time, so those settings must exist first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using solreVan.Publishing.Contracts;
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.Models
{
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "PublisherConnectionSetting")]
    class PublisherConnectionSetting
    {
        public PublisherConnectionSetting() { }
        [DataMember]
        public string PublisherName { get; set; }
        [DataMember]
        public string ConnectionName { get; set; }
        [DataMember]
        public bool IsDefault { get; set; }
        [DataMember]
        public string IconUri { get; set; }

        [DataMember]
        public string Url
        {
            get { return _url; }
            // Trims surrounding whitespace, so " abc " is stored as "abc"; null stays null. The
            // serializer sets DataMember properties through this setter, so values are also
            // trimmed on load.
            set { _url = value != null ? value.Trim() : null; }
        }
        private string _url;

        [DataMember]
        public string UserName
        {
            get { return _username; }
            set { _username = value != null ? value.Trim() : null; }
        }

        string _username;

        /// <summary>
        /// Serialized even though internal, since DataMember does not depend on visibility.
        /// </summary>
        [DataMember]
        internal string EncryptedPassword { get; set; }

        [DataMember]
        public Dictionary<string,string> CustomSettingValues { get; set; }

        [DataMember]
        public IDictionary<string,string> AddonSettings { get; set; }
        
        /// <summary>
        /// An empty or null encrypted password gives a null Password and skips decryption. Both
        /// dictionaries are copied, and a null one becomes empty, so the result never shares or
        /// lacks a dictionary.
        /// </summary>
        public PublisherSettings GetPublisherSettings()
        {
            return new PublisherSettings
            {
                Url = this.Url,
                UserName = this.UserName,
                TimeoutInMillis = Shell.App.Global.AppSettings.TrackerSubmissionTimeout,
                Password = string.IsNullOrEmpty(EncryptedPassword)? null :
                    EncryptionUtils.Decrypt(EncryptedPassword),
                ConnectionName = this.ConnectionName,
                CustomSettingsFieldsValues = this.CustomSettingValues == null ?
                    new Dictionary<string, string>() :
                    new Dictionary<string, string>(this.CustomSettingValues),
                AdditionalSettingsValues = this.AddonSettings == null ?
                    new Dictionary<string, string>() :
                    new Dictionary<string, string>(this.AddonSettings)

            };
        }
    }    
}
