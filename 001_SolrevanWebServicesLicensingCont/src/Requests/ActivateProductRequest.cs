/*
 * Carries what a client sends to ActivateProduct: the activation code, the target computer,
 * account email, password and username, and a snapshot of the user's operating system, address,
 * clock and machine name.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ActivateProductRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }

        [DataMember]
        public string ComputerID { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Only this first activation request has this flag; ActivateProductRequestV2 drops it and
        /// adds IsAuthenticated and ProductVersion instead.
        /// </summary>
        [DataMember]
        public bool CreateNewAccount { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string UserOSVersion { get; set; }

        [DataMember]
        public string UserIPAddress { get; set; }

        /// <summary>
        /// Non-nullable, so a request sent without a value arrives as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime UserDateTime { get; set; }

        [DataMember]
        public string UserMachineName { get; set; }
    }
}
