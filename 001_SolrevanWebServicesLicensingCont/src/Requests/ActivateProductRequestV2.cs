/*
 * Second activation request shape. It derives directly from the shared Request base rather than
 * from ActivateProductRequest, so the two are separate contracts with no inheritance between them.
 * It adds IsAuthenticated and ProductVersion and omits CreateNewAccount. No typed operation in
 * ILicensingService accepts it, so only Process can carry it.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    /// <summary>
    /// With no Name given, the contract name follows the class name, which keeps V2 distinct on the
    /// wire from ActivateProductRequest.
    /// </summary>
    [DataContract]
    public class ActivateProductRequestV2 : Request
    {
        [DataMember]
        public bool IsAuthenticated { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }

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
