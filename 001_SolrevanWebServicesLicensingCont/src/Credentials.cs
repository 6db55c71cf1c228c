/*
 * Username and password pair embedded in the requests that query or change activation codes,
 * activations and accounts.
 */
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts
{
    [DataContract]
    public class Credentials
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
