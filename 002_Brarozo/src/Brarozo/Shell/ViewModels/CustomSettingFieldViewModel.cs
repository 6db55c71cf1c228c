using System.Collections.Generic;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// One of a provider's own connection fields (SettingField), mapped onto by name; Value is what
    /// the user enters.
    /// </summary>
    internal class CustomSettingFieldViewModel : PropertyChangedBase
    {
        private string value;

        public string Name { get; set; }

        public SettingFieldType FieldType { get; set; }

        public List<AcceptedValue> AcceptedValues { get; set; }

        public bool IsRequired { get; set; }

        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                this.value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }
}
