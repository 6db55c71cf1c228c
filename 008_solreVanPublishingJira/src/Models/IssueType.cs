using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Jira.Models
{
    /// <summary>
    /// Dto for Issue Type
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Jira.Models", Name = "IssueType")]

    public class IssueType : NameIDValue
    {
        /// <summary>
        /// Collection of Fields for this Issue Type
        /// </summary>
        [DataMember]
        public Collection<Field> Fields { get; set; }

        /// <summary>
        /// Collection of Priorities For this Issue Type
        /// This Collection is in a lazy mode Loaded only when it is required. Used for GUI Vievs
        /// </summary>
        [IgnoreDataMember]
        public Collection<NameIDValue> Priorities { get; set; }

        /// <summary>
        /// Collection of Versions Available for this Issue Type of Current Project
        /// This Collection is in a lazy mode Loaded only when it is required. Used for GUI Views
        /// </summary>
        [IgnoreDataMember]
        public Collection<NameIDValue> AvailableVersions { get; set; }

        /// <summary>
        /// Collection of Components Available for This Issue Type of Current Project
        /// This Collection is in a lazy mode Loaded only when it is required. Used for GUI Views
        /// </summary>
        [IgnoreDataMember]
        public Collection<NameIDValue> AvailableComponents { get; set; }
    }
}
