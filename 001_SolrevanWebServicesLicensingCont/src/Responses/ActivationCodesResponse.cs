/*
 * Returned by GetActivationCodesByQASAccount with a ResultCode and the codes as strings; the array
 * is null when left unset.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ActivationCodesResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public string[] ActivationCodes { get; set; }
    }
}
