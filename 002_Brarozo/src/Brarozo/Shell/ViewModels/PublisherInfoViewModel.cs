using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.PresentationFramework;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Display state for one installed provider, including editable copies of its custom setting
    /// fields.
    /// </summary>
    internal class PublisherInfoViewModel : PropertyChangedBase
    {
        private string displayName;

        private string smallIconUri;
        private string helpUrl;

        private bool disableDefaultSettingFields;
        private bool disableVerification;
        
        private ObservableCollection<CustomSettingFieldViewModel> customSettingsFields;

        /// <summary>
        /// Ensures CustomSettingsFields is never null for an instance built directly. ToViewModel
        /// replaces it with a new collection.
        /// </summary>
        public PublisherInfoViewModel()
        {
            CustomSettingsFields = new ObservableCollection<CustomSettingFieldViewModel>();
        }

        public string DisplayName
        {
            get
            {
                // Names of 50 characters or fewer are returned as is. A 60-character name becomes
                // its first 50 characters plus "...", 53 in all.
                if (string.IsNullOrEmpty(displayName) || displayName.Length <= 50)
                {
                    return displayName;
                }

                return displayName.Substring(0, 50) + "...";
            }
            set => displayName = value;
        }

        public string SmallIconUri
        {
            get => smallIconUri;
            set => smallIconUri = value;
        }

        public string HelpUrl
        {
            get => helpUrl;
            set => helpUrl = value;
        }

        public bool DisableDefaultSettingsFields
        {
            get => disableDefaultSettingFields;
            set => disableDefaultSettingFields = value;
        }

        public bool DisableVerification
        {
            get => disableVerification;
            set => disableVerification = value;
        }

        public ObservableCollection<CustomSettingFieldViewModel> CustomSettingsFields
        {
            get => customSettingsFields;
            set => customSettingsFields = value;
        }

        /// <summary>
        /// A new dictionary is built on every read, keyed by field name. A duplicate field name
        /// makes Add throw.
        /// </summary>
        public Dictionary<string, string> CustomSettingValues
        {
            get
            {
                var customSettingsFieldsValues = new Dictionary<string, string>();
                if (this.CustomSettingsFields != null)
                {
                    if (this.CustomSettingsFields.Count > 0)
                    {
                        foreach (var @field in this.CustomSettingsFields)
                        {
                            if (@field.FieldType == SettingFieldType.CheckBoxfield)
                            {
                                // An empty checkbox field is written back as "False", so reading
                                // this property changes the field itself.
                                if (string.IsNullOrEmpty(@field.Value))
                                {
                                    @field.Value = false.ToString();
                                }
                            }
                            customSettingsFieldsValues.Add(@field.Name, @field.Value);
                        }
                    }
                }

                return customSettingsFieldsValues;
            }
        }

        public static PublisherInfoViewModel ToViewModel(PublisherInfo publisher)
        {
            var publisherInfoViewModel = new PublisherInfoViewModel()
            {
                DisplayName = publisher.DisplayName,
                SmallIconUri = publisher.SmallIconUri,
                HelpUrl = publisher.HelpUrl,
                DisableDefaultSettingsFields = publisher.DisableDefaultSettingFields,
                DisableVerification = publisher.DisableVerification
            };

            publisherInfoViewModel.CustomSettingsFields = new ObservableCollection<CustomSettingFieldViewModel>();
            if (publisher.CustomSettingFields != null)
            {
                foreach (SettingField field in publisher.CustomSettingFields)
                {
                    var settingFieldViewModel = field.ToViewModel<CustomSettingFieldViewModel>();
                    // A combo box field with accepted values starts at the first accepted value.
                    // Every other field starts empty.
                    settingFieldViewModel.Value = (settingFieldViewModel.FieldType == SettingFieldType.ComboBoxField) &&
                                                  (settingFieldViewModel.AcceptedValues != null) &&
                                                  (settingFieldViewModel.AcceptedValues.Count > 0)
                                                      ? settingFieldViewModel.AcceptedValues.First().Value
                                                      : "";

                    publisherInfoViewModel.CustomSettingsFields.Add(settingFieldViewModel);
                }
            }

            return publisherInfoViewModel;
        }
    }
}
