/*
 * Returned by GenerateActivationCodes with a ResultCode and the created codes. It has the same
 * shape as ActivationCodesResponse but is a separate contract.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class GenerateActivationCodesResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public string[] ActivationCodes { get; set; }
    }
}
