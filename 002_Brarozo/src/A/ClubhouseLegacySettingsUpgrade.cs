/*
 * Converts Clubhouse settings held as flat legacy keys into one serialized
 * PublisherSettingStorage. It finds legacy keys by the shared prefix plus a board-teams or stories
 * suffix, and takes the text between them as the team. Each team's stories become dependent field
 * settings under the BoardTeam field. A story is visible only when that team's board-teams list
 * names it. Input with no legacy key is returned as is; otherwise the result holds a single entry,
 * the store's XML under publisherUniqueName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using solreVan.Publishing.Generic;
using solreVan.Core.Utilities;

namespace A
{
    class ClubhouseLegacySettingsUpgrade : PublisherSettingsUpgrade
    {
        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            Dictionary<string, List<string>> selectedBoardTeams = new Dictionary<string, List<string>>();
            Dictionary<string, Dictionary<string, string>> selectedStoriesByTeam = new Dictionary<string, Dictionary<string, string>>();

            List<string> legacySelectedBoards = settings.Keys.Where(x => IsLegacyBoardTeams(x)).ToList();
            List<string> legacySelectedStories = settings.Keys.Where(x => IsLegacyStories(x)).ToList();

            //no upgrade neccessary, just return
            if (legacySelectedBoards.Count <= 0 && legacySelectedStories.Count <= 0)
            {
                // This is the same dictionary instance that was passed in, so the caller sees no
                // change.
                return settings;
            }

            foreach (string parameterName in legacySelectedBoards)
            {
                // Replace removes every occurrence, not only the ends: with prefix P and suffix S,
                // the key P+Alpha+S gives team Alpha. Add throws if two keys reduce to the same
                // team.
                string team = parameterName.Replace(c_LegacyPublisherSettingPrefix, "").Replace(c_LegacyPublisherSettingBoardTeamsSuffix, "");
                selectedBoardTeams.Add(team, MappingUtils.ToObject<List<string>>(settings[parameterName]));
            }

            foreach (string parameterName in legacySelectedStories)
            {
                string team = parameterName.Replace(c_LegacyPublisherSettingPrefix, "").Replace(c_LegacyPublisherSettingStoriesSuffix, "");
                selectedStoriesByTeam.Add(team, MappingUtils.ToObject<Dictionary<string, string>>(settings[parameterName]));
            }

            PublisherSettingStorage store = new PublisherSettingStorage();
            store.Version = new Version("1.0.0.0");

            // The previously chosen team becomes the last-selected value of the BoardTeam
            // foundation field; if the key is absent, none is stored.
            if (settings.ContainsKey(c_LegacyPublisherSettingBoardTeam))
                store.StoreLastSelectedFoundationFieldAndValue("BoardTeam", settings[c_LegacyPublisherSettingBoardTeam]);

            // A team found only in a board-teams list produces no settings; those lists only
            // decide visibility.
            foreach (KeyValuePair<string, Dictionary<string, string>> teamStories in selectedStoriesByTeam)
            {
                List<DependentFieldSetting> dependentFieldSettings = new List<DependentFieldSetting>();

                foreach (KeyValuePair<string, string> story in teamStories.Value)
                {
                    // Example: team Alpha with stories {Estimate: 3} and board list [Estimate]
                    // gives FieldName Estimate, DefaultValue 3, parent value Alpha, shown true. A
                    // team with no board list gets shown false for all its stories.
                    dependentFieldSettings.Add(
                        new DependentFieldSetting()
                        {
                            DefaultValue = story.Value,
                            FieldName = story.Key,
                            ParentFieldName = "BoardTeam",
                            ParentFieldValue = teamStories.Key,
                            ShowInSubmissionScreen = selectedBoardTeams.ContainsKey(teamStories.Key) && selectedBoardTeams[teamStories.Key].FirstOrDefault(x => x == story.Key) != null
                        }
                    );
                }

                store.StoreDependentFieldSettingsForField("BoardTeam", teamStories.Key, dependentFieldSettings);
            }

            // Every other input key, legacy or not, is dropped from the result.
            return new Dictionary<string, string>()
            {
                {publisherUniqueName, MappingUtils.ToXml(store) }
            };
        }

        private static bool IsLegacyBoardTeams(string parameterName)
        {
            if (parameterName.StartsWith(c_LegacyPublisherSettingPrefix))
            {
                return parameterName.EndsWith(c_LegacyPublisherSettingBoardTeamsSuffix);
            }

            return false;
        }

        private static bool IsLegacyStories(string parameterName)
        {
            if (parameterName.StartsWith(c_LegacyPublisherSettingPrefix))
            {
                return parameterName.EndsWith(c_LegacyPublisherSettingStoriesSuffix);
            }

            return false;
        }
    }
}
