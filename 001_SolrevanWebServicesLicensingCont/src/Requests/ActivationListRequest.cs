/*
 * Input to GetActivationsByActivationCode, pairing Credentials with an ActivationCode; its
 * activations come back in ActivationListResponse.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ActivationListRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }
    }
}
