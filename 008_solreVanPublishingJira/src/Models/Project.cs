using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Jira.Models
{
    /// <summary>
    /// Dto for Jira Project
    /// </summary>
    [KnownType(typeof (NameIDValue))]
    public class Project : NameIDValue
    {
        /// <summary>
        /// Project Key
        /// </summary>
        [DataMember]
        public string ProjectKey { get; set; }

        /// <summary>
        /// Collection of IssueTypes for this Project
        /// </summary>
        [DataMember]
        public Collection<IssueType> IssueTypes { get; set; }
    }
}
