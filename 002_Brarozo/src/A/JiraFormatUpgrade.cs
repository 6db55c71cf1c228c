using System.Collections.Generic;

namespace A
{
    class JiraFormatUpgrade: JB
    {
        protected List<JB> _availableUpgrades = new List<JB>()
        {
            new JiraLegacySettingsUpgrade()
        };

        public override Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            foreach(JB upgrade in _availableUpgrades)
            {
                settings = upgrade.Upgrade(publisherUniqueName, settings);
            }

            return settings;
        }
    }
}
