/*
 * Carries only an Email; its matching reply, ResetCustomerPasswordResponse, holds just a
 * ResultCode.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ResetCustomerPasswordRequest : Request
    {
        [DataMember]
        public string Email { get; set; }
    }
}
