/*
 * Serializable proxy configuration: how the proxy is detected, its address, a port held as a
 * string, and optional authentication by user and password.
 */
using System;

using System.Runtime.Serialization;

using System.Security.Cryptography;
using Brarozo.Shell.Infrastructure.Utilities;
using System.Windows;
using Brarozo.Shell.Models;

namespace Brarozo.Shell.Models {
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Proxy")]
    public class ProxySetting {

        public ProxySetting() { }
        [DataMember]
        public DetectOption DetectOption { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Port { get; set; }

        [DataMember]
        public Boolean EnableProxyAuthentication { get; set; }

        [DataMember]
        public string UserID { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Excluded from serialization, so only Password is stored and this is null after loading.
        /// </summary>
        [IgnoreDataMember]
        public string RawPassword { get; set; }

        

    }
}
