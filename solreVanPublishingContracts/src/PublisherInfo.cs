using System.Collections.Generic;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Contracts
{
    public class PublisherInfo
    {
        public string DisplayName { get; set; }
        public string SmallIconUri { get; set; }
        public string LargeIconUri { get; set; }
        public string HelpUrl { get; set; }
        public bool DisableDefaultSettingFields { get; set; }
        public bool DisableVerification { get; set; }
        public List<SettingField> CustomSettingFields { get; set; }
    }

    /// <summary>
    /// An extra connection setting a publisher asks for; the shell maps it by name onto its own
    /// setting view model.
    /// </summary>
    public class SettingField
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public SettingFieldType FieldType { get; set; }
        public List<AcceptedValue> AcceptedValues { get; set; }
        public bool IsRequired { get; set; }
    }

    public enum SettingFieldType
    {
        TextField,
        CheckBoxfield,
        ComboBoxField
    }
}
