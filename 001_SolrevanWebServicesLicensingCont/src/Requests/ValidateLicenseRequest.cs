/*
 * Names a product, a computer and an activation code to check. It has no typed operation in
 * ILicensingService, and ValidateLicenseResponse returns just a ResultCode.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ValidateLicenseRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ComputerID { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }
    }
}
