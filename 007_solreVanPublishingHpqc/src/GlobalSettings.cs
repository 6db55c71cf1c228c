/*
 * Keeps per-session HPQC selections and a map of projects in a string dictionary supplied by the
 * caller, with in-memory copies in front of it. DomainId and ProjectId read their cache entry
 * lazily and write through on set. GetProject fills the project map from the serialized cache
 * entry whenever it finds the map null or empty, and SetProject updates the map and re-serializes
 * all of it under the same key. NormalizeComplexCacheValue rewrites an older data-contract XML
 * form of that entry by parsing it with LINQ to XML, through GetField, GetFieldValue and the two
 * collection builders. It only has an effect while no map is loaded. The read-write lock guards
 * the project map but not the domain and project id properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Hpqc.Models;
using System.Xml.Linq;
using System.Threading;
using System.Collections.ObjectModel;

namespace solreVan.Publishing.Hpqc
{
    /// <summary>
    /// Hp quality center oturum içinde tutulan ayarlar 
    /// </summary>
    internal class GlobalSettings
    {
        #region Consts
        private const string ProjectsKey = "HpqcProjects";
        private const string DomainSettingKey = "HpqcSelectedDomainId";
        private const string ProjectSettingKey = "HqpcSelectedProjectId";
        #endregion

        /// <summary>
        /// Guards _projects: GetProject takes the read side and SetProject the write side.
        /// </summary>
        private ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Project map keyed by project id; null until the first GetProject or SetProject, and
        /// reloaded from the cache whenever it is empty.
        /// </summary>
        private Dictionary<string, Project> _projects;
        /// <summary>
        /// Backing store shared with the caller; it holds only strings, so projects are kept as
        /// serialized XML under ProjectsKey.
        /// </summary>
        private readonly IDictionary<string, string> sessionCacheValues;
        private string domainId;
        private string projectId;

        /// <summary>
        /// GlobalSettings sınıfının yeni bir örneğini oluşturur.
        /// </summary>
        /// <param name="sessionCacheValues">Oturum cache değerlerini içeren nesne.</param>
        public GlobalSettings(IDictionary<string, string> sessionCacheValues)
        {
            this.sessionCacheValues = sessionCacheValues;
        }

        /// <summary>
        /// Seçilmiş alanı.
        /// </summary>
        public string DomainId
        {
            get
            {
                // A null or empty field triggers a fresh lookup, so a missing key yields null and
                // is looked up again on every read; once found, the value stays in the field even
                // if the dictionary changes later.
                if (string.IsNullOrEmpty(domainId))
                {
                    domainId = this.sessionCacheValues.ContainsKey(DomainSettingKey) ? this.sessionCacheValues[DomainSettingKey] : null;
                }
                return domainId;
            }
            set
            {
                domainId = value;
                // Writes through so the value outlives this instance; assigning null stores a null
                // entry rather than removing the key.
                this.sessionCacheValues[DomainSettingKey] = value;
            }
        }

        /// <summary>
        /// Seçilmiş proje.
        /// </summary>
        public string ProjectId
        {
            get
            {
                // Same lazy read-then-remember rule as DomainId.
                if (string.IsNullOrEmpty(projectId))
                {
                    projectId = this.sessionCacheValues.ContainsKey(ProjectSettingKey) ? this.sessionCacheValues[ProjectSettingKey] : null;
                }
                return projectId;
            }
            set
            {
                projectId = value;
                // Writes through to the shared dictionary, as DomainId does.
                this.sessionCacheValues[ProjectSettingKey] = value;
            }
        }

        /// <summary>
        /// Id'si belirtilen projeyi döndürür.
        /// </summary>
        /// <param name="projectId">Projenin id'si.</param>
        /// <returns></returns>
        public Project GetProject(string projectId)
        {
            try
            {
                readWriteLock.EnterReadLock();
                // An empty map counts as not loaded, so a session with no projects re-reads the
                // cache entry on each call.
                if (_projects == null || _projects.Count == 0)
                {
                    string projects = this.sessionCacheValues.ContainsKey(ProjectsKey) ? this.sessionCacheValues[ProjectsKey] : null;
                    // Starting from an empty map means a missing or empty cache entry still leaves
                    // a usable map.
                    _projects = new Dictionary<string, Project>();

                    if (!string.IsNullOrEmpty(projects))
                    {
                        // The out argument replaces _projects, so the empty map from above
                        // survives only when there is nothing to convert; NameIDValue is passed as
                        // an extra known type because field values can hold it.
                        bool isConverted = MappingUtils.TryToObject(projects, out _projects, new[] { typeof(NameIDValue) });
                        // Eğer işlem başarısız olduysa projeleri boş ata 
                        if (!isConverted)
                        {
                            // Blanking the entry stops the same unreadable text from being parsed
                            // again on later calls; the in-memory map is whatever the failed
                            // conversion left.
                            this.sessionCacheValues[ProjectsKey] = string.Empty;
                        }
                    }
                }

                // The null check covers a conversion that left the map null; an unknown id gives
                // null, and a null id throws from ContainsKey whenever a map exists.
                return _projects != null && _projects.ContainsKey(projectId) ? _projects[projectId] : null;
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Projeyi session cache'e ekler.
        /// </summary>
        /// <param name="project"></param>
        public void SetProject(Project project)
        {
            try
            {
                readWriteLock.EnterWriteLock();
                // If nothing was loaded yet, the map starts empty, so the entry written below
                // holds only this project and replaces whatever the cache had.
                if (_projects == null)
                {
                    _projects = new Dictionary<string, Project>();
                }
                // The indexer adds or replaces, so a project with an existing Id overwrites the
                // old one.
                _projects[project.Id] = project;
                // The whole map is serialized each time, with the same NameIDValue known type that
                // GetProject uses to read it back.
                this.sessionCacheValues[ProjectsKey] = MappingUtils.ToXml(_projects, new[] { typeof(NameIDValue) });
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Projeye ait defect field'ları döndürür.
        /// </summary>
        /// <param name="projectId">Projenin id'si.</param>
        /// <returns></returns>
        public Collection<Field> GetDefectFieldsOfProject(string projectId)
        {
            Project project = GetProject(projectId);
            if (project == null)
            {
                // An unknown project gives null rather than an empty collection, so callers must
                // check for it.
                return null;
            }
            return project.DefectFields;
        }

        /// <summary>
        /// Session cache eski bir şekilde serialize edilmişse serialize edilme şeklini değiştirir.
        /// </summary>
        public void NormalizeComplexCacheValue()
        {
            if (_projects == null || _projects.Count == 0)
            {
                string projects = this.sessionCacheValues.ContainsKey(ProjectsKey) ? this.sessionCacheValues[ProjectsKey] : null;
                // Only runs while no project map is loaded in memory, so it must be called before
                // the first GetProject or SetProject to affect what this instance reads. The
                // marker is the lowercase-"solrevan" data contract namespace; values without it are
                // left untouched.
                if (projects != null && projects.Contains("http://schemas.datacontract.org/2004/07/solrevan.Publishing.Hpqc.Models"))
                {
                    // Malformed XML throws here and leaves the cache entry unchanged.
                    XDocument doc = XDocument.Parse(projects);

                    XElement root = doc.Root;
                    // Derives the entry element name from the dictionary root; for example, a root
                    // named ArrayOfKeyValueOfstringProjectX gives entries named
                    // KeyValueOfstringProjectX in the root's namespace.
                    string rootName = doc.Root.Name.LocalName.Replace("ArrayOf", "");
                    string rootNamespace = doc.Root.Name.NamespaceName;
                    // Descendants matches entries at any depth, not only direct children of the
                    // root.
                    IEnumerable<XElement> values = doc.Descendants(XName.Get(rootName, rootNamespace));

                    List<XElement> projectNodes = values.Select(x => x).ToList();

                    Dictionary<string, Project> projectsDic = new Dictionary<string, Project>();

                    XNamespace projectNamespace = XNamespace.Get("http://schemas.datacontract.org/2004/07/solrevan.Publishing.Hpqc.Models");
                    foreach (XElement projectNode in projectNodes)
                    {
                        // Key and Value sit in the root's namespace, while the project's own
                        // members use the model namespace; a missing Key, Value or Name element
                        // throws a NullReferenceException.
                        string key = projectNode.Element(XName.Get("Key", rootNamespace)).Value;
                        XElement value = projectNode.Element(XName.Get("Value", rootNamespace));
                        string projectName = value.Element(projectNamespace + "Name").Value;
                        Collection<Field> fields = GetProjectDefectCollection(projectNamespace, value);
                        Collection<DependenceRule> dependenceRules = GetDependencyRuleCollection(projectNamespace, value);

                        // Add throws on a repeated key, so a duplicate entry aborts the conversion
                        // before anything is written back.
                        projectsDic.Add(key, new Project()
                        {
                            Id = key,
                            Name = projectName,
                            DefectFields = fields,
                            DependenceRules = dependenceRules
                        });
                    }

                    // Only the cache string is replaced and _projects is left as it is, so the new
                    // form is read on the next load; unlike SetProject, no known types are passed
                    // here.
                    this.sessionCacheValues[ProjectsKey] = MappingUtils.ToXml(projectsDic, null);
                }
            }
        }

        private Collection<Field> GetProjectDefectCollection(XNamespace namespaceName, XElement projectValue)
        {
            // Every element under the project's DefectFields becomes one field, in document
            // order.
            Collection<Field> fields = new Collection<Field>(projectValue.Descendants(namespaceName + "DefectFields").Elements()
                .Select(x => GetField(namespaceName, x)).ToList());

            return fields;
        }

        private Field GetField(XNamespace namespaceName, XElement fieldValue)
        {
            Field field = new Field();
            // Every element read in this method must exist, since reading Value from a missing one
            // throws.
            field.Name = fieldValue.Element(namespaceName + "Name").Value;

            field.Label = fieldValue.Element(namespaceName + "Label").Value;

            // bool.Parse accepts true or false in any letter case and throws on anything else,
            // including an empty element.
            field.IsShowed = bool.Parse(fieldValue.Element(namespaceName + "IsShowed").Value);
            field.Required = bool.Parse(fieldValue.Element(namespaceName + "Required").Value);
            field.System = bool.Parse(fieldValue.Element(namespaceName + "System").Value);
            // An empty ListID becomes null; any other text must parse as an int or the conversion
            // throws.
            field.ListID = string.IsNullOrEmpty(fieldValue.Element(namespaceName + "ListID").Value) ? default(int?) : int.Parse(fieldValue.Element(namespaceName + "ListID").Value);
            // Enum.Parse matches the member name case-sensitively and also accepts a numeric
            // string.
            field.Type = (FieldType)Enum.Parse(typeof(FieldType), fieldValue.Element(namespaceName + "Type").Value);

            // The type is parsed again so that GetFieldValue can choose how to read the Value
            // element.
            field.Value = GetFieldValue((FieldType)Enum.Parse(typeof(FieldType), fieldValue.Element(namespaceName + "Type").Value), fieldValue.Element(namespaceName + "Value"), namespaceName);

            return field;
        }

        private Collection<DependenceRule> GetDependencyRuleCollection(XNamespace namespaceName, XElement projectValue)
        {
            // The list name and id live in a namespace spelled with uppercase "solreVan", while the
            // list's value names use the lowercase "solrevan" one; the two are not interchangeable
            // in XName lookup, which is case-sensitive.
            XNamespace kListNamespace = XNamespace.Get("http://schemas.datacontract.org/2004/07/solreVan.Publishing.Hpqc.Models");
            XNamespace kPRuleNamespace = XNamespace.Get("http://schemas.datacontract.org/2004/07/solrevan.Publishing.Hpqc.Models");

            Collection<DependenceRule> dependenceRuleCollection = new Collection<DependenceRule>();
            // Descendants includes DependenceRule elements at any depth below the project value,
            // in the namespace that NormalizeComplexCacheValue passes in.
            foreach (XElement dependencyRuleValue in projectValue.Descendants(namespaceName + "DependenceRule"))
            {
                DependenceRule dependenceRule = new DependenceRule();
                // Primary and secondary fields go through GetField, so they need the same full set
                // of child elements as defect fields.
                dependenceRule.PrimaryField = GetField(namespaceName, dependencyRuleValue.Element(namespaceName + "PrimaryField"));
                dependenceRule.SecondaryField = GetField(namespaceName, dependencyRuleValue.Element(namespaceName + "SecondaryField"));

                Collection<MatchingRule> matchingRules = new Collection<MatchingRule>();
                foreach (XElement matchingRuleValue in dependencyRuleValue.Descendants(namespaceName + "MatchingRule"))
                {
                    // A matching rule without a SecondaryList element throws when the list's Name
                    // is read below.
                    XElement secondaryList = matchingRuleValue.Element(namespaceName + "SecondaryList");
                    // Values collects every descendant Name in the lowercase namespace under the
                    // list, in document order, while the list's own Name and ListId come from the
                    // uppercase one.
                    matchingRules.Add(new MatchingRule()
                    {
                        PrimaryValue = matchingRuleValue.Element(namespaceName + "PrimaryValue").Value,
                        SecondaryList = new LookupList()
                        {
                            Name = secondaryList.Element(kListNamespace + "Name").Value,
                            ListId = int.Parse(secondaryList.Element(kListNamespace + "ListId").Value),
                            Values = new Collection<string>(secondaryList.Descendants(kPRuleNamespace + "Name").Select(x => x.Value).ToList())
                        }
                    });
                }
                dependenceRule.MatchingRules = matchingRules;
                dependenceRuleCollection.Add(dependenceRule);
            }

            return dependenceRuleCollection;
        }

        private object GetFieldValue(FieldType fieldType, XElement fieldValue, XNamespace namespaceName)
        {
            // XElement.Value joins all descendant text, so a reference value counts as non-empty
            // when its ID or Name child has text; a Value with no text gives null for every type.
            string val = fieldValue.Value;
            if (string.IsNullOrEmpty(val))
            {
                return null;
            }

            switch (fieldType)
            {
                case FieldType.UsersList:
                case FieldType.Reference:
                case FieldType.LookupList:
                    if (string.IsNullOrEmpty(val))
                    {
                        return null;
                    }
                    // Both the ID and Name child elements must be present, even if one is empty,
                    // or reading them throws.
                    return new NameIDValue()
                    {
                        ID = fieldValue.Element(namespaceName + "ID").Value,
                        Name = fieldValue.Element(namespaceName + "Name").Value
                    };
                case FieldType.Date:
                    // DateTime.Parse reads the text under the current culture, so the same stored
                    // text can parse differently or fail under another culture.
                    return DateTime.Parse(val);
                default:
                    // Other field types keep the raw text as a string.
                    return val;
            }
        }
    }
}
