/*
 * Extends StartLiteVersionRequest with one first-use flag and inherits all of its product, account
 * and machine fields.
 */
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ActivateFreeLicenseRequest : StartLiteVersionRequest
    {
        [DataMember]
        public bool IsFirstTimeUse { get; set; }

    }
}
