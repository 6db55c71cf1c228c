/*
 * Reply for StartLiteVersionRequest with a ResultCode, an integer LicenseType and a LicenseKey:
 * the same members as GenerateLicenseResponse, declared separately rather than inherited.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class StartLiteVersionResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public int LicenseType { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }
    }
}
