/*
 * Data contract pairing a link ID with the string shown for it; Field lists it as a known type.
 */
namespace solreVan.Publishing.Rally.Models
{
    using System.Runtime.Serialization;

    [DataContract(Name = "WebLink", Namespace = "solreVan.Publishing.Rally.Models")]
    public class WebLink
    {
        [DataMember]
        public string LinkID { get; set; }
        [DataMember]
        public string DisplayString { get; set; }            
    }
}
