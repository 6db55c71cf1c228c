/*
 * Data contract for a project. Its ID, name, defect fields and dependence rules are serialized.
 * Its lookup lists, releases, release cycles and users are marked IgnoreDataMember, so they live
 * only in memory and must be filled in separately after loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace solreVan.Publishing.Hpqc.Models
{
    [DataContract(Namespace = "solreVan.Publishing.Hpqc.Models", Name = "Project")]
    public class Project
    {
        string _id;
        string _name;
        Collection<Field> _defectFields;
        Collection<DependenceRule> _dependenceRules;
        Collection<LookupList> _availableLists;
        Collection<NameIDValue> _releases;
        Collection<NameIDValue> _releaseCycles;
        Collection<NameIDValue> _users;

        /// <summary>
        /// Only DependenceRules starts as an empty collection. DefectFields and the four ignored
        /// collections stay null until assigned, which is why GetFieldBy checks DefectFields for
        /// null before querying it.
        /// </summary>
        public Project()
        {
            DependenceRules = new Collection<DependenceRule>();
        }

        #region Serializable data members
        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public Collection<Field> DefectFields
        {
            get { return _defectFields; }
            set { _defectFields = value; }
        }

        [DataMember]
        public Collection<DependenceRule> DependenceRules
        {
            get { return _dependenceRules; }
            set { _dependenceRules = value; }
        }
        #endregion

        #region Non Serializable properties
        /// <summary>
        /// The data contract serializer skips members marked IgnoreDataMember and does not run the
        /// constructor, so after deserialization these collections come back null.
        /// </summary>
        [IgnoreDataMember]
        public Collection<LookupList> AvailableLists
        {
            get { return _availableLists; }
            set { _availableLists = value; }
        }
        [IgnoreDataMember]
        public Collection<NameIDValue> Releases
        {
            get { return _releases; }
            set { _releases = value; }
        }
        [IgnoreDataMember]
        public Collection<NameIDValue> ReleaseCycles
        {
            get { return _releaseCycles; }
            set { _releaseCycles = value; }
        }

        [IgnoreDataMember]
        public Collection<NameIDValue> Users
        {
            get { return _users; }
            set { _users = value; }
        }
        #endregion
    }
}
