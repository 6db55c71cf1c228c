/*
 * Input to UpdateAccounts: the caller's Credentials plus an array of Account entries. The contract
 * sets no minimum, so the array can be null or empty.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class UpdateAccountsRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get;set; }

        [DataMember]
        public Account [] Accounts { get; set; }
    }
}
