/*
 * Adds a first-use flag to ActivateProductRequestV2; the inherited members serialize ahead of
 * IsFirstTimeUse.
 */
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ActivateProductRequestV3 : ActivateProductRequestV2
    {
        [DataMember]
        public bool IsFirstTimeUse { get; set; }
    }
}
