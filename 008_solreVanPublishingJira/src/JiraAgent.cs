/*
 * Wraps a Jira SOAP client so projects can be read and issues created. The constructor builds the
 * endpoint from the settings URL. Login stores a session token that every later service call
 * passes, so Login has to run first. LoadProjectDetails reads a project's issue types, fetches
 * priorities, versions and components in parallel, and then builds each issue type's field list,
 * reusing cached field settings when the cache has them. Publish turns a record into a
 * RemoteIssue, creates it and uploads file attachments, and PrepareException turns service-call
 * failures into PublishingException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using solreVan.Publishing.Contracts;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Jira.com.atlassian.jira;
using solreVan.Publishing.Jira.Models;

namespace solreVan.Publishing.Jira
{
    /// <summary>
    /// Owns one SOAP client and one session token, and releases the client in Dispose.
    /// </summary>
    internal class JiraAgent : IDisposable
    {
        /// <summary>
        /// Kept so Login can read the credentials and Publish can read the base URL after
        /// construction.
        /// </summary>
        private readonly PublisherSettings connectionSettings;
        /// <summary>
        /// Declared volatile because LoadProjectDetails reads the client and the token from worker
        /// tasks as well as from the calling thread.
        /// </summary>
        private volatile JiraSoapServiceService jiraService;
        private volatile string token;

        public JiraAgent(PublisherSettings settings)
        {
            connectionSettings = settings;

            var url = settings.Url.Trim() + (settings.Url.Trim().EndsWith("/") ? string.Empty : "/") + "rpc/soap/jirasoapservice-v2";

            // Timeout is in milliseconds, and the system default proxy is applied to every
            // request.
            jiraService = new JiraSoapServiceService
            {
                Timeout = settings.TimeoutInMillis,
                Url = url,
                Proxy = WebRequest.DefaultWebProxy
            };
        }

        public static readonly string[] DefaultValues = new string[] { "VALUE_1", "VALUE_2", "VALUE_3", "VALUE_4" };

        public void Login()
        {
            try
            {
                // The returned token replaces any earlier one; every other service call in this
                // class sends it.
                token = jiraService.login(connectionSettings.UserName, connectionSettings.Password);
            }
            catch (Exception ex)
            {
                throw PrepareException(ex);
            }
        }

        public string GetFieldIdByName(string fieldName, string projectKey, string issueTypeId)
        {
            try
            {
                // The issue type ID arrives as a string; a non-numeric value makes long.Parse
                // throw, and the catch below wraps that error like a service failure.
                var attributes = jiraService.getFieldsForCreate(token, projectKey, long.Parse(issueTypeId)).ToList();
                // Field names are matched without regard to case; if two fields share a name this
                // way, SingleOrDefault throws and that error is wrapped too.
                var currentField = attributes.SingleOrDefault(_ => string.Equals(_.name, fieldName, StringComparison.InvariantCultureIgnoreCase));

                // An empty string, not null, means no field with that name exists for the project
                // and issue type.
                return currentField != null ? currentField.id : string.Empty;
            }
            catch (Exception ex)
            {
                throw PrepareException(ex);
            }
        }

        public Collection<Project> LoadProjects()
        {
            try
            {
                var projects = new Collection<Project>();
                // Only each project's ID, name and key are copied; issue types and other details
                // come later from LoadProjectDetails.
                var remoteProjects = jiraService.getProjectsNoSchemes(token);

                Array.ForEach(remoteProjects, _ =>
                {
                    var project = new Project { ID = _.id, Name = _.name, ProjectKey = _.key };
                    projects.Add(project);
                });

                return projects;
            }
            catch (Exception ex)
            {
                throw PrepareException(ex);
            }
        }

        public Project LoadProjectDetails(string projectId, string projectKey, string projectName, ProjectDataAdapter cache)
        {
            Project result;

            try
            {
                var current = new Project { ID = projectId, Name = projectName, ProjectKey = projectKey };

                // Issue types are loaded first and on the calling thread, because the loop below
                // walks them after the parallel lookups finish.
                current.IssueTypes = this.GetIssueTypes(current.ID);

                Collection<NameIDValue> priorities = null;
                Collection<NameIDValue> versions = null;
                Collection<NameIDValue> components = null;

                // The three lookups do not depend on one another, so they run at the same time and
                // write into the captured locals above.
                var tasks = new[]
                {
                    Task.Factory.StartNew(() => priorities = this.GetPriorityList()),
                    Task.Factory.StartNew(() => versions = this.GetVersions(projectKey)),
                    Task.Factory.StartNew(() => components = this.GetComponents(projectKey))
                };

                // Blocks until all three tasks end, so the locals are assigned before the loop
                // reads them; a failure in any task is rethrown here.
                Task.WaitAll(tasks);

                // Load fields logic here
                foreach (var item in current.IssueTypes)
                {
                    // All issue types get the same priority, component and version lists, since
                    // those lists come from the project rather than the issue type.
                    item.Priorities = priorities;
                    item.AvailableComponents = components;
                    item.AvailableVersions = versions;
                    // Runs after the shared lists are set, because GetFields reads them from the
                    // issue type to fill accepted values.
                    item.Fields = this.GetFields(projectId, projectKey, item, cache);
                }

                result = current;
            }
            catch (AggregateException ax)
            {
                // A failed task surfaces from WaitAll as an AggregateException. The first inner
                // exception is the real cause, and it is passed through PrepareException.
                throw PrepareException(ax.InnerException ?? ax.Flatten());
            }
            catch (Exception ex)
            {
                throw PrepareException(ex);
            }

            return result;
        }

        public Collection<IssueType> GetIssueTypes(string projectId)
        {
            try
            {
                // Each remote issue type is reduced to its ID and name.
                var rissues = jiraService.getIssueTypesForProject(token, projectId);

                return new Collection<IssueType>(rissues.Select(_ => new IssueType { ID = _.id, Name = _.name }).ToList());
            }
            catch (Exception ex)
            {
                throw PrepareException(ex);
            }
        }

        public PublishingResult Publish(PublishingRecord record, Project project, IssueType selectedType, List<Field> selectedFields, List<Attachment> attachments)
        {
            // The description, trace steps and links for linked attachments are joined, and then
            // the internal markers are replaced with Jira wiki markup: Heading1 becomes "h3. ",
            // Heading3 becomes "h4. ", Note becomes "{noformat} ", and Heading2 is removed.
            var resultDescription = (record.Description + Environment.NewLine + record.TraceSteps + attachments.ToEmbeddedLinks(false))
                .Replace(Markers.Heading1, "h3. ")
                .Replace(Markers.Heading2, string.Empty)
                .Replace(Markers.Heading3, "h4. ")
                .Replace(Markers.Note, "{noformat} ")
                .Replace(Markers.NewLine, "\n\r\n");

            // Only the project key, summary, description and issue type are always set; every
            // other property is filled only when a matching field is shown and has a value.
            var issue = new RemoteIssue
            {
                project = project.ProjectKey,
                summary = record.Title,
                description = resultDescription,
                type = selectedType.ID,
            };

            // Standard fields are found by FieldId among shown fields only, so a hidden field or
            // one with a null Value leaves the property unset. A select field's Value has to be a
            // NameIDValue, since its ID is what gets sent.
            var priority = selectedFields.SingleOrDefault(_ => _.FieldId == "priority" && _.IsShowed);
            if (priority != null && priority.Value != null)
            {
                issue.priority = ((NameIDValue)priority.Value).ID;
            }

            var environment = selectedFields.SingleOrDefault(_ => _.FieldId == "environment" && _.IsShowed);
            if (environment != null && environment.Value != null)
            {
                issue.environment = environment.Value.ToString();
            }

            var duedate = selectedFields.SingleOrDefault(_ => _.FieldId == "duedate" && _.IsShowed);
            if (duedate != null && duedate.Value != null)
            {
                // Convert.ToDateTime accepts a DateTime value or a string that parses as a date.
                issue.duedate = Convert.ToDateTime(duedate.Value);
            }

            var additionalProjects = selectedFields.SingleOrDefault(_ => _.FieldId == "components" && _.IsShowed);
            if (additionalProjects != null && additionalProjects.Value != null)
            {
                // Only one component is sent, even though the remote property takes an array.
                issue.components = new[] { new RemoteComponent { id = ((NameIDValue)additionalProjects.Value).ID } };
            }

            var affectsVersion = selectedFields.SingleOrDefault(_ => _.FieldId == "versions" && _.IsShowed);
            if (affectsVersion != null && affectsVersion.Value != null)
            {
                // Affected versions and fix versions each send a single version ID.
                issue.affectsVersions = new[] { new RemoteVersion { id = ((NameIDValue)affectsVersion.Value).ID } };
            }

            var fixVersion = selectedFields.SingleOrDefault(_ => _.FieldId == "fixVersions" && _.IsShowed);
            if (fixVersion != null && fixVersion.Value != null)
            {
                issue.fixVersions = new[] { new RemoteVersion { id = ((NameIDValue)fixVersion.Value).ID } };
            }

            var assignee = selectedFields.SingleOrDefault(_ => _.FieldId == "assignee" && _.IsShowed);
            if (assignee != null && assignee.Value != null)
            {
                issue.assignee = assignee.Value.ToString();
            }

            // Custom fields
            var customFields = new List<RemoteCustomFieldValue>();

            // Custom fields are included only when they are shown, flagged as custom and not null,
            // and each one sends a single value.
            foreach (var item in selectedFields.Where(_ => _.IsShowed && _.IsCustomField && _.Value != null))
            {
                string[] fieldValues = null;

                if (item.Value is DateTime)
                {
                    // Dates are formatted as year-month-day with zero-padded numbers, for example
                    // 2024-03-05; other values are sent as their ToString text.
                    fieldValues = new string[] { ((DateTime)item.Value).ToString("yyyy-MM-dd") };
                }
                else
                {
                    fieldValues = new string[] { item.Value.ToString() };
                }

                // The field's FieldId is used directly as the Jira custom field ID.
                customFields.Add(new RemoteCustomFieldValue { customfieldId = item.FieldId, values = fieldValues });
            }

            // When no custom field qualifies, the array is left unset instead of being sent empty.
            if (customFields.Count > 0)
            {
                issue.customFieldValues = customFields.ToArray();
            }

            try
            {
                // The issue returned by the server replaces the local one, because its key is
                // needed for the uploads and the result.
                issue = jiraService.createIssue(token, issue);
                // Attachments marked AttachAsLink are already embedded as links in the
                // description, so only the others are uploaded, one per call, named after the file
                // name in Location. An upload failure is thrown even though the issue already
                // exists.
                foreach (var attach in attachments.Where(a => a.AttachAsLink == false))
                {
                    this.jiraService.addBase64EncodedAttachmentsToIssue(this.token, issue.key, new[] { Path.GetFileName(attach.Location) }, new[] { Convert.ToBase64String(attach.Content) });
                }
            }
            catch (OutOfMemoryException oomex)
            {
                // Caught before the general handler, so it gets this fixed message instead of
                // going through PrepareException.
                throw new PublishingException("Insignificant value changed. There is not enough memory to continue the execution of the program.", oomex);
            }
            catch (Exception ex)
            {
                throw this.PrepareException(ex);
            }

            return new PublishingResult { RecordId = issue.key, RecordUrl = string.Format("{0}/browse/{1}", connectionSettings.Url.Trim(), issue.key) };
        }

        /// <summary>
        /// Like the two helpers below, this one has no catch of its own; it runs inside
        /// LoadProjectDetails' tasks, where failures reach that method's handlers.
        /// </summary>
        private Collection<NameIDValue> GetPriorityList()
        {
            var projects = jiraService.getPriorities(token);
            return new Collection<NameIDValue>(projects.Select(_ => new NameIDValue { ID = _.id, Name = _.name }).ToList());
        }

        private Collection<NameIDValue> GetComponents(string projectKey)
        {
            var projects = jiraService.getComponents(token, projectKey);
            return new Collection<NameIDValue>(projects.Select(_ => new NameIDValue { ID = _.id, Name = _.name }).ToList());
        }

        private Collection<NameIDValue> GetVersions(string projectKey)
        {
            var projects = jiraService.getVersions(token, projectKey);
            return new Collection<NameIDValue>(projects.Select(_ => new NameIDValue { ID = _.id, Name = _.name }).ToList());
        }

        /// <summary>
        /// Returns fresh Field objects each time. Saved settings come from the cache when it holds
        /// this issue type with fields, and accepted values always come from the issueType
        /// argument, so its lists have to be set first.
        /// </summary>
        public Collection<Field> GetFields(string projectId, string projectKey, IssueType issueType, ProjectDataAdapter cache)
        {
            var result = new Collection<Field>();
            var project = cache.GetProject(projectId);
            IssueType cachedIssueType = null;

            if (project != null)
            {
                if (project.IssueTypes != null)
                {
                    // Cached issue types are matched by ID, not by name.
                    cachedIssueType = project.IssueTypes.FirstOrDefault(_ => _.ID == issueType.ID);
                }
            }

            if (cachedIssueType != null && cachedIssueType.Fields != null)
            {
                foreach (var field in cachedIssueType.Fields)
                {
                    // Copies the saved ID, name, type, visibility, custom flag and value, so a
                    // value chosen earlier reappears.
                    var current = new Field()
                    {
                        FieldId = field.FieldId,
                        FieldName = field.FieldName,
                        Type = field.Type,
                        IsShowed = field.IsShowed,
                        IsCustomField = field.IsCustomField,
                        Value = field.Value
                    };

                    // Only the priority, component and version fields get accepted values; any
                    // other cached field keeps AcceptedValues unset.
                    if (field.FieldId == "priority")
                    {
                        current.AcceptedValues = new Collection<NameIDValue>(issueType.Priorities);
                    }
                    else if (field.FieldId == "components")
                    {
                        current.AcceptedValues = new Collection<NameIDValue>(issueType.AvailableComponents);
                    }
                    else if (field.FieldId == "versions" || field.FieldId == "fixVersions")
                    {
                        // Affected versions and fix versions both draw from the same project
                        // version list.
                        current.AcceptedValues = new Collection<NameIDValue>(issueType.AvailableVersions);
                    }

                    result.Add(current);
                }
            }
            else
            {
                // With nothing cached, seven standard fields are offered, all shown and without
                // values. Their FieldIds are the ones Publish looks up, so once values are chosen
                // they map straight onto the issue's properties.
                result.Add(new Field()
                {
                    FieldId = "priority",
                    FieldName = "Важность",
                    Type = FieldType.SingleSelect,
                    IsCustomField = false,
                    IsShowed = true,
                    AcceptedValues = new Collection<NameIDValue>(issueType.Priorities)
                });

                result.Add(new Field()
                {
                    FieldId = "duedate",
                    FieldName = "Срок выполнения",
                    Type = FieldType.Date,
                    IsCustomField = false,
                    IsShowed = true,
                });

                result.Add(new Field()
                {
                    FieldId = "components",
                    FieldName = "Область/Части",
                    Type = FieldType.SingleSelect,
                    IsCustomField = false,
                    IsShowed = true,
                    AcceptedValues = new Collection<NameIDValue>(issueType.AvailableComponents)
                });

                result.Add(new Field()
                {
                    FieldId = "versions",
                    FieldName = "Affects Versions/s",
                    Type = FieldType.SingleSelect,
                    IsCustomField = false,
                    IsShowed = true,
                    AcceptedValues = new Collection<NameIDValue>(issueType.AvailableVersions)
                });

                result.Add(new Field()
                {
                    FieldId = "fixVersions",
                    FieldName = "Fix Version/s",
                    Type = FieldType.SingleSelect,
                    IsCustomField = false,
                    IsShowed = true,
                    AcceptedValues = new Collection<NameIDValue>(issueType.AvailableVersions)
                });

                result.Add(new Field()
                {
                    FieldId = "assignee",
                    FieldName = "Исполнитель",
                    Type = FieldType.Text,
                    IsCustomField = false,
                    IsShowed = true
                });

                result.Add(new Field()
                {
                    FieldId = "environment",
                    FieldName = "Окружение",
                    Type = FieldType.TextArea,
                    IsCustomField = false,
                    IsShowed = true
                });
            }

            return result;
        }

        private PublishingException PrepareException(Exception ex)
        {
            // An existing PublishingException is returned unchanged, so a nested error is not
            // wrapped twice.
            if (ex is PublishingException)
            {
                return (PublishingException)ex;
            }
            else if (ex is WebException)
            {
                var webEx = (WebException)ex;
                // No response, or a 301 redirect, produces a fixed message about the address. Any
                // other WebException falls through to the generic wrap at the end, which keeps its
                // own message.
                if (webEx.Response == null || ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.MovedPermanently)
                {
                    return new PublishingException("Указанный адрес не является адресом сервиса Jira", ex);
                }
            }
            else if (ex.Message.Contains("Backup Service for Jira"))
            {
                // Any error whose message contains this text is replaced by a short message with
                // the same text.
                return new PublishingException("Backup Service for Jira", ex);
            }

            // Every other error keeps its message and is kept as the inner exception.
            return new PublishingException(ex.Message, ex);
        }

        public void Dispose()
        {
            // Releases the SOAP client; the stored token is left as it is.
            if (jiraService != null)
            {
                jiraService.Dispose();
            }
        }
    }
}
