using System.Runtime.Serialization;

namespace solreVan.Publishing.Jira.Models
{
    /// <summary>
    /// Dto for a pair of ID and Name
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Jira.Models", Name = "NameIdValue")]
    public class NameIDValue
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
