/*
 * Returned by ActivateProduct with a ResultCode, an ExpirationDate and a LicenseKey.
 * ExpirationDate is non-nullable, so an unset value arrives as DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class ActivateProductResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }
    }
}
