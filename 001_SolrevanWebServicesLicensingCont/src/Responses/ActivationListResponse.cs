/*
 * Returned by GetActivationsByActivationCode with a ResultCode and an array of Activation entries,
 * which is null when left unset.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ActivationListResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public Activation[] Activations { get; set; }
    }
}
