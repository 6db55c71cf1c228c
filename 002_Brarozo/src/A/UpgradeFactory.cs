/*
 * Sends a publisher's stored settings to the matching format-upgrade class, chosen by publisher
 * name. Each call builds a fresh upgrade object, so no state carries between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace A
{
    /// <summary>
    /// Creates the Upgrade objects
    /// </summary>
    static class UpgradeFactory
    {
        /// <summary>
        /// Runs the format upgrades of the publisher called name over settings;
        /// settings are returned unchanged when that publisher has none
        /// </summary>
        public static Dictionary<string, string> Upgrade(string name, string publisherUniqueName, Dictionary<string, string> settings)
        {
            // Lowercasing makes the match case-insensitive, so Jira, JIRA and jira all reach
            // JiraFormatUpgrade. A null name throws NullReferenceException.
            switch (name.ToLower())
            {
                case "fogbugz":
                    return new FogBugzFormatUpgrade().Upgrade(publisherUniqueName, settings);
                case "clubhouse":
                    return new ClubhouseFormatUpgrade().Upgrade(publisherUniqueName, settings);
                case "<unreadable-publisher-name-1>":
                    return new VB().Upgrade(publisherUniqueName, settings);
                case "<unreadable-publisher-name-2>":
                    return new XB().Upgrade(publisherUniqueName, settings);
                case "rally":
                    return new RallyFormatUpgrade().Upgrade(publisherUniqueName, settings);
                case "jira":
                    return new JiraFormatUpgrade().Upgrade(publisherUniqueName, settings);
                default:
                    // The caller gets back the same dictionary instance it passed in.
                    return settings;
            }

        }
    }
}
