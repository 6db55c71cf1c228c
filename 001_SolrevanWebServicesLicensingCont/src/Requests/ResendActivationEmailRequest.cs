/*
 * Carries only an Email; ILicensingService has no typed operation for it, so only Process can
 * carry it.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ResendActivationEmailRequest : Request
    {
        [DataMember]
        public string Email { get; set; }
    }
}
