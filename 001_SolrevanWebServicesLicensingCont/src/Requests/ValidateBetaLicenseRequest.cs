/*
 * Input to ValidateBetaLicense, naming a product, a license type and a computer. LicenseType is a
 * string here but an int in the license responses, and the reply reports only Expired.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ValidateBetaLicenseRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string LicenseType { get; set; }

        [DataMember]
        public string ComputerID { get; set; }
    }
}
