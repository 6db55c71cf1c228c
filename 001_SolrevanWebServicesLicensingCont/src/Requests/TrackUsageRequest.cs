/*
 * Reports one usage Event with free-form AdditionalInfo under a TrackingID, and flags whether the
 * sender holds a pro license; answered by TrackUsageResponse.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class TrackUsageRequest : Request
    {
        [DataMember]
        public string TrackingID { get; set; }

        [DataMember]
        public bool IsProLicense { get; set; }

        [DataMember]
        public string Event { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }
    }
}
