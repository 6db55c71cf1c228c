/*
 * Input to GenerateActivationCodes. It carries Credentials for the caller, the customer and sale
 * order, an account email and password, how many codes to create for which product, and a start
 * and end date. The created codes come back as a string array.
 */
using System;
using System.Runtime.Serialization;
using QASymphony.Wcf.Contracts.Requests;

namespace Solrevan.WebServices.Licensing.Contracts.Requests
{
    [DataContract]
    public class GenerateActivationCodesRequest : Request
    {
        [DataMember]
        public Credentials Credentials { get; set; }

        [DataMember]
        public string CustomerID { get; set; }

        [DataMember]
        public string SaleOrderNumber { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// A plain int, so the contract itself does not reject a zero or negative count.
        /// </summary>
        [DataMember]
        public int NumberOfActivationCode { get; set; }

        [DataMember]
        public string ProductName{ get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }
    }
}
