/*
 * Provides the do-nothing base that settings migrations derive from: both virtual steps hand back
 * the very dictionary they were given, so a subclass overrides only the step it needs. The
 * protected constants give every subclass one spelling for the stored block's key, the flat legacy
 * keys and the newer setting names.
 */
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// Base of the per-publisher settings upgrades and reconfigurers. Each step takes a
    /// connection's stored settings and returns them in the newer form; the base returns them
    /// unchanged.
    /// </summary>
    internal class PublisherSettingsUpgrade
    {
        protected const string c_PublisherSettingsParameterName = "PublisherSettings";
        protected const string c_LastSelectedFoundationField = "ixProject";

        /// <summary>
        /// The fixed legacy names below all begin with this prefix, and the three suffixes are
        /// endings that longer legacy key names carry.
        /// </summary>
        protected const string c_LegacyPublisherSettingPrefix = "PublisherSetting_";
        protected const string c_LegacyPublisherSettingSelectedCustomFieldsSuffix = "_SelectedCustomFields";
        protected const string c_LegacyPublisherSettingCustomFieldDefaultsSuffix = "_CustomFieldDefaults";
        protected const string c_LegacyPublisherSettingBoardTeamsSuffix = "_BoardTeams";
        protected const string c_LegacyPublisherSettingStoriesSuffix = "_Stories";
        protected const string c_LegacyPublisherSettingBoardTeam = "PublisherSetting_BoardTeam";
        protected const string c_LegacyPublisherSettingProject = "PublisherSetting_Project";
        protected const string c_LegacyPublisherSettingAssignedTo = "PublisherSetting_AssignedTo";
        protected const string c_LegacyPublisherSettingSeverity = "PublisherSetting_Severity";
        protected const string c_LegacyPublisherSettingState = "PublisherSetting_State";
        protected const string c_LegacyPublisherSettingOrganization = "PublisherSetting_Organization";
        protected const string c_LegacyPublisherSettingExtraField = "PublisherSetting_ExtraField";

        /// <summary>
        /// Names of settings in the newer form; most share an ending with a legacy key above
        /// (Project with PublisherSetting_Project), while Name, Priority and Category have no
        /// legacy counterpart here.
        /// </summary>
        protected const string c_SettingProject = "Project";
        protected const string c_SettingName = "Name";
        protected const string c_SettingAssignedTo = "AssignedTo";
        protected const string c_SettingPriority = "Priority";
        protected const string c_SettingCategory = "Category";
        protected const string c_SettingSeverity = "Severity";
        protected const string c_SettingState = "State";
        protected const string c_SettingOrganization = "Organization";
        protected const string c_SettingExtraField = "ExtraField";

        /// <summary>
        /// The base ignores the publisher name and returns the same instance it received, so a
        /// caller cannot tell from the result whether anything changed, and null comes back as
        /// null.
        /// </summary>
        public virtual Dictionary<string, string> Upgrade(string publisherUniqueName, Dictionary<string, string> settings)
        {
            return settings;
        }

        /// <summary>
        /// The same pass-through for reconfiguring a named connection; the connection name is not
        /// used here.
        /// </summary>
        public virtual Dictionary<string, string> Reconfigure(string connectionName, Dictionary<string, string> settings)
        {
            return settings;
        }
    }
}
