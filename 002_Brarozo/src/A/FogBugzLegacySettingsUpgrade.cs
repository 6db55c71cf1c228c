/*
 * Converts FogBugz settings from flat legacy keys into one serialized PublisherSettingStorage
 * keyed by publisherUniqueName. Each legacy key carries a project id between the shared prefix and
 * either a selected-custom-fields suffix or a custom-field-defaults suffix. Each project's
 * defaults become dependent field settings under the last-selected foundation field. Such a
 * setting is shown when its field was selected for that project or is a built-in foundation field.
 * Input without legacy keys is returned untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using solreVan.Publishing.Generic;
using solreVan.Core.Utilities;

namespace A
{
    class FogBugzLegacySettingsUpgrade : PublisherSettingsUpgrade
    {
        /// <summary>
        /// Fields in this list are always shown on the submission screen, whatever the per-project
        /// selection says.
        /// </summary>
        private List<string> _foundationFields = new List<string>()
            {
                c_SettingName,
                c_SettingAssignedTo,
                c_SettingPriority,
                c_SettingCategory
            };

        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            Dictionary<string, List<string>> selectedCustomFields = new Dictionary<string, List<string>>();
            Dictionary<string, Dictionary<string, string>> selectedFormFieldDefaults = new Dictionary<string, Dictionary<string, string>>();

            List<string> legacySelectedCustomFields = settings.Keys.Where(x => IsLegacySelectedCustomFields(x)).ToList();
            List<string> legacyCustomFieldDefaults = settings.Keys.Where(x => IsLegacyCustomFieldDefaults(x)).ToList();

            //no upgrade neccessary, just return
            if (legacySelectedCustomFields.Count <= 0 && legacyCustomFieldDefaults.Count <= 0)
            {
                // Returns the caller's own dictionary unchanged.
                return settings;
            }

            foreach (string parameterName in legacySelectedCustomFields)
            {
                // Replace strips every occurrence of the prefix and suffix, which leaves the
                // project id. Add throws if two keys reduce to the same id.
                string projectedId = parameterName.Replace(c_LegacyPublisherSettingPrefix, "").Replace(c_LegacyPublisherSettingSelectedCustomFieldsSuffix, "");
                selectedCustomFields.Add(projectedId, MappingUtils.ToObject<List<string>>(settings[parameterName]));
            }

            foreach (string parameterName in legacyCustomFieldDefaults)
            {
                string projectedId = parameterName.Replace(c_LegacyPublisherSettingPrefix, "").Replace(c_LegacyPublisherSettingCustomFieldDefaultsSuffix, "");
                selectedFormFieldDefaults.Add(projectedId, MappingUtils.ToObject<Dictionary<string, string>>(settings[parameterName]));
            }

            PublisherSettingStorage store = new PublisherSettingStorage();
            store.Version = new Version("1.0.0.0");

            // The selected project becomes the last-selected value of the foundation field; if the
            // key is absent, none is stored.
            if(settings.ContainsKey(c_SettingProject))
                store.StoreLastSelectedFoundationFieldAndValue(c_LastSelectedFoundationField, settings[c_SettingProject]); 

            // Only projects with a defaults entry yield settings; a project that appears only in
            // the selected-fields lists contributes nothing.
            foreach (KeyValuePair<string, Dictionary<string, string>> projectFieldDefaults in selectedFormFieldDefaults)
            {
                List<DependentFieldSetting> dependentFieldSettings = new List<DependentFieldSetting>();

                foreach (KeyValuePair<string, string> formField in projectFieldDefaults.Value)
                {
                    // Example: project 7 with defaults {Area: Web} and selected list [Area] gives
                    // FieldName Area, DefaultValue Web, parent value 7, shown true. Without that
                    // selection, Area is shown only if it is in _foundationFields.
                    dependentFieldSettings.Add(
                        new DependentFieldSetting()
                        {
                            DefaultValue = formField.Value,
                            FieldName = formField.Key,
                            ParentFieldName = c_LastSelectedFoundationField,
                            ParentFieldValue = projectFieldDefaults.Key,
                            ShowInSubmissionScreen = (selectedCustomFields.ContainsKey(projectFieldDefaults.Key) && selectedCustomFields[projectFieldDefaults.Key].FirstOrDefault(x => x == formField.Key) != null)
                                || _foundationFields.FirstOrDefault(x => x == formField.Key) != null
                        }
                    );
                }

                store.StoreDependentFieldSettingsForField(c_LastSelectedFoundationField, projectFieldDefaults.Key, dependentFieldSettings);
            }

            // All input keys are dropped; only the serialized store remains.
            return new Dictionary<string, string>()
            {
                {publisherUniqueName, MappingUtils.ToXml(store) }
            };
        }

        private static bool IsLegacySelectedCustomFields(string parameterName)
        {
            if (parameterName.StartsWith(c_LegacyPublisherSettingPrefix))
            {
                return parameterName.EndsWith(c_LegacyPublisherSettingSelectedCustomFieldsSuffix);
            }

            return false;
        }

        private static bool IsLegacyCustomFieldDefaults(string parameterName)
        {
            if (parameterName.StartsWith(c_LegacyPublisherSettingPrefix))
            {
                return parameterName.EndsWith(c_LegacyPublisherSettingCustomFieldDefaultsSuffix);
            }

            return false;
        }
    }
}
