/*
 * Data contract for a referenced item with its Ref, ID, Name and a selection flag.
 */
namespace solreVan.Publishing.Rally.Models
{
    using System.Runtime.Serialization;

    [DataContract(Name = "RefValue", Namespace = "solreVan.Publishing.Rally.Models")]
    public class RefValue
    {
        [DataMember]
        public string Ref { get; set; }
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Formats as ID, colon, Name: ID "7" with Name "Beta" gives "7 : Beta".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} : {1}", ID, Name);
        }
    }
}
