/*
 * Data contract for one field: its name, label, value, type, flags, date format and maximum
 * length.
 */
namespace solreVan.Publishing.Rally.Models
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Value is typed object, so the serializer is told that a WebLink may appear there.
    /// </summary>
    [KnownType(typeof(WebLink))]
    [DataContract(Name = "Field", Namespace = "solreVan.Publishing.Rally.Models")]
    public class Field
    {
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public FieldType Type { get; set; }
        [DataMember]
        public bool IsRequired { get; set; }
        [DataMember]
        public bool IsCustom { get; set; }
        [DataMember]
        public bool IsShowed { get; set; }
        /// <summary>
        /// Without DataMember, this list is left out when a Field is serialized.
        /// </summary>
        public List<RefValue> AcceptedValues { get; set; }
        [DataMember]
        public string DateFormat { get; set; }
        [DataMember]
        public int MaxLength { get; set; }
    }
}
