/*
 * Upgrades stored publisher settings to the 1.9.3 layout. TfsReconfigurer and
 * VersionOneReconfigurer each run a list of steps in order, passing each step's output dictionary
 * to the next step. Each list has one step. That step reads old XML under a "tfs" or "VersionOne"
 * key, rewrites a namespace in it, and deserializes it as TfsSettings. It then copies the selected
 * collection, the selected project and the per-project field settings into a
 * PublisherSettingStorage. The result is a new dictionary with a single entry: that storage's XML,
 * keyed by the connection name.
 */
using System;
using System.Collections.Generic;
using Brarozo.Trackers.Tfs.Models;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;

namespace
    A
{
    internal class TfsReconfigurer : PublisherSettingsUpgrade
    {
        /// <summary>
        /// Steps run in list order. A step added after this one gets the 1.9.3 output, whose only
        /// key is the connection name, and no longer sees the "tfs" key.
        /// </summary>
        protected List<PublisherSettingsUpgrade> _reconfigurers = new List<PublisherSettingsUpgrade>
        {

            #region TFS Reconfigurer

            new TfsV193Reconfigurer()

            #endregion

        };

        public override Dictionary<string, string> Reconfigure(string connectionName, Dictionary<string, string> settings)
        {
            //Execute each reconfigurers to reconfigure the settings for v1.9.3
            foreach (var reconfigurer in _reconfigurers)
            {
                // Each step's returned dictionary replaces the input, so the next step works on
                // that output.
                settings = reconfigurer.Reconfigure(connectionName, settings);
            }
            return settings;
        }
    }

    internal class TfsV193Reconfigurer : PublisherSettingsUpgrade
    {
        public override Dictionary<string, string> Reconfigure(string connectionName, Dictionary<string, string> settings)
        {
            // Old entries are not carried over; the result starts empty and ends with exactly one
            // key.
            var newSettings = new Dictionary<string, string>();

            var storage = new PublisherSettingStorage {Version = new Version("1.9.3")};

            // With no "tfs" entry, the output still holds a 1.9.3 storage for the connection, with
            // only its version set.
            if (settings.ContainsKey("tfs"))
            {
                var tfsXml = settings["tfs"];
                // The rename points the type names in the XML at this assembly's TfsSettings.
                // Writing it back also changes the caller's dictionary in place.
                tfsXml = tfsXml.Replace("solreVan.Trackers.Tfs", "Brarozo.Trackers.Tfs");

                settings["tfs"] = tfsXml;
                TfsSettings _settings = null;

                // TryToObject reports failure through its return value, and on failure only the
                // version is stored.
                if (MappingUtils.TryToObject<TfsSettings>(settings["tfs"], out _settings))
                {
                    // The last selected collection and project become foundation field values
                    // under "ProjectCollection" and "Project".
                    storage.StoreLastSelectedFoundationFieldAndValue("ProjectCollection",
                        _settings.SelectedTeamProjectCollectionId);
                    storage.StoreLastSelectedFoundationFieldAndValue("Project", _settings.SelectedTeamProjectId);

                    foreach (var projectKey in _settings.ProjectFields.Keys)
                    {
                        var projectId = projectKey;
                        // Projects whose field map is null or empty add nothing.
                        if (_settings.ProjectFields[projectId] != null)
                        {
                            if (_settings.ProjectFields[projectId].Keys.Count > 0)
                            {
                                foreach (var fieldKey in _settings.ProjectFields[projectId].Keys)
                                {
                                    var fieldName = fieldKey;
                                    var fieldSetting = _settings.ProjectFields[projectId][fieldName];

                                    // Each field becomes a setting that depends on Project having
                                    // this id. For example, key "p1" with Name "Area" and
                                    // DefaultValue "x" gives parent Project = "p1", FieldName
                                    // "Area", DefaultValue "x"; FieldName comes from Name, not the
                                    // map key.
                                    storage.StoreDependentFieldSettingForField("Project", projectId, new DependentFieldSetting
                                    {
                                        ParentFieldName = "Project",
                                        ParentFieldValue = projectId,
                                        DefaultValue = fieldSetting.DefaultValue,
                                        ShowInSubmissionScreen = fieldSetting.IsDisplayable,
                                        FieldName = fieldSetting.Name
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // The dictionary is new, so Add cannot hit a duplicate; a null connectionName makes
            // Add throw.
            newSettings.Add(connectionName, MappingUtils.ToXml(storage));

            return newSettings;
        }
    }

    /// <summary>
    /// Has the same chain shape as TfsReconfigurer, but for settings saved under "VersionOne".
    /// </summary>
    internal class VersionOneReconfigurer : PublisherSettingsUpgrade
    {
        protected List<PublisherSettingsUpgrade> _reconfigurers = new List<PublisherSettingsUpgrade>
        {

            #region VersionOne Reconfigurer

            new VersionOneV193Reconfigurer()

            #endregion

        };

        public override Dictionary<string, string> Reconfigure(string connectionName, Dictionary<string, string> settings)
        {
            //Execute each reconfigurers to reconfigure the settings for v1.9.3
            foreach (var reconfigurer in _reconfigurers)
            {
                settings = reconfigurer.Reconfigure(connectionName, settings);
            }
            return settings;
        }
    }

    internal class VersionOneV193Reconfigurer : PublisherSettingsUpgrade
    {
        public override Dictionary<string, string> Reconfigure(string connectionName, Dictionary<string, string> settings)
        {
            var newSettings = new Dictionary<string, string>();

            var storage = new PublisherSettingStorage {Version = new Version("1.9.3")};

            if (settings.ContainsKey("VersionOne"))
            {
                var versionOneXml = settings["VersionOne"];
                // The old VersionOne XML is pointed at the TFS types, so it is read as TfsSettings
                // and converted the same way as the TFS step.
                versionOneXml = versionOneXml.Replace("Brarozo.TrackerForVersionOne", "Brarozo.Trackers.Tfs");

                settings["VersionOne"] = versionOneXml;
                TfsSettings _settings = null;

                // On a failed parse, the output holds only the 1.9.3 version for this connection.
                if (MappingUtils.TryToObject<TfsSettings>(settings["VersionOne"], out _settings))
                {
                    storage.StoreLastSelectedFoundationFieldAndValue("ProjectCollection",
                        _settings.SelectedTeamProjectCollectionId);
                    storage.StoreLastSelectedFoundationFieldAndValue("Project", _settings.SelectedTeamProjectId);

                    foreach (var projectKey in _settings.ProjectFields.Keys)
                    {
                        var projectId = projectKey;
                        if (_settings.ProjectFields[projectId] != null)
                        {
                            if (_settings.ProjectFields[projectId].Keys.Count > 0)
                            {
                                foreach (var fieldKey in _settings.ProjectFields[projectId].Keys)
                                {
                                    var fieldName = fieldKey;
                                    var fieldSetting = _settings.ProjectFields[projectId][fieldName];

                                    storage.StoreDependentFieldSettingForField("Project", projectId, new DependentFieldSetting
                                    {
                                        ParentFieldName = "Project",
                                        ParentFieldValue = projectId,
                                        DefaultValue = fieldSetting.DefaultValue,
                                        ShowInSubmissionScreen = fieldSetting.IsDisplayable,
                                        FieldName = fieldSetting.Name
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // As in the TFS step, the result always has one entry keyed by connection name,
            // whether or not old settings were found.
            newSettings.Add(connectionName, MappingUtils.ToXml(storage));

            return newSettings;
        }
    }
}
