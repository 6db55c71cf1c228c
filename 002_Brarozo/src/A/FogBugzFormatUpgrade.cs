/*
 * Runs FogBugz publisher settings through each upgrade in _availableUpgrades in list order, which
 * is currently only the legacy-format conversion, and returns the final result.
 */
using System.Collections.Generic;

namespace A
{
    class FogBugzFormatUpgrade: PublisherSettingsUpgrade
    {
        protected List<PublisherSettingsUpgrade> _availableUpgrades = new List<PublisherSettingsUpgrade>()
        {
            new FogBugzLegacySettingsUpgrade()
        };

        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            foreach (PublisherSettingsUpgrade upgrade in _availableUpgrades)
            {
                // Each step works on the dictionary returned by the step before it.
                settings = upgrade.Upgrade(publisherUniqueName, settings);
            }

           return settings;
        }
    }
}
