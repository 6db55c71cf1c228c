/*
 * Input to GenerateLicense: the product, the computer, and a description of the user's operating
 * system, address, clock and machine name. Unlike RegenerateLicenseRequest it carries no
 * ProductVersion, and it holds no activation code.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class GenerateLicenseRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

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
