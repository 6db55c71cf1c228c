using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Class that represents a field of Hp Quality Center.
    /// </summary>
    [DataContract(Namespace = "solreVan.Publishing.Hpqc.Models")]
    [KnownType(typeof(NameIDValue))]
    public class Field
    {
        #region Public Properties

        /// <summary>
        /// Represents the Type attribute of the Field.
        /// </summary>
        [DataMember]
        public FieldType Type { get; set; }

        /// <summary>
        /// Represents the Name attribute of the Field.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Represents the Label attribute of the Field.
        /// </summary>
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Represents a value that tells whether the Field is to be translated and displayed.
        /// </summary>
        [DataMember]
        public bool IsShowed { get; set; }

        /// <summary>
        /// Represents a value that tells whether the Field is a system field.
        /// </summary>
        [DataMember]
        public bool System { get; set; }

        /// <summary>
        /// Represents a value that tells whether the Field is required in the Hp Quality Center configuration.
        /// </summary>
        [DataMember]
        public bool Required { get; set; }

        /// <summary>
        /// Represents the value of the Field. The type of this object is determined by the FieldType property.
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Represents the list identified of the Field when the Field is of a list type.
        /// </summary>
        [DataMember]
        public int? ListID { get; set; }

        /// <summary>
        /// Represents the original list identified of the Field when the Field is of a list type.
        /// </summary>
        [IgnoreDataMember]
        public int? OriginalListID { get; set; }

        /// <summary>
        /// Represents the accepted values for this Field when the Field is of a list type.
        /// </summary>
        [IgnoreDataMember]
        public Collection<NameIDValue> AcceptedValues { get; set; }

        #endregion
    }
}
