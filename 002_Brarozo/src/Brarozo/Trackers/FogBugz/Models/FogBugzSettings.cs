/*
 * Holds the FogBugz publisher's selected project and per-project field settings as a data
 * contract. The Jira upgrade reads the outer FieldSettings key as the project id; the inner key
 * indexes that project's FieldSetting entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarozo.Trackers.FogBugz.Models
{
    /// <summary>
    /// This object holds all the FogBugz settings
    /// </summary>
    [DataContract()]
    class FogBugzSettings
    {
        private Dictionary<string, Dictionary<string, FieldSetting> > _fieldSettings;

        /// <summary>
        /// Gets or Sets the SelectedProjectId
        /// </summary>
        [DataMember()]
        public String SelectedProjectId { get; set; }

        [DataMember()]
        public Dictionary<string, Dictionary<string, FieldSetting> > FieldSettings
        {
            get
            {
                // Lazy creation means the getter never returns null, even after null is assigned.
                if(_fieldSettings == null)
                {
                    _fieldSettings = new Dictionary<string, Dictionary<string, FieldSetting> >();
                }

                return _fieldSettings;
            }

            set
            {
                _fieldSettings = value;
            }
        }
    }
}
