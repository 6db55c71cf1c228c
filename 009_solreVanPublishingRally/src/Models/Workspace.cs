/*
 * Data contract for a workspace with its ID, Name, Ref and the projects it holds.
 */
namespace solreVan.Publishing.Rally.Models
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [DataContract(Name = "Workspace", Namespace = "solreVan.Publishing.Rally.Models")]
    public class Workspace
    {
        [DataMember]
        public long ID { get; set; }
        /// <summary>
        /// Ref has no DataMember, so it is dropped when a Workspace is serialized.
        /// </summary>
        public string Ref { get; set; }            
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public Collection<Project> Projects { get; set; }
    }
}
