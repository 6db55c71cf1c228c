/*
 * Describes one custom field of a FogBugz project as a data contract. It is stored inside
 * FogBugzSettings.FieldSettings, and the Jira upgrade reads only its Id, DefaultValue and
 * IsDisplayable.
 */
using System;
using System.Runtime.Serialization;

namespace Brarozo.Trackers.FogBugz.Models
{
    /// <summary>
    /// Only members marked with DataMember take part in the data contract.
    /// </summary>
    [DataContract()]
    class FieldSetting
    {
        /// <summary>
        /// Gets or Sets the ProjectId
        /// </summary>
        [DataMember()]
        public String ProjectId { get; set; }

        /// <summary>
        /// Gets or Sets the Id
        /// </summary>
        [DataMember()]
        public String Id { get; set; }

        /// <summary>
        /// Gets or Sets the Name
        /// </summary>
        [DataMember()]
        public String Name { get; set; }

        /// <summary>
        /// Gets or Sets the Value
        /// </summary>
        [DataMember()]
        public String Value { get; set; }

        /// <summary>
        /// Gets or Sets the IsDisplayable
        /// </summary>
        [DataMember()]
        public bool IsDisplayable { get; set; }

        /// <summary>
        /// Gets or Sets the DefaultValue
        /// </summary>
        [DataMember()]
        public string DefaultValue { get; set; }
    }
}
