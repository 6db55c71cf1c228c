/*
 * Has the same fields as GenerateLicenseRequest plus ProductVersion, but is declared separately on
 * the shared Request base, so it is a distinct contract. No operation in ILicensingService takes
 * it by type; only Process, which accepts any Request, can carry it.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class RegenerateLicenseRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string ComputerID { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string UserOSVersion { get; set; }

        [DataMember]
        public string UserIPAddress { get; set; }

        [DataMember]
        public DateTime UserDateTime { get; set; }

        [DataMember]
        public string UserMachineName { get; set; }
    }
}
