using System.Collections.Generic;

namespace solreVan.Publishing.Contracts.Adapter
{
    /// <summary>
    /// A tracker field; the generic dialog maps it by property name onto its FieldViewModel.
    /// </summary>
    public class Field
    {
        private List<AcceptedValue> _acceptedValues = new List<AcceptedValue>();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public FieldType FieldType { get; set; }
        public string Value { get; set; }
        public string DefaultValue { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsFoundationField { get; set; }
        public bool HasDependentFields { get; set; }
        public bool IsRequired { get; set; }
        public bool IsEditable { get; set; }
        // Editable unless an adapter locks the default (FogBugz's preset priority or assignee).
        public bool IsDefaultValueEditable { get; set; } = true;
        public bool ShowInSubmissionScreen { get; set; }
        public string ParentFieldName { get; set; }
        public string ParentFieldValue { get; set; }

        public List<AcceptedValue> AcceptedValues
        {
            get { return _acceptedValues; }
            set { _acceptedValues = value; }
        }
    }

    public class AcceptedValue
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
    }
}
