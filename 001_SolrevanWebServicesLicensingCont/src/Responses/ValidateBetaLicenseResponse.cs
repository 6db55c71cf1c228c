/*
 * Returned by ValidateBetaLicense with only an Expired flag; false is also the value when it is
 * left unset.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ValidateBetaLicenseResponse : Response
    {
        [DataMember]
        public bool Expired { get; set; }
    }
}
