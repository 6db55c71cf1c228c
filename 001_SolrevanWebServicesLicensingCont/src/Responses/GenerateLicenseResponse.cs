/*
 * Returned by GenerateLicense with a ResultCode, an integer LicenseType and a LicenseKey;
 * RegenerateLicenseResponse derives from it, so these members also travel in that reply.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class GenerateLicenseResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public int LicenseType { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }
    }
}
