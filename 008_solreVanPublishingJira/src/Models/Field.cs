using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Jira.Models
{
    /// <summary>
    /// Dto for Field
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Jira.Models", Name = "Field")]
    public class Field
    {
        /// <summary>
        /// Type of Field
        /// </summary>
        [DataMember]
        public FieldType Type { get; set; }

        /// <summary>
        /// Field Id
        /// </summary>
        [DataMember]
        public string FieldId { get; set; }

        /// <summary>
        /// Field Name
        /// </summary>
        [DataMember]
        public string FieldName { get; set; }

        /// <summary>
        /// Is Showed Property Determining if field is showed or hided
        /// </summary>
        [DataMember]
        public bool IsShowed { get; set; }

        /// <summary>
        /// Is Required Property Determinning if Field is Required for Submit or not
        /// </summary>
        [DataMember]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Determines if is a Custom Field
        /// </summary>
        [DataMember]
        public bool IsCustomField { get; set; }

        /// <summary>
        /// Value of Field that can Be a Object depends the FieldType of this Field
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Only used in Dropdown for Multiple Type Selections for Users
        /// Used in View Level for Display
        /// </summary>
        [IgnoreDataMember]
        public Collection<NameIDValue> AcceptedValues { get; set; }
    }
}
