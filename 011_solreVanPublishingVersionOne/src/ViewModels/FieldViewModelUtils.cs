/*
 * Picks the field-definition XML for a project from a string settings dictionary and turns it into
 * FieldViewModel objects, optionally keeping only displayable or only hidden fields. A per-project
 * entry, keyed by account URL and project id, wins over the shared default entry. IsLoadedForUrl
 * and CleanSetting decide whether the cached defaults still belong to the current URL. Both the
 * settings path and the file path end in ToFieldObject, which deserializes a list of Field and
 * wraps each one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.VersionOne.Models;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    internal static class FieldViewModelUtils
    {
        /// <summary>
        /// Get the fields according to project information
        /// </summary>
        /// <param name="project">Requested project</param>
        /// <param name="account">Account of that project</param>
        /// <param name="settings">Stored settings holding the field definitions</param>
        public static IEnumerable<FieldViewModel> BuildFieldViewModels(ProjectItem project, PublisherSettings account, Dictionary<string, string> settings, string defaultConfigPath, bool? isDisplayable = null)
        {
            // With Url "u" and project Id "7" the key becomes "VersionOne_u_7_Fields".
            var projectSettingKey = String.Format(FieldsSettingsEndpoint, account.Url, project.Id);
            // Falls back to the default entry when the project entry is missing or empty; the
            // default key must then exist, or the indexer throws KeyNotFoundException. The Replace
            // narrows eight-space indentation after each CRLF to two spaces.
            var settingValue = settings.ContainsKey(projectSettingKey) && !string.IsNullOrEmpty(settings[projectSettingKey])
                                   ? settings[projectSettingKey].Replace("\r\n        ", "\r\n  ")
                                   : settings[DefaultFieldsSettingsEndpoint].Replace("\r\n        ", "\r\n  ");
            return ToFieldObject(settingValue, isDisplayable);
        }

        public const string FieldsSettingsEndpoint = "VersionOne_{0}_{1}_Fields";
        public const string DefaultFieldsSettingsEndpoint = "VersionOne_Default_Fields";
        public const string LoadedUrlEndpoint = "VersionOne_URL_Loaded";

        public static bool IsLoadedForUrl(IDictionary<string, string> settings, string url)
        {
            // The URL match ignores case, and cached defaults that are empty count as not loaded;
            // the && order checks the default entry before the URL entry is read.
            return settings.ContainsKey(LoadedUrlEndpoint) &&
                   settings.ContainsKey(DefaultFieldsSettingsEndpoint) &&
                   !string.IsNullOrEmpty(settings[DefaultFieldsSettingsEndpoint]) &&
                   settings[LoadedUrlEndpoint].ToLower() == url.ToLower();
        }

        public static void CleanSetting(IDictionary<string, string> settings)
        {
            // ToList takes a snapshot because assigning into the dictionary while enumerating it
            // would throw; entries are set to null rather than removed, and Contains matches
            // "VersionOne_" anywhere in a key, case-sensitively.
            var settingsToClean = settings.Where(s => s.Key.Contains("VersionOne_")).ToList();
            foreach (var item in settingsToClean)
            {
                settings[item.Key] = null;
            }
        }

        /// <summary>
        /// Resolved once, relative to the application's base directory.
        /// </summary>
        public static string DefaultConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_configs/VersionOne.Fields.xml");

        public static IEnumerable<FieldViewModel> LoadFieldsFromFile(string file, bool? isDisplayable = null)
        {
            return ToFieldObject(LoadFromFile(file), isDisplayable);
        }

        private static string LoadFromFile(string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        private static IEnumerable<FieldViewModel> ToFieldObject(string xml, bool? isDisplayable = null)
        {
            // Select is lazy, so GetViewModel runs again on each enumeration; with isDisplayable
            // null every field is returned.
            var displayableFiles = MappingUtils.ToObject<List<Field>>(xml).Select(f => FieldViewModel.GetViewModel(f));
            if (isDisplayable != null)
                displayableFiles = displayableFiles.Where(f => f.IsDisplayable == isDisplayable.Value);

            return displayableFiles;
        }
    }
}
