/*
 * Input to GetActivationCodesByQASAccount, pairing the caller's Credentials with an Email;
 * answered by ActivationCodesResponse.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ActivationCodesRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get; set; }

        [DataMember]
        public string Email { get; set; }
    }
}
