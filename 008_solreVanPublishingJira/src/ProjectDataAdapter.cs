/*
 * Caches Jira project metadata (projects, their issue types and fields) in memory and persists it
 * as serialized text in a caller-supplied string dictionary under fixed keys. The selected project
 * and issue type IDs are read lazily from that dictionary and written through on every set.
 * GetProject loads the project map from storage on first use under a read lock, and AddProject
 * inserts one project under a write lock and re-serializes the whole map. LoadProjects instead
 * parses the stored XML directly with LINQ to XML, keeps only projects that have issue types, and
 * writes the rebuilt map back to storage without assigning it to the in-memory map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Jira.Models;

namespace solreVan.Publishing.Jira
{
    /// <summary>
    /// Class that Applies a Adapter Behavior for Persist Data
    /// </summary>
    internal class ProjectDataAdapter
    {
        /// <summary>
        /// Shared by GetProject, which takes it for reading, and AddProject, which takes it for
        /// writing.
        /// </summary>
        private ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim();

        #region private fields

        /// <summary>
        /// Key under which the serialized project map is stored in localDictionary; the next two
        /// keys hold the selected project and issue type IDs.
        /// </summary>
        private const string PROJECTS_KEY = "JiraProjects";
        private const string SELECTED_PROJECTKEY = "JiraSelectedProjectID";
        private const string SELECTED_ISSUETPYE = "JiraSelectedIssueTypeID";

        /// <summary>
        /// The caller's dictionary, used directly as the persistence store: every property set and
        /// project save writes into it.
        /// </summary>
        private readonly IDictionary<string, string> localDictionary;
        /// <summary>
        /// Project map keyed by project ID, as AddProject stores it; GetProject looks its argument
        /// up against these keys, and the map stays null until GetProject or AddProject runs.
        /// </summary>
        private Dictionary<string, Project> projects;
        /// <summary>
        /// Cached selections; a null or empty value means the stored value is read again on the
        /// next get.
        /// </summary>
        private string projectID;
        private string issueTypeID;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor Object and Receives a Local Dictionary
        /// </summary>
        /// <param name="pdictionary"></param>
        public ProjectDataAdapter(IDictionary<string, string> pdictionary)
        {
            localDictionary = pdictionary;
        }

        #endregion

        #region Properties

        /// <summary>
        /// ProjectID Property
        /// </summary>
        public string SelectedProjectID
        {
            get
            {
                // An empty string counts as unset, so an empty selection is reread from the
                // dictionary on every get.
                if (string.IsNullOrEmpty(projectID))
                {
                    // A missing key yields null rather than throwing.
                    projectID = localDictionary.ContainsKey(SELECTED_PROJECTKEY) ? localDictionary[SELECTED_PROJECTKEY] : null;
                }

                return projectID;
            }
            set
            {
                projectID = value;
                // Write-through, so the selection persists even if this adapter is recreated from
                // the same dictionary.
                localDictionary[SELECTED_PROJECTKEY] = value;
            }
        }

        /// <summary>
        /// IssueTypeID Property
        /// </summary>
        public string SelectedIssueTypeID
        {
            get
            {
                if (string.IsNullOrEmpty(issueTypeID))
                {
                    issueTypeID = localDictionary.ContainsKey(SELECTED_ISSUETPYE) ? localDictionary[SELECTED_ISSUETPYE] : null;
                }

                return issueTypeID;
            }
            set
            {
                issueTypeID = value;
                localDictionary[SELECTED_ISSUETPYE] = value;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets a Project Object by their name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Project GetProject(string name)
        {
            try
            {
                // lock that allows concurrency of reading but not allows dirty reads.
                // This kind of lock only allows one writer and concurrent reads.
                // Each write should wait for the current running write to end.
                readerWriterLock.EnterReadLock();
                // An empty map also triggers a reload, so with nothing stored the dictionary is
                // read again on every call.
                if (projects == null || projects.Count == 0)
                {
                    string projectString = (localDictionary.ContainsKey(PROJECTS_KEY)) ? (localDictionary[PROJECTS_KEY]) : null;

                    // Starts from an empty map so that missing or empty storage gives an empty
                    // result rather than a null map.
                    projects = new Dictionary<string, Project>();
                    if (!string.IsNullOrEmpty(projectString))
                    {
                        // The deserialized map replaces projects through the out parameter, with
                        // NameIDValue passed as an extra known type, matching what AddProject
                        // serializes.
                        var result = MappingUtils.TryToObject<Dictionary<string, Project>>(projectString, out projects,
                            new Type[] { typeof(NameIDValue) });
                        // Blanks the stored text after a failed parse, so later loads skip parsing
                        // and start from an empty map.
                        if (!result)
                            localDictionary[PROJECTS_KEY] = string.Empty;
                    }
                }

                // Returns null both when no map is loaded and when the key is absent.
                return (projects == null || !projects.ContainsKey(name)) ? null : projects[name];
            }
            finally
            {
                readerWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Add a Project instance to the internal dictionary and persists the changes
        /// </summary>
        /// <param name="newproject"></param>
        public void AddProject(Project newproject)
        {
            try
            {
                readerWriterLock.EnterWriteLock();
                if (projects == null)
                {
                    projects = new Dictionary<string, Project>();
                }

                // Keyed by ID; adding a project with an existing ID replaces the earlier entry.
                projects[newproject.ID] = newproject;

                // The whole map is re-serialized on each add, not just the new project.
                localDictionary[PROJECTS_KEY] = MappingUtils.ToXml(projects, new Type[] { typeof(NameIDValue) });
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// If no projects were loaded yet, converts the projects stored in the local dictionary and stores them back
        /// </summary>
        public void LoadProjects()
        {
            // Reads storage only while the in-memory map is unset or empty.
            if (projects == null || projects.Count == 0)
            {
                string projectString = (localDictionary.ContainsKey(PROJECTS_KEY)) ? (localDictionary[PROJECTS_KEY]) : null;
                // Stored text that lacks the case-sensitive substring "Projects" is left
                // untouched.
                if (projectString != null && projectString.Contains("Projects"))
                {
                    //To Help Performance in a Large Scale of Projects
                    XDocument document = XDocument.Parse(projectString);
                    XElement root = document.Root;

                    // Stripping the "ArrayOf" prefix from the root name gives the per-entry
                    // element name, e.g. a root "ArrayOfKeyValueOfstringProject" yields entries
                    // named "KeyValueOfstringProject".
                    string rootElement = document.Root.Name.LocalName.Replace("ArrayOf", "");
                    string rootNameSpace = document.Root.Name.NamespaceName;

                    // Descendants matches entry elements at any depth that have that name in the
                    // root's namespace.
                    List<XElement> keyValues =
                        document.Descendants(XName.Get(rootElement, rootNameSpace))
                            .Select(x => x)
                            .ToList();

                    Dictionary<string, Project> dictionary = new Dictionary<string, Project>();

                    // The model elements are read in this namespace, which differs from the
                    // "solreVan.Publishing.Jira.Models" namespace declared on the data contracts.
                    XNamespace nameJiraModel = XNamespace.Get("http://schemas.datacontract.org/2004/07/solreVan.Publishing.Jira.Models");

                    foreach (XElement element in keyValues)
                    {
                        // Each entry must have Key and Value children in the root namespace; a
                        // missing child makes this throw a NullReferenceException.
                        string projectkey = element.Element(XName.Get("Key", rootNameSpace)).Value;
                        XElement valueElement = element.Element(XName.Get("Value", rootNameSpace));

                        string name = valueElement.Element(nameJiraModel + "Name").Value;
                        // Matches IssueType elements at any depth under the project value.
                        IEnumerable<XElement> issueTypesElements = valueElement.Descendants(nameJiraModel + "IssueType");

                        var types = issueTypesElements.Select(s => s).ToList();

                        // Projects with no issue types are left out of the rebuilt map.
                        if (types.Count > 0)
                        {
                            // Only ID, Name and IssueTypes are set; ProjectKey stays null.
                            Project project = new Project
                            {
                                ID = projectkey,
                                Name = name,
                                IssueTypes = new Collection<IssueType>()
                            };

                            foreach (var issuetype in types)
                            {
                                project.IssueTypes.Add(ConvertToIssueType(issuetype, nameJiraModel));
                            }

                            // Add throws an ArgumentException if two entries share a key.
                            dictionary.Add(projectkey, project);
                        }
                    }


                    // Serialized without the known-type list that AddProject passes.
                    localDictionary[PROJECTS_KEY] = MappingUtils.ToXml(dictionary);
                }
            }
        }

        /// <summary>
        /// Builds an IssueType from one stored IssueType element, mapping every Field descendant;
        /// IsRequired and AcceptedValues are not read, so they keep their defaults. bool.Parse
        /// throws on text other than true or false, and Enum.Parse throws on an unknown type name.
        /// </summary>
        private IssueType ConvertToIssueType(XElement element, XNamespace nameSpace)
        {
            string issueId = element.Element(nameSpace + "ID").Value;
            string issueName = element.Element(nameSpace + "Name").Value;

            // The Type text is parsed twice, once for the property and once to select how
            // ConvertToObject reads the value.
            Collection<Field> fields =
                new Collection<Field>(
                    element.Descendants(nameSpace + "Field")
                        .Select(f => new Field
                    {
                        FieldId = f.Element(nameSpace + "FieldId").Value,
                        FieldName = f.Element(nameSpace + "FieldName").Value,
                        IsCustomField = bool.Parse(f.Element(nameSpace + "IsCustomField").Value),
                        IsShowed = bool.Parse(f.Element(nameSpace + "IsShowed").Value),
                        Type = (FieldType)Enum.Parse(typeof(FieldType), f.Element(nameSpace + "Type").Value),
                        Value = ConvertToObject(
                            (FieldType)Enum.Parse(typeof(FieldType), f.Element(nameSpace + "Type").Value),
                            f.Element(nameSpace + "Value"),
                            nameSpace)
                        
                    }).ToList());
            
            return new IssueType
            {
                ID = issueId,
                Name = issueName,
                Fields = fields
            };
        }

        /// <summary>
        /// Value is the concatenated text of all descendants, so a SingleSelect value such as
        /// &lt;ID&gt;10&lt;/ID&gt;&lt;Name&gt;High&lt;/Name&gt; gives "10High", which is non-empty,
        /// and its ID and Name children are then read into a NameIDValue. Any other field type
        /// returns the raw text.
        /// </summary>
        private object ConvertToObject(FieldType type, XElement jirafieldValue, XNamespace nameSpace)
        {
            string value = jirafieldValue.Value;
            // An empty value gives null for every field type.
            if (string.IsNullOrEmpty(value)) return null;

            switch (type)
            {
                case FieldType.SingleSelect:
                    NameIDValue nameIDValue = new NameIDValue();
                    if (string.IsNullOrEmpty(value)) return nameIDValue;
                    nameIDValue.ID = jirafieldValue.Element(nameSpace + "ID").Value;
                    nameIDValue.Name = jirafieldValue.Element(nameSpace + "Name").Value;
                    return nameIDValue;
                default:
                    return value;
            }
        }

        #endregion
    }
}
