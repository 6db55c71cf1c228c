/*
 * Matching reply for TrackUsageRequest carrying only a ResultCode; a code left unset serializes as
 * 0.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Responses;

namespace Solrevan.WebServices.Licensing.Contracts.Responses
{
    [DataContract]
    public class TrackUsageResponse : Response
    {
        [DataMember]
        public int ResultCode { get; set; }
    }
}
