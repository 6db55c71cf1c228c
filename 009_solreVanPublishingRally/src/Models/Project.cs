/*
 * Data contract for a project, holding its ID, Ref, Name and field list, along with lists of
 * iterations, releases, users and tags.
 */
namespace solreVan.Publishing.Rally.Models
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [DataContract(Name = "Project", Namespace = "solreVan.Publishing.Rally.Models")]
    public class Project
    {
        [DataMember]
        public long ID { get; set; }
        [DataMember]
        public string Ref { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// The four RefValue collections are marked ignored, so serializing a Project keeps only
        /// ID, Ref, Name and Fields.
        /// </summary>
        [IgnoreDataMember]
        public Collection<RefValue> Iterations { get; set; }
        [IgnoreDataMember]
        public Collection<RefValue> Releases { get; set; }
        [IgnoreDataMember]
        public Collection<RefValue> Users { get; set; }
        [IgnoreDataMember]
        public Collection<RefValue> Tags { get; set; }
        [DataMember]
        public Collection<Field> Fields { get; set; }
    }
}
