/*
 * Data contracts for the older saved TFS settings: the selected team project collection and
 * project ids, and per-project maps of field settings. The upgrade code reads these from XML with
 * MappingUtils and turns them into 1.9.3 storage.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarozo.Trackers.Tfs.Models
{
    /// <summary>
    ///     Represents a Tfs submit setting using for submission's information.
    /// </summary>
    [DataContract]
    internal class TfsSettings
    {
        /// <summary>
        /// As the upgrade code reads it, the outer key is a project id and the inner key a field.
        /// The field stays null until ProjectFields is first read.
        /// </summary>
        private Dictionary<string, Dictionary<string, FieldSetting>> _projectFields;

        private string _selectedTeamProjectCollectionId;
        private string _selectedTeamProjectId;

        public TfsSettings()
        {
        }

        [DataMember]
        public string SelectedTeamProjectCollectionId
        {
            get { return _selectedTeamProjectCollectionId; }
            set { _selectedTeamProjectCollectionId = value; }
        }

        [DataMember]
        public string SelectedTeamProjectId
        {
            get { return _selectedTeamProjectId; }

            set { _selectedTeamProjectId = value; }
        }

        [DataMember]
        public Dictionary<string, Dictionary<string, FieldSetting>> ProjectFields
        {
            get
            {
                // The map is created on first read, so an object deserialized without a
                // ProjectFields value still gives an empty map and callers can loop over its Keys.
                // Inner maps are not created here and may be null.
                if (_projectFields == null)
                {
                    _projectFields = new Dictionary<string, Dictionary<string, FieldSetting>>();
                }
                return _projectFields;
            }
            // Assigning null is allowed; the next read replaces it with an empty map.
            set { _projectFields = value; }
        }
    }

    /// <summary>
    /// Holds one field's saved setting. The upgrade keeps only Name, DefaultValue and IsDisplayable
    /// and drops Id, ProjectId and Value.
    /// </summary>
    [DataContract]
    internal class FieldSetting
    {
        private int _id;
        private string _projectId;

        private string _name;
        private string _value;
        /// <summary>
        /// Becomes ShowInSubmissionScreen when the setting is upgraded.
        /// </summary>
        private bool _isDisplayable;
        private string _defaultValue;

        public FieldSetting()
        {
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string ProjectId
        {
            get { return _projectId; }
            set { _projectId = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [DataMember]
        public bool IsDisplayable
        {
            get { return _isDisplayable; }
            set { _isDisplayable = value; }
        }

        [DataMember]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
    }
}
