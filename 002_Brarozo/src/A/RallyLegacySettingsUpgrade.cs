/*
 * Converts Rally settings from flat legacy keys into one serialized PublisherSettingStorage. The
 * legacy project key is required; without it the input is returned unchanged. Each other legacy
 * key that is present (assigned-to, severity, state, organization and extra field) is recorded
 * twice. It becomes a last-selected foundation value and also a dependent field setting under the
 * chosen project, always shown. The result holds only the serialized store under
 * publisherUniqueName.
 */
using System;
using System.Collections.Generic;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;

namespace A
{
    class RallyLegacySettingsUpgrade: PublisherSettingsUpgrade
    {
        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            // Every dependent setting below is keyed by the project value, so nothing is stored
            // without it.
            if (!settings.ContainsKey(c_LegacyPublisherSettingProject))
            {
                return settings;
            }

            // A new dictionary is built, so no legacy key carries over to the result.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            PublisherSettingStorage store = new PublisherSettingStorage();
            store.Version = new Version("1.0.0.0");

            // The project is stored first under c_SettingProject, and the later blocks attach
            // their dependent settings to this field and value.
            store.StoreLastSelectedFoundationFieldAndValue(c_SettingProject, settings[c_LegacyPublisherSettingProject]);

            if (settings.ContainsKey(c_LegacyPublisherSettingAssignedTo))
            {
                store.StoreLastSelectedFoundationFieldAndValue(c_SettingAssignedTo, settings[c_LegacyPublisherSettingAssignedTo]);

                // The parent field and value come from this call's arguments, the project field
                // and its legacy value, and are not set on the object itself.
                store.StoreDependentFieldSettingForField(c_SettingProject, settings[c_LegacyPublisherSettingProject], 
                    new DependentFieldSetting()
                        {
                            DefaultValue = settings[c_LegacyPublisherSettingAssignedTo],
                            ShowInSubmissionScreen = true, //this is rally only, so yes, it's shown
                            FieldName = c_SettingAssignedTo
                        }
                    );
            }
            // Example: legacy project P1 and severity High give last-selected c_SettingProject P1
            // and c_SettingSeverity High, plus one dependent c_SettingSeverity setting with
            // default High under project P1.
            if (settings.ContainsKey(c_LegacyPublisherSettingSeverity))
            {
                store.StoreLastSelectedFoundationFieldAndValue(c_SettingSeverity, settings[c_LegacyPublisherSettingSeverity]);

                store.StoreDependentFieldSettingForField(c_SettingProject, settings[c_LegacyPublisherSettingProject],
                    new DependentFieldSetting()
                        {
                            DefaultValue = settings[c_LegacyPublisherSettingSeverity],
                            ShowInSubmissionScreen = true, //this is rally only, so yes, it's shown
                            FieldName = c_SettingSeverity
                        }
                    );
            }
            // Each optional block is independent, and a key absent from the input adds nothing.
            if (settings.ContainsKey(c_LegacyPublisherSettingState))
            {
                store.StoreLastSelectedFoundationFieldAndValue(c_SettingState, settings[c_LegacyPublisherSettingState]);

                store.StoreDependentFieldSettingForField(c_SettingProject, settings[c_LegacyPublisherSettingProject],
                    new DependentFieldSetting()
                        {
                            DefaultValue = settings[c_LegacyPublisherSettingState],
                            ShowInSubmissionScreen = true, //this is rally only, so yes, it's shown
                            FieldName = c_SettingState
                        }
                    );
            }

            if (settings.ContainsKey(c_LegacyPublisherSettingOrganization))
            {
                store.StoreLastSelectedFoundationFieldAndValue(c_SettingOrganization, settings[c_LegacyPublisherSettingOrganization]);
                
                store.StoreDependentFieldSettingForField(c_SettingProject, settings[c_LegacyPublisherSettingProject],
                    new DependentFieldSetting()
                        {
                            DefaultValue = settings[c_LegacyPublisherSettingOrganization],
                            ShowInSubmissionScreen = true, //this is rally only, so yes, it's shown
                            FieldName = c_SettingOrganization
                        }
                    );
            }

            // The five optional blocks differ only in the legacy key they read and the setting
            // name they write.
            if (settings.ContainsKey(c_LegacyPublisherSettingExtraField))
            {
                store.StoreLastSelectedFoundationFieldAndValue(c_SettingExtraField, settings[c_LegacyPublisherSettingExtraField]);

                store.StoreDependentFieldSettingForField(c_SettingProject, settings[c_LegacyPublisherSettingProject],
                    new DependentFieldSetting()
                        {
                            DefaultValue = settings[c_LegacyPublisherSettingExtraField],
                            ShowInSubmissionScreen = true, //this is rally only, so yes, it's shown
                            FieldName = c_SettingExtraField
                        }
                    );
            }

            dictionary.Add(publisherUniqueName, MappingUtils.ToXml(store));

            return dictionary;
        }
    }
}
