/*
 * Data-contract record for one field whose default value and visibility on the submission screen
 * depend on a parent field holding a given value; PublisherSettingStorage overwrites both parent
 * properties when it stores one.
 */
using System.Runtime.Serialization;

namespace solreVan.Publishing.Generic {
    [DataContract( Name = "DependentFieldSetting", Namespace = "solreVan.Publishing.Generic.DependentFieldSetting" )]
    public sealed class DependentFieldSetting {
        [DataMember] public string ParentFieldName { get; set; }
        [DataMember] public string ParentFieldValue { get; set; }
        [DataMember] public string FieldName { get; set; }
        [DataMember] public bool ShowInSubmissionScreen { get; set; }
        [DataMember] public string DefaultValue { get; set; }
    }
}
