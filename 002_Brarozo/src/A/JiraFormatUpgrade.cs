/*
 * Runs Jira publisher settings through each upgrade in _availableUpgrades in list order, which is
 * currently only the legacy conversion, and returns what the last one produces.
 */
using System.Collections.Generic;

namespace A
{
    class JiraFormatUpgrade: PublisherSettingsUpgrade
    {
        protected List<PublisherSettingsUpgrade> _availableUpgrades = new List<PublisherSettingsUpgrade>()
        {
            new JiraLegacySettingsUpgrade()
        };

        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            foreach(PublisherSettingsUpgrade upgrade in _availableUpgrades)
            {
                // The output of one upgrade becomes the input of the next.
                settings = upgrade.Upgrade(publisherUniqueName, settings);
            }

            return settings;
        }
    }
}
