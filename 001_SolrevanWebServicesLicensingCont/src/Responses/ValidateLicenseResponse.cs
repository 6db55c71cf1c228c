/*
 * Matching reply for ValidateLicenseRequest carrying only a ResultCode; a code left unset
 * serializes as 0.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ValidateLicenseResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }
    }
}
