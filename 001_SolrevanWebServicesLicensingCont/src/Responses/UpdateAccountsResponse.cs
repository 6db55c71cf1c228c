/*
 * Returned by UpdateAccounts with a single ResultCode for the whole batch rather than one per
 * Account.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class UpdateAccountsResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }
    }
}
