/*
 * Describes one activation of an activation code on a computer, with who used it, from where, and
 * whether it was later deactivated; returned in arrays by ActivationListResponse.
 */
using System;
using System.Runtime.Serialization;

namespace Solrevan.WebServices.Licensing.Contracts
{
    [DataContract(Name = "Activation", Namespace = "Solrevan.WebServices.Licensing.Contracts.Activation")]
    public class Activation
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }

        /// <summary>
        /// Non-nullable, so an activation sent without a date arrives as DateTime.MinValue rather
        /// than being left out.
        /// </summary>
        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [DataMember]
        public string ComputerID { get; set; }

        [DataMember]
        public string ComputerName { get; set; }

        [DataMember]
        public string OSUsername { get; set; }

        [DataMember]
        public string OSVersion { get; set; }

        [DataMember]
        public string UserIPAddress { get; set; }

        [DataMember]
        public bool Deactivated { get; set; }

        /// <summary>
        /// Nullable, unlike ExpirationDate, so it can be absent; nothing in this type ties it to
        /// the Deactivated flag.
        /// </summary>
        [DataMember]
        public DateTime? DeactivatedDate { get; set; }
    }
}
