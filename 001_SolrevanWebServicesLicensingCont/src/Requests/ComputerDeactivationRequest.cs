/*
 * Input to DeactivateComputer. It identifies the activation by both ComputerID and ActivationCode
 * and carries Credentials for the caller; the reply holds only a ResultCode.
 */
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class ComputerDeactivationRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get; set; }

        [DataMember]
        public string  ComputerID { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }
    }
}
