/*
 * Serializable store of per-publisher choices: the last value picked for each foundation field,
 * and dependent-field settings grouped first by parent field name and then by parent value. Both
 * dictionaries are created lazily in their getters, so an instance whose dictionaries were never
 * set or came back null from deserialization still works. Storing a dependent setting replaces any
 * earlier one with the same field name under the same parent pair. Lookups return null rather than
 * throwing when nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Generic {
    [DataContract( Name = "PublisherSettingStorage", Namespace = "solreVan.Publishing.Generic.PublisherSettingStorage" )]
    public class PublisherSettingStorage {
        private Dictionary<string, string> _lastSelectedFoundationFieldsAndValues;
        private Dictionary<string, Dictionary<string, List<DependentFieldSetting>>> _dependentFieldSettings;

        [DataMember] public Version Version { get; set; }

        /// <summary>
        /// Private, yet still a DataMember, so it is written and read by the serializer while
        /// callers reach it only through the two methods below.
        /// </summary>
        [DataMember] private Dictionary<string, string> LastSelectedFoundationFieldsAndValues {
            get { return _lastSelectedFoundationFieldsAndValues ?? (_lastSelectedFoundationFieldsAndValues = new Dictionary<string, string>()); }
            set { _lastSelectedFoundationFieldsAndValues = value; }
        }

        [DataMember] internal Dictionary<string, Dictionary<string, List<DependentFieldSetting>>> DependentFieldSettings {
            get { return _dependentFieldSettings ?? (_dependentFieldSettings = new Dictionary<string, Dictionary<string, List<DependentFieldSetting>>>()); }
            set { _dependentFieldSettings = value; }
        }

        /// <summary>
        /// Adds a new name or overwrites the stored value, so each field name keeps exactly one
        /// last value.
        /// </summary>
        public void StoreLastSelectedFoundationFieldAndValue( string fieldName, string fieldValue ) {
            if (LastSelectedFoundationFieldsAndValues.ContainsKey( fieldName )) {
                LastSelectedFoundationFieldsAndValues[fieldName] = fieldValue;
            } else {
                LastSelectedFoundationFieldsAndValues.Add( fieldName, fieldValue );
            }
        }

        public string GetLastSelectedFoundationFieldAndValue( string fieldName ) {
            // Unknown names yield null; a null fieldName throws from the dictionary lookup.
            return !LastSelectedFoundationFieldsAndValues.ContainsKey( fieldName ) ? null : LastSelectedFoundationFieldsAndValues[fieldName];
        }

        public bool ContainsDependentFieldSettings( string parentFieldName, string parentFieldValue ) {
            return DependentFieldSettings.ContainsKey( parentFieldName ) && DependentFieldSettings[parentFieldName].ContainsKey( parentFieldValue );
        }

        /// <summary>
        /// Keeps at most one setting per field name for each parent name and value pair reached
        /// through this method.
        /// </summary>
        public void StoreDependentFieldSettingForField( string parentFieldName, string parentFieldValue, DependentFieldSetting dependentFieldSetting ) {
            if (dependentFieldSetting == null) {
                throw new ArgumentException( "dependenFieldSetting" );
            }
            if (String.IsNullOrEmpty( dependentFieldSetting.FieldName )) {
                throw new ArgumentException( "Dependent field setting must specify its field name." );
            }

            // The passed object itself is changed, so the caller's instance ends up carrying these
            // parent values and is the one stored.
            dependentFieldSetting.ParentFieldName = parentFieldName;
            dependentFieldSetting.ParentFieldValue = parentFieldValue;

            // Makes sure the outer entry and the inner list exist before the duplicate search
            // below indexes into them.
            if (!DependentFieldSettings.ContainsKey( parentFieldName )) {
                DependentFieldSettings.Add( parentFieldName, new Dictionary<string, List<DependentFieldSetting>>() {
                    {parentFieldValue, new List<DependentFieldSetting>()}
                } );
            } else if (!DependentFieldSettings[parentFieldName].ContainsKey( parentFieldValue )) {
                DependentFieldSettings[parentFieldName].Add( parentFieldValue, new List<DependentFieldSetting>() );
            }

            // Matches by field name; the parent checks hold for every stored item because each was
            // stamped with its parent pair on the way in.
            IEnumerable<DependentFieldSetting> query = from x in DependentFieldSettings[parentFieldName][parentFieldValue]
                                                       where x.FieldName == dependentFieldSetting.FieldName && x.ParentFieldName == parentFieldName && x.ParentFieldValue == parentFieldValue
                                                       select x;
            // Materialized before the list is replaced, so the filter below works on a fixed set
            // of matches.
            var dependentFieldSettings = query as DependentFieldSetting[] ?? query.ToArray();
            // Example: stored [A, B] and a new A' with A's field name gives a rebuilt list [B],
            // then A' is added, ending as [B, A'].
            if (dependentFieldSettings.Any()) {
                var newDependentFieldSettings = new List<DependentFieldSetting>();
                AppUtils.Each( DependentFieldSettings[parentFieldName][parentFieldValue], item => {
                    // Contains compares references here, since DependentFieldSetting does not
                    // override Equals.
                    if (!dependentFieldSettings.Contains( item )) {
                        newDependentFieldSettings.Add( item );
                    }
                } );
                DependentFieldSettings[parentFieldName][parentFieldValue] = newDependentFieldSettings;
            }
            DependentFieldSettings[parentFieldName][parentFieldValue].Add( dependentFieldSetting );
        }

        /// <summary>
        /// A null or empty list throws; items are stored one by one, so a later item with the same
        /// field name replaces an earlier one.
        /// </summary>
        public void StoreDependentFieldSettingsForField( string parentFieldName, string parentFieldValue, List<DependentFieldSetting> dependentFieldSettings ) {
            if (dependentFieldSettings == null || dependentFieldSettings.Count == 0) {
                throw new ArgumentException( "dependenFieldSettings" );
            }
            foreach (var dependentFieldSetting in dependentFieldSettings) {
                StoreDependentFieldSettingForField( parentFieldName, parentFieldValue, dependentFieldSetting );
            }
        }

        public List<DependentFieldSetting> GetDependentFieldSettingsForField( string parentFieldName, string parentFieldValue ) {
            // Returns the stored list itself, not a copy, so changes to it change the storage.
            return !ContainsDependentFieldSettings( parentFieldName, parentFieldValue ) ? null : DependentFieldSettings[parentFieldName][parentFieldValue];
        }
    }
}
