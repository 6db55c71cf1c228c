/*
 * Input to AssociateUserAccountWithActivationCode: the caller's Credentials, the product, the
 * activation code, and the Account (email and password) to link to that code. The reply carries
 * only a ResultCode.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class AssociateUserAccountWithActivationCodeRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get; set;}

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }

        [DataMember]
        public Account Account { get; set; }
    }
}
