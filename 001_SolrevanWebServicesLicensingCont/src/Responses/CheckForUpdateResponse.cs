/*
 * Returned by CheckForUpdate with a version string and a download URL; the property name
 * LastestVersion is also its serialized member name.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class CheckForUpdateResponse : Response
    {
        [DataMember]
        public string LastestVersion { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }
    }
}
