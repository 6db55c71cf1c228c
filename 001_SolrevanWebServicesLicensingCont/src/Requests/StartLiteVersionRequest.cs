/*
 * Holds the product name and version, the computer, the account email, password and username, and
 * the user's machine details. ActivateFreeLicenseRequest derives from it, so any member added here
 * also serializes in that request. ILicensingService has no typed operation for it, so Process is
 * the only entry point that accepts it.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class StartLiteVersionRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string ComputerID { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }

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
