/*
 * Input to CheckForUpdate, naming only the product; the reply gives back a version string and a
 * download URL.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class CheckForUpdateRequest : Request
    {
        [DataMember]
        public string ProductName { get; set; }
    }
}
