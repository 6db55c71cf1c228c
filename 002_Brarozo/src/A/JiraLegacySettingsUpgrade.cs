/*
 * Detects Jira publisher settings stored as a serialized FogBugzSettings object and converts them
 * into a PublisherSettingStorage. A text check on the type name runs before the full parse, and
 * the parse uses TryToObject, so unmatched or unreadable payloads leave the input untouched. The
 * selected project becomes the last-selected foundation value. Every FieldSetting under each
 * project key becomes one dependent field setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarozo.Trackers.FogBugz.Models;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;

namespace A
{
    class JiraLegacySettingsUpgrade : PublisherSettingsUpgrade
    {
        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            if (settings.ContainsKey(c_PublisherSettingsParameterName))
            {
                // This is a plain substring test on the serialized text, so any value that
                // mentions the type name goes on to the parse attempt.
                if (settings[c_PublisherSettingsParameterName].Contains("Brarozo.Trackers.FogBugz.Models.FogBugzSettings"))
                {
                    string fogBugzSettings = settings[c_PublisherSettingsParameterName];
                    FogBugzSettings fogBugzPublisherSettings = null;

                    if (MappingUtils.TryToObject<FogBugzSettings>(fogBugzSettings, out fogBugzPublisherSettings))
                    {
                        PublisherSettingStorage store = new PublisherSettingStorage();
                        store.Version = new Version("1.0.0.0");

                        store.StoreLastSelectedFoundationFieldAndValue(c_LastSelectedFoundationField, fogBugzPublisherSettings.SelectedProjectId);

                        if (fogBugzPublisherSettings.FieldSettings.Count > 0)
                        {
                            foreach (string formFieldsKey in fogBugzPublisherSettings.FieldSettings.Keys)
                            {
                                // Project entries whose inner dictionary is null or empty are
                                // skipped.
                                if (fogBugzPublisherSettings.FieldSettings[formFieldsKey] != null && fogBugzPublisherSettings.FieldSettings[formFieldsKey].Keys.Count > 0)
                                {
                                    foreach (string formFieldKey in fogBugzPublisherSettings.FieldSettings[formFieldsKey].Keys)
                                    {
                                        // The stored field name comes from fieldSetting.Id, not
                                        // from the inner dictionary key; the display flag and
                                        // default value are copied as they are.
                                        FieldSetting fieldSetting = fogBugzPublisherSettings.FieldSettings[formFieldsKey][formFieldKey];

                                        store.StoreDependentFieldSettingForField(c_LastSelectedFoundationField, formFieldsKey,
                                            new DependentFieldSetting()
                                            {
                                                ParentFieldName = c_LastSelectedFoundationField,
                                                ParentFieldValue = formFieldsKey,
                                                DefaultValue = fieldSetting.DefaultValue,
                                                ShowInSubmissionScreen = fieldSetting.IsDisplayable,
                                                FieldName = fieldSetting.Id
                                            });
                                    }
                                }
                            }
                        }

                        // On success only the serialized store is returned, and every other input
                        // key is dropped.
                        return new Dictionary<string, string>()
                        {
                            {publisherUniqueName, MappingUtils.ToXml(store) }
                        };
                    }
                }
            }

            // Reached when the parameter is missing, does not name FogBugzSettings, or fails to
            // parse.
            return settings;
        }
    }
}
