/*
 * Email and password pair serialized under an explicit contract name and namespace, so renaming
 * the class leaves its wire identity unchanged; nested in account-related requests.
 */
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts
{
    [DataContract(Name = "Account", Namespace = "Solrevan.WebServices.Licensing.Contracts.Account")]
    public class Account
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }   
    }
}
