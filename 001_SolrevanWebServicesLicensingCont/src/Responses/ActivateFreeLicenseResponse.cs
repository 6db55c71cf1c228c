/*
 * Reply shape for a free-license activation, holding a ResultCode and a LicenseKey; unlike
 * StartLiteVersionResponse it has no LicenseType.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ActivateFreeLicenseResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }
    }
}
