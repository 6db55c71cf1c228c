/*
 * Reads and writes Rally settings kept as strings in a key/value dictionary handed in by the
 * caller. Workspace and project IDs are stored as decimal text and read back as nullable longs.
 * Per-project field configuration is held as one serialized string. GetFields deserializes that
 * string into a cached dictionary on first use, and SaveFieldSettings reserializes the whole cache
 * after each update. MigrateSetting rewrites a stored configuration written under an older model
 * namespace into the current format, but does nothing once the cache has been filled. A
 * ReaderWriterLockSlim is taken around the cache in both GetFields and SaveFieldSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally
{
    /// <summary>
    /// Giúp quản lý + load các config liên quan đến Rally
    /// </summary>
    internal class RallySetting
    {
        /// <summary>
        /// Key for the serialized per-project field configuration; the other two keys each hold a
        /// single ID as decimal text.
        /// </summary>
        private const string ProjectsSettingKey = "RallyProjects";
        private const string WorkspaceSettingKey = "RallySelectedWorkspaceID";
        private const string ProjectSettingKey = "RallySelectedProjectID";

        /// <summary>
        /// The dictionary is kept by reference, so every setter and save below writes straight into
        /// the caller's settings.
        /// </summary>
        public RallySetting(IDictionary<string, string> settings)
        {
            _settings = settings;
        }

        public long? WorkspaceID
        {
            // A missing key or an empty value yields null; any other text must parse as a long, so
            // a value like "abc" throws FormatException.
            get { return _settings.ContainsKey(WorkspaceSettingKey) && !string.IsNullOrEmpty(_settings[WorkspaceSettingKey]) ? long.Parse(_settings[WorkspaceSettingKey]) : (long?) null; }
            // Clearing the ID stores a null entry rather than removing the key, and the getter
            // treats that the same as a missing key.
            set { _settings[WorkspaceSettingKey] = value.HasValue ? value.ToString() : null; }
        }

        public long? ProjectID
        {
            get { return _settings.ContainsKey(ProjectSettingKey) && !string.IsNullOrEmpty(_settings[ProjectSettingKey]) ? long.Parse(_settings[ProjectSettingKey]) : (long?)null; }
            set { _settings[ProjectSettingKey] = value.HasValue ? value.ToString() : null; }
        }

        /// <summary>
        /// Giúp đọc config Field theo Project ID
        /// </summary>
        /// <param name="projectID"></param>
        /// <returns></returns>
        public Collection<Field> GetFields(long projectID)
        {
            // The cache is rebuilt from the stored string only while it is null or empty, so once
            // projects are loaded or saved this method no longer reads the settings string.
            if (_projectSettings == null || _projectSettings.Count == 0)
            {
                //Đọc config
                var projectsConfig = _settings.ContainsKey(ProjectsSettingKey) ? _settings[ProjectsSettingKey] : null;
                try
                {
                    _rwLocker.EnterReadLock();
                    //Dựng _projectSettings theo config
                    _projectSettings = new Dictionary<long, Project>();
                    // Stored text that cannot be mapped is cleared to an empty string so later
                    // loads skip it, and the cache then keeps whatever TryToObject returned
                    // through its out parameter.
                    if (!string.IsNullOrEmpty(projectsConfig) &&
                        !MappingUtils.TryToObject(projectsConfig, out _projectSettings))
                    {
                        _settings[ProjectsSettingKey] = string.Empty;
                    }
                }
                finally
                {
                    _rwLocker.ExitReadLock();
                }
            }

            //Trả lại config Field cho Project theo ID
            return _projectSettings != null && _projectSettings.ContainsKey(projectID) ? _projectSettings[projectID].Fields : null;
        }

        /// <summary>
        /// Phục vụ update config cho Project vào setting
        /// </summary>
        /// <param name="projectSetting"></param>
        public void SaveFieldSettings(Project projectSetting)
        {
            //Update lượt bộ nhớ
            try
            {
                _rwLocker.EnterWriteLock();

                if (_projectSettings == null)
                {
                    _projectSettings = new Dictionary<long, Project>();
                }

                // Storing by ID means saving the same project twice keeps only the latest copy,
                // and the whole dictionary, not just this project, is then serialized back into
                // the settings.
                _projectSettings[projectSetting.ID] = projectSetting;
                _settings[ProjectsSettingKey] = MappingUtils.ToXml(_projectSettings);
            }
            finally
            {
                _rwLocker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Helper method for migrate setting format that has been changed
        /// </summary>
        public void MigrateSetting()
        {
            // The cache check means calling this after GetFields has loaded projects leaves the
            // stored string unchanged.
            if (_projectSettings == null || _projectSettings.Count == 0)
            {
                var projectsConfig = _settings.ContainsKey(ProjectsSettingKey) ? _settings[ProjectsSettingKey] : null;
                if (projectsConfig != null && projectsConfig.Contains("Brarozo.Trackers.Rally.Models"))
                {
                    //Convert formart config
                    var xDocument = XDocument.Parse(projectsConfig);
                    var root = xDocument.Root;
                    // The root is treated as an "ArrayOfX" wrapper whose entries are named X in
                    // the root's namespace; for example, a root named "ArrayOfEntry" leads to a
                    // search for "Entry" elements.
                    var xmlElementName = root.Name.LocalName.Replace("ArrayOf", "");
                    var xmlElementNamespace = root.Name.NamespaceName;
                    var elements = xDocument.Descendants(XName.Get(xmlElementName, xmlElementNamespace)).Select(e => e).ToList();
                    var projectSetting = new Dictionary<long, Project>();
                    var oldNamespace = XNamespace.Get("Brarozo.Trackers.Rally.Models");
                    foreach (var element in elements)
                    {
                        // Key and Value sit in the root's namespace, while project and field
                        // members sit in the older namespace; a missing element throws
                        // NullReferenceException and bad text throws a parse error, ending the
                        // migration before anything is written.
                        var oldKey = long.Parse(element.Element(XName.Get("Key", xmlElementNamespace)).Value);
                        var oldValue = element.Element(XName.Get("Value", xmlElementNamespace));

                        var oldRef = oldValue.Element(oldNamespace + "Ref").Value;
                        var oldName = oldValue.Element(oldNamespace + "Name").Value;
                        var oldFields = new Collection<Field>();
                        foreach (var oldField in oldValue.Descendants(oldNamespace + "Field"))
                        {
                            oldFields.Add(new Field()
                                          {
                                              DateFormat = oldField.Element(oldNamespace + "DateFormat").Value,
                                              DisplayName = oldField.Element(oldNamespace + "DisplayName").Value,
                                              FieldName = oldField.Element(oldNamespace + "FieldName").Value,
                                              IsCustom = bool.Parse(oldField.Element(oldNamespace + "IsCustom").Value),
                                              IsRequired = bool.Parse(oldField.Element(oldNamespace + "IsRequired").Value),
                                              IsShowed = bool.Parse(oldField.Element(oldNamespace + "IsShowed").Value),
                                              MaxLength = int.Parse(oldField.Element(oldNamespace + "MaxLength").Value),
                                              Type = (FieldType)Enum.Parse(typeof(FieldType), oldField.Element(oldNamespace + "Type").Value),
                                              Value = GetExpandoObject((FieldType)Enum.Parse(typeof(FieldType), oldField.Element(oldNamespace + "Type").Value), oldField.Element(oldNamespace + "Value"), oldNamespace)
                                          });
                        }

                        projectSetting.Add(oldKey, new Project() { ID = oldKey, Name = oldName, Ref = oldRef, Fields = oldFields });
                    }

                    // Reached only after every entry has converted, so any failure above leaves
                    // the stored string as it was.
                    _settings[ProjectsSettingKey] = MappingUtils.ToXml(projectSetting);
                }
            }
        }

        /// <summary>
        /// Empty text gives null except for web links; dates go through DateTime.Parse with the
        /// current culture, web links are rebuilt from their LinkID and DisplayString children, and
        /// every other type keeps the raw string.
        /// </summary>
        private object GetExpandoObject(FieldType type, XElement valueElement, XNamespace oldNamespace)
        {
            var valueString = valueElement.Value;
            if (string.IsNullOrEmpty(valueString) && type != FieldType.WebLink)
            {
                return null;
            }
            
            switch (type)
            {
                case FieldType.Date:
                    return DateTime.Parse(valueString);

                case FieldType.WebLink:
                    var weblink = new WebLink();
                    // An empty web-link element still gives a WebLink object, with default
                    // properties, instead of null.
                    if (string.IsNullOrEmpty(valueString)) return weblink;
                    weblink.LinkID = valueElement.Element(oldNamespace + "LinkID").Value;
                    weblink.DisplayString = valueElement.Element(oldNamespace + "DisplayString").Value;
                    return weblink;
            }

            return valueString;
        }

        private Dictionary<long, Project> _projectSettings;
        private readonly IDictionary<string, string> _settings;
        private ReaderWriterLockSlim _rwLocker = new ReaderWriterLockSlim();
    }

}
