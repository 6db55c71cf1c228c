/*
 * Connects to a TFS configuration server with the user's URL and credentials, walks its project
 * collections and team projects, and exposes the fields of each project's Bug work item type as a
 * three-level tree of UI fields (collection, project, bug fields) linked through ParentFieldName
 * and ParentFieldValue. GetIndependentFields rebuilds that tree into _independentFields on every
 * call, and GetDependentFields only filters the cached list, so its answers reflect the last
 * GetIndependentFields call. Publish reconnects, finds the chosen collection and project by
 * catalog instance id, fills a new Bug work item from the record, the attachments and the
 * submitted values, saves it and returns its id and a web link. Every connection goes through
 * CreateTfsServer, and failures reach callers as PublishingException, either through
 * HandleException or through the validation messages in Publish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;

using Field = solreVan.Publishing.Contracts.Adapter.Field;
using FieldType = solreVan.Publishing.Contracts.Adapter.FieldType;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using WorkItemField = Microsoft.TeamFoundation.WorkItemTracking.Client.Field;
using WorkItemAttachment = Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment;

namespace solreVan.Publishing.Tfs {
    /// <summary>
    /// Provides logic to create Work Items in Microsoft Team Foundation.
    /// </summary>
    [Export(typeof(IServiceAdapter))]
    internal class TfsServiceAdapter : BaseTfsServiceAdapter, IServiceAdapter {
        #region Fields


        /// <summary>
        /// Holds every UI field produced by the last GetIndependentFields call, which
        /// GetDependentFields filters; before the first call it yields an empty list.
        /// </summary>
        private List<Field> _independentFields = new List<Field>();

        /// <summary>
        /// These names are used to look up fields on the new work item and to match FieldDefinition
        /// names against the exclude, hide and non-editable lists, so they must equal the server's
        /// names exactly, because Contains compares ordinally and case-sensitively.
        /// </summary>
        private const string DescriptionFieldName = "Description";
        private const string CommentsFieldName = "Comment";
        private const string ReproductionStepsFieldName = "Repro Steps";
        private const string SystemInfoFieldName = "System Info";
        private const string TitleFieldName = "Title";

        /// <summary>
        /// Keys of the two synthetic drop-downs; Publish reads the user's choices from fieldsValues
        /// under these same keys.
        /// </summary>
        private const string ProjectCollectionFieldName = "ProjectCollection";
        private const string ProjectFieldName =  "Project";
        private const string AreaFieldName =  "Area Path";
        private const string IterationFieldName = "Iteration Path";
        private const string StateFieldName = "State";
        private const string ReasonFieldName = "Reason";
        private const string SeverityFieldName = "Severity";

        /// <summary>
        /// Compared case-insensitively against work item type names, both in GetIndependentFields
        /// and in Publish.
        /// </summary>
        private const string BugWorkItemTypeName = "Bug";

        /// <summary>
        /// Fields listed here are kept out of the UI list; unlike FieldsToHide, Publish does not
        /// consult this list, so a value submitted under one of these names is still written if the
        /// work item has that field.
        /// </summary>
        protected override string[] FieldsToExclude {
            get {
                return new string[] {
                    "Changed By",
                    "Changed Date",
                    "Created By",
                    "Created Date",
                    AreaFieldName,
                    CommentsFieldName,
                    "Discussion",
                    IterationFieldName,
                    StateFieldName,
                    "Related Links",
                    ReasonFieldName,
                    "Board Column",
                    "Board Column Done",
                    "Committed",
                    "Found in Build",
                    "Integration Build",
                    "Priority",
                    "Remaining Work",
                    "Resolved Reason",
                    "Story Points",
                    "Tags",
                    "Work Item Type",
                    "Board Lane",
                    "Original Estimate"
                };
            }
        }

        /// <summary>
        /// These fields are filled from the record or from the project choice; they are left out of
        /// the UI list, and Publish skips any submitted value under these names so it cannot
        /// overwrite what was set from the record.
        /// </summary>
        protected override string[] FieldsToHide {
            get {
                return new string[] {
                    DescriptionFieldName,
                    ReproductionStepsFieldName,
                    SystemInfoFieldName,
                    TitleFieldName,
                    ProjectFieldName
                };
            }
        }

        /// <summary>
        /// A generated bug field gets ShowInSubmissionScreen set to true only if its name appears
        /// here; every other bug field gets false.
        /// </summary>
        protected override string[] NonEditableFields {
            get {
                return new string[] {
                    "Title",
                    ReproductionStepsFieldName,
                    "System Info",
                    SeverityFieldName
                };
            }
        }
        #endregion

        #region Visible Methods

        /// <summary>
        /// Returns information about the service provider, including its name and some
        /// recommended images that can be used in an application's UI.
        /// </summary>
        /// <returns>A populated <see cref="PublisherInfo"/> object.</returns>
        public PublisherInfo GetMetadata() {
            // Static descriptor built without contacting the server.
            return new PublisherInfo() {
                DisplayName = "Team Foundation Server (TFS)",
                SmallIconUri = "/sharedresources;component/valueitems/tfs-small.png",
                LargeIconUri = "/sharedresources;component/valueitems/tfs-large.png",
                HelpUrl = "http://docs.example/doc/tfs"
            };
        }

        /// <summary>
        /// Creates a list of fields to be displayed on the UI.
        /// </summary>
        /// <param name="settings">Settings to be used when connecting to the service</param>
        /// <returns>A populated list of <see cref="Field"/> objects.</returns>
        public List<Field> GetIndependentFields(PublisherSettings settings) {
            // Reset before connecting, so no field from an earlier call survives; if building
            // fails midway, the partially filled list remains as the cache.
            this._independentFields = new List<Field>();

            try {
                //Create a connection to the TFS.
                TfsConfigurationServer tfsServer = this.CreateTfsServer(settings);

                //Retrieve the list of existing Team Project Collections 
                //(TPCs) and the corresponding projects.
                ReadOnlyCollection<CatalogNode> tpcNodes = tfsServer.CatalogNode.QueryChildren(
                    new[] { Microsoft.TeamFoundation.Framework.Common.CatalogResourceTypes.ProjectCollection },
                    false, CatalogQueryOptions.None);

                // A server with no collections yields an empty list with no drop-downs at all.
                if (tpcNodes.Count == 0) {
                    return this._independentFields;
                }

                // Root of the field tree; its accepted values are collection ids, which the
                // Project drop-downs reference through ParentFieldValue.
                Field projectCollectionField = new Field {
                    Name = ProjectCollectionFieldName,
                    DisplayName = "Project Collection",
                    ShowInSubmissionScreen = true,
                    IsFoundationField = true,
                    DisplayOrder = 1,
                    FieldType = FieldType.DropDownWithMandatoryValue,
                    HasDependentFields = true
                };

                this._independentFields.Add(projectCollectionField);

                // Each collection adds one accepted value and, if it has projects, one Project
                // drop-down whose ParentFieldValue is that collection's id; with two reachable
                // collections that have projects, the list holds two Project fields, one per
                // parent value.
                foreach (CatalogNode tpcNode in tpcNodes) {
                    //Retrieve the TPC object.
                    Guid tpcId = new Guid(tpcNode.Resource.Properties[CatalogResourcePropertyNames.InstanceId]);
                    // Each collection is opened by the instance id read from its catalog
                    // properties; an exception here is not caught by the inner guard and aborts
                    // the whole refresh through the outer handler.
                    TfsTeamProjectCollection tpc = tfsServer.GetTeamProjectCollection(tpcId);

                    // If reading the collection's catalog node raises
                    // TeamFoundationServiceUnavailableException, the collection is skipped and
                    // gets neither an accepted value nor a Project drop-down.
                    try {
                        projectCollectionField.AcceptedValues.Add(new AcceptedValue {
                            Id = tpcId.ToString(),
                            Value = tpc.CatalogNode.Resource.DisplayName
                        });
                    }
                    catch (TeamFoundationServiceUnavailableException) {
                        //Skip projects that are not accesible.
                        continue;
                    }

                    // Only direct children (recursive false) of type TeamProject are queried.
                    ReadOnlyCollection<CatalogNode> projectNodes = tpcNode.QueryChildren(
                        new[] { Microsoft.TeamFoundation.Framework.Common.CatalogResourceTypes.TeamProject },
                        false, CatalogQueryOptions.None);

                    
                    // The collection stays selectable but gets no Project drop-down, so no project
                    // can be picked under it.
                    if (projectNodes == null || projectNodes.Count == 0) {
                        //Skip fields that are not accesible.
                        continue;
                    }

                    // One Project drop-down is created per collection, and all of them share the
                    // name "Project"; only ParentFieldValue tells them apart.
                    Field projectField = new Field {
                        Name = ProjectFieldName,
                        DisplayName = ProjectFieldName,
                        ParentFieldName = projectCollectionField.Name,
                        ParentFieldValue = tpcId.ToString(),
                        IsFoundationField = true,
                        HasDependentFields = true,
                        ShowInSubmissionScreen = true,
                        FieldType = FieldType.DropDownWithMandatoryValue,
                        DisplayOrder = 2
                    };

                    // Added before its projects are scanned, so in the list each Project drop-down
                    // comes ahead of its bug fields.
                    this._independentFields.Add(projectField);

                    //Retrieve list of projects.
                    foreach (CatalogNode projectNode in projectNodes) {
                        // The project's catalog instance id becomes the accepted value id; the bug
                        // fields below use the same id as their ParentFieldValue, and Publish
                        // matches the submitted project value against it.
                        projectField.AcceptedValues.Add(new AcceptedValue {
                            Id = projectNode.Resource.Properties[CatalogResourcePropertyNames.InstanceId],
                            Value = projectNode.Resource.DisplayName
                        });
                        
                        //Create a new work item store connection.
                        WorkItemStore workItemStore = new WorkItemStore(tpc);

                        //Retrieve the project instance.
                        Microsoft.TeamFoundation.WorkItemTracking.Client.Project project =
                            workItemStore.Projects[projectNode.Resource.DisplayName];

                        // A new WorkItemStore is opened for each project, and the project is
                        // fetched by display name rather than by id; a project without a Bug type
                        // still appears in the drop-down but gets no dependent fields.
                        WorkItemType bugType = null;

                        //Retrieve the Bug type.
                        for (int i = 0; i < project.WorkItemTypes.Count; i++) {
                            // The first type whose name equals "Bug", ignoring case, is used.
                            if (project.WorkItemTypes[i].Name.Equals(
                                BugWorkItemTypeName, StringComparison.InvariantCultureIgnoreCase)) {

                                bugType = project.WorkItemTypes[i];
                                break;
                            }
                        }

                        // Numbering restarts at 3 for every project, because 1 and 2 belong to the
                        // collection and project drop-downs, so each project's fields are numbered
                        // 3, 4, 5 and so on independently of the others.
                        if (bugType != null) {
                            //Retrieve report fields.
                            int displayOrder = 3;

                            // Fields follow the Bug type's definition order, and skipped names use
                            // no number, so the first kept field gets 3 even if earlier
                            // definitions were excluded.
                            foreach (FieldDefinition fieldDefinition in bugType.FieldDefinitions) {
                                if (this.FieldsToExclude.Contains(fieldDefinition.Name) ||
                                    this.FieldsToHide.Contains(fieldDefinition.Name)) {
                                    continue;
                                }

                                // A field with allowed values becomes a mandatory drop-down
                                // whatever its data type; otherwise ConvertFieldType maps the data
                                // type, so a DateTime field without allowed values becomes a date
                                // field.
                                Field field = new Field {
                                    Name = fieldDefinition.Name,
                                    DisplayName = fieldDefinition.Name,
                                    DisplayOrder = displayOrder++,
                                    ParentFieldName = projectField.Name,
                                    ParentFieldValue = projectNode.Resource.Properties[CatalogResourcePropertyNames.InstanceId],
                                    IsFoundationField = false,
                                    DefaultValue = string.Empty,
                                    FieldType = fieldDefinition.AllowedValues.Count > 0 ?
                                        FieldType.DropDownWithMandatoryValue : this.ConvertFieldType(fieldDefinition.FieldType),
                                    ShowInSubmissionScreen = this.NonEditableFields.Contains(fieldDefinition.Name)
                                };

                                // Each allowed value is copied with the same string as id and
                                // label, so Publish writes back exactly the chosen text.
                                for (int valueIndex = 0; valueIndex < fieldDefinition.AllowedValues.Count; valueIndex++) {
                                    string fieldValue = fieldDefinition.AllowedValues[valueIndex];

                                    field.AcceptedValues.Add(new AcceptedValue {
                                        Id = fieldValue,
                                        Value = fieldValue
                                    });
                                }
                                this._independentFields.Add(field);
                            }
                        }
                    }

                    // The first project of each collection, in the order the catalog returned
                    // them, is preselected.
                    if (projectField.AcceptedValues.Count > 0) {
                        AcceptedValue firstValue = projectField.AcceptedValues.First();
                        projectField.Value = projectField.DefaultValue = firstValue.Id;
                    }
                }

                // The first reachable collection is preselected in the same way; it stays unset
                // only when every collection was skipped as unavailable.
                if (projectCollectionField.AcceptedValues.Count > 0) {
                    AcceptedValue firstValue = projectCollectionField.AcceptedValues.First();
                    projectCollectionField.Value = projectCollectionField.DefaultValue = firstValue.Id;
                }
            }
            catch (Exception ex) {
                // A TypeInitializationException becomes the fixed client-library message, a
                // PublishingException is rethrown as is, and anything else is wrapped.
                throw this.HandleException(ex);
            }

            return this._independentFields;
        }

        /// <summary>
        /// Returns a list of fields that are dependant on a particular field value
        /// </summary>
        /// <param name="settings">Settings to be used when connecting to the service</param>
        /// <param name="parentFieldName">A name of the parent field.</param>
        /// <param name="parentFieldValue">A value of the parent field.</param>
        /// <returns>Dependant fields.</returns>
        public List<Field> GetDependentFields(PublisherSettings settings, string parentFieldName, string parentFieldValue) {
            //Nothing to do.
            if (this._independentFields == null) {
                // The filter below matches parent name and value exactly: the name "Project" with
                // a project's instance id returns that project's bug fields, and
                // "ProjectCollection" with a collection id returns its Project drop-down.
                return null;
            }

            //Filter all dependant fields.
            return this._independentFields.Where(field => field.ParentFieldName == parentFieldName &&
                field.ParentFieldValue == parentFieldValue).ToList();
        }

        /// <summary>
        /// Connects to TFS and throws an exception if any service-side details are incorrect.
        /// </summary>
        /// <param name="settings">Settings to be used when connecting to the service</param>
        public VerificationResult Verify(PublisherSettings settings) {
            // Success means only that the URL parsed and authentication passed; any failure
            // surfaces as a PublishingException from CreateTfsServer, and the returned result
            // carries no further data.
            TfsConfigurationServer tfsServer = this.CreateTfsServer(settings);

            return new VerificationResult();
        }

        /// <summary>
        /// Creates a defect in remote service.
        /// </summary>
        /// <param name="settings">The publishing settings.</param>
        /// <param name="record">The <see cref="PublishingRecord"/> containing the details.</param>
        /// <param name="fieldsValues">The list of dynamic fields.</param>
        /// <param name="attachments">The list of attachments.</param>
        /// <returns>An instance of <see cref="PublishingResult"/> describing the result of the operation.</returns>
        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record,
            IDictionary<String, String[]> fieldsValues, List<Attachment> attachments) {
            // Declared outside the try so that the ValidationException handler can ask the unsaved
            // item which fields failed.
            WorkItem workItem = null;
            try {
                // Connects and authenticates before reading any input, so bad settings fail first.
                TfsConfigurationServer tfsServer = this.CreateTfsServer(settings);

                // Without a collection choice nothing is published, and the caller gets null
                // rather than an exception.
                if (!fieldsValues.ContainsKey(ProjectCollectionFieldName)) {
                    //No need to continue.
                    return null;
                }

                //Verify if Team Project is mandatory.
                string projectId = fieldsValues.ContainsKey(ProjectFieldName) ? fieldsValues[ProjectFieldName][0] : null;

                // A missing or empty project choice is an error, unlike a missing collection,
                // which returns null.
                if (string.IsNullOrEmpty(projectId)) {
                    throw new PublishingException("Collection does not contain any project that can be used to create a case.");
                }

                // Collections are queried again from the catalog instead of read from the cached
                // fields, so Publish does not depend on GetIndependentFields having run.
                ReadOnlyCollection<CatalogNode> tpcNodes = tfsServer.CatalogNode.QueryChildren(
                    new [] { CatalogResourceTypes.ProjectCollection },
                    false, CatalogQueryOptions.None);

                bool found = false;

                // The submitted collection is found by comparing its catalog instance id string
                // ordinally with the submitted value; the matched branch always ends in a return
                // or a throw.
                foreach (CatalogNode tpcNode in tpcNodes) {
                    if (found) {
                        break;
                    }

                    if (tpcNode.Resource.Properties[CatalogResourcePropertyNames.InstanceId] ==
                        fieldsValues[ProjectCollectionFieldName][0]) {

                        found = true;

                        //Create a connection to the TPC and TFS.
                        TfsTeamProjectCollection tpc = tfsServer.GetTeamProjectCollection(
                            new Guid(fieldsValues[ProjectCollectionFieldName][0]));

                        // If the chosen collection lists no projects, the method returns null
                        // instead of throwing.
                        ReadOnlyCollection<CatalogNode> projectNodes = tpcNode.QueryChildren(
                            new[] { CatalogResourceTypes.TeamProject },
                            false, CatalogQueryOptions.None);

                        if (projectNodes == null || projectNodes.Count == 0) {
                            //User is not authorized for the selected project.
                            return null;
                        }

                        //Create a new work item store connection.
                        WorkItemStore workItemStore = new WorkItemStore(tpc);

                        //Retrieve the project instance.
                        Microsoft.TeamFoundation.WorkItemTracking.Client.Project project = null;

                        // The project is matched by catalog instance id, the same id
                        // GetIndependentFields offered, but fetched from the store by display
                        // name.
                        foreach (CatalogNode projectNode in projectNodes) {
                            if (projectNode.Resource.Properties[CatalogResourcePropertyNames.InstanceId] == projectId) {
                               project = workItemStore.Projects[projectNode.Resource.DisplayName];
                               break;
                            }
                        }

                        // Thrown when the submitted project id is not among the projects of the
                        // chosen collection.
                        if (project == null) {
                            throw new PublishingException("Project could not be accessed in the selected TPC.");
                        }

                        WorkItemType bugType = null;

                        //Retrieve the Bug type.
                        for (int i = 0; i < project.WorkItemTypes.Count; i++) {
                            if (project.WorkItemTypes[i].Name.Equals(
                                BugWorkItemTypeName, StringComparison.InvariantCultureIgnoreCase)) {

                                bugType = project.WorkItemTypes[i];
                                break;
                            }
                        }

                        // Publishing needs the Bug type, so a project without it fails here.
                        if (bugType == null) {
                            throw new PublishingException("Required work item type could not be found");
                        }

                        //Create a new work item.
                        workItem = bugType.NewWorkItem();

                        //Add values to new work item.
                        workItem.Fields[TitleFieldName].Value = record.Title;

                        // A null description counts as empty, so the concatenations below contain
                        // only the other parts.
                        string description = record.Description ?? string.Empty;

                        // Built once and appended to Description in both branches below.
                        string attachmentUrls =
                            AttachmentUtils.ToEmbeddedLinks(attachments, false).FormatForTfs();

                        // With a Repro Steps field, the trace steps go there as HTML: FormatForTfs
                        // first turns markers into Environment.NewLine, each newline then becomes
                        // <br />, and the result is wrapped in a div; the description itself is
                        // not passed through FormatForTfs. Without that field, the description and
                        // trace steps are joined by a newline and formatted together.
                        if (workItem.Fields.Contains(ReproductionStepsFieldName)) {
                            workItem.Fields[DescriptionFieldName].Value = description + attachmentUrls;

                            workItem.Fields[ReproductionStepsFieldName].Value =
                                string.Format("<div>{0}</div>",
                                record.TraceSteps.FormatForTfs().Replace(Environment.NewLine, "<br />"));
                        }
                        else {
                            workItem.Fields[DescriptionFieldName].Value =
                                (description + Environment.NewLine + record.TraceSteps).FormatForTfs() +
                                attachmentUrls;
                        }

                        // System Info follows the same pattern: HTML in its own field when the
                        // work item has one, otherwise appended to Description after a newline; an
                        // empty environment string writes nothing in either case.
                        if (workItem.Fields.Contains(SystemInfoFieldName)) {
                            if (!string.IsNullOrEmpty(record.EnvironmentInformation)) {
                                workItem.Fields[SystemInfoFieldName].Value =
                                    string.Format("<div>{0}</div>",
                                    record.EnvironmentInformation.FormatForTfs().Replace(Environment.NewLine, "<br />"));
                            }
                        }
                        else {
                            if (!string.IsNullOrEmpty(record.EnvironmentInformation))
                            {
                                workItem.Fields[DescriptionFieldName].Value +=
                                    (Environment.NewLine + record.EnvironmentInformation).FormatForTfs();
                            }
                        }
                        
                        //Add attachments.
                        foreach (Attachment attachment in
                            attachments.Where(IsNotInlineAttachment)) {

                            // Only attachments not flagged AttachAsLink are uploaded here, each
                            // from its Location path.
                            workItem.Attachments.Add(new WorkItemAttachment(attachment.Location));
                        }

                        //Update fields.
                        foreach (KeyValuePair<String, String[]> field in fieldsValues) {
                            // Hidden names are skipped, so submitted values cannot overwrite the
                            // title, description, repro steps or system info set above; the
                            // Project key is skipped the same way.
                            if (this.FieldsToHide.Contains(field.Key)) {

                                continue;
                            }

                            // Only the first value of each key is used, empty values leave the
                            // work item's default untouched, and keys with no matching work item
                            // field are ignored.
                            if (workItem.Fields.Contains(field.Key) && !string.IsNullOrEmpty(field.Value[0])) {
                                workItem.Fields[field.Key].Value = field.Value[0];
                            }
                        }

                        //Save the work item.
                        workItem.Save();

                        //Build and return the result.
                        string id = workItem.Id.ToString(CultureInfo.InvariantCulture);
                        // The id is read after Save, which assigns it to the new item; the last
                        // path segment of the project URI goes into the web link, so an
                        // AbsolutePath of "/a/b/c" gives "c".
                        string projectName = project.Uri.AbsolutePath.Split('/').Last();

                        // The link is the trimmed settings URL, then that segment, then
                        // "_workitems/edit/" and the id; with segment "c" and id 42 it ends in
                        // "/c/_workitems/edit/42".
                        return new PublishingResult() {
                            RecordId = id,
                            RecordUrl = string.Format("{0}/{2}/_workitems/edit/{1}",
                                settings.Url.Trim(), id, projectName)
                        };
                    }
                }

                // Reached only when no collection's instance id matched the submitted value.
                if (!found) {
                    throw new PublishingException("Could not locate the selected collection.");
                }
            }
            catch (OutOfMemoryException ex) {
                // Running out of memory while building or saving the item is reported as a generic
                // failure, with the original exception kept as the inner exception.
                throw new PublishingException("Publishing Failed.", ex);
            }
            catch (PublishingException ex) {
                // HandleException throws for this type and for TypeInitializationException itself,
                // so the outer throw only completes the syntax.
                throw this.HandleException(ex);
            }
            catch (TypeInitializationException ex) {
                throw this.HandleException(ex);
            }
            catch (Microsoft.TeamFoundation.WorkItemTracking.Client.ValidationException ex) {
                // Validate lists the fields of the unsaved item; the first field with a non-valid
                // status decides the message and ends the method by throwing.
                ArrayList errors = workItem.Validate();

                if (errors != null) {
                    foreach (object valueError in errors) {
                        if (valueError is WorkItemField) {
                            WorkItemField field = (WorkItemField)valueError;

                            if (field.Status != FieldStatus.Valid) {
                                // Each known status maps to a readable message naming the field;
                                // any other non-valid status falls back to the server message plus
                                // the status name.
                                switch (field.Status) {
                                    case FieldStatus.InvalidEmpty:
                                        throw new PublishingException("Field " + field.Name + " cannot be null.");

                                    case FieldStatus.InvalidListValue:
                                        throw new PublishingException("Field " + field.Name +
                                            " does not contain any of the allowed values.");

                                    case FieldStatus.InvalidFormat:
                                        throw new PublishingException("Field " + field.Name +
                                            " has an invalid format.");

                                    case FieldStatus.InvalidTooLong:
                                        throw new PublishingException("Field " + field.Name +
                                            " contains a value that is too long.");

                                    case FieldStatus.InvalidCharacters:
                                        throw new PublishingException("Field " + field.Name +
                                            " contains invalid characters.");

                                    case FieldStatus.InvalidDate:
                                        throw new PublishingException("Field " + field.Name + " contains an invalid date.");

                                    case FieldStatus.InvalidType:
                                        throw new PublishingException("Field " + field.Name +
                                            " contains a value of an invalid type.");

                                    case FieldStatus.InvalidPath:
                                        throw new PublishingException("Field " + field.Name + " contains an invalid path.");

                                    default:
                                        throw new PublishingException(ex.Message + " [Reason: " +
                                            field.Status.ToString() + "]");
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when a validation failure lists no field with an invalid status, and
            // the caller then gets null instead of an error.
            return null;
        }
        #endregion

        #region Hidden Methods

        /// <summary>
        /// Creates an instance of the service provider using the specified settings.
        /// </summary>
        /// <param name="settings">Settings to be used when connecting to the service</param>
        /// <returns>An instance of <see cref="TfsConfigurationServer"/>.</returns>
        private TfsConfigurationServer CreateTfsServer(PublisherSettings settings) {
            // Parses the trimmed URL and builds the credential from the settings; a null or
            // malformed URL fails inside this try and is converted like any other error.
            try {
                Uri uri = new Uri(settings.Url.Trim());
                NetworkCredential credential = NetUtils.BuildNetworkCredential(settings.UserName, settings.Password);

                TfsConfigurationServer tfsServer = new TfsConfigurationServer(uri, credential);
                // Forces authentication now, so wrong credentials or an unreachable server fail in
                // this call rather than at the first catalog query.
                tfsServer.EnsureAuthenticated();

                return tfsServer;
            }
            catch (Exception ex) {
                throw this.HandleException(ex);
            }
        }

        /// <summary>
        /// Selects attachments to upload: true unless the attachment is flagged AttachAsLink.
        /// </summary>
        private static bool IsNotInlineAttachment(Attachment attachment) {
            return !attachment.AttachAsLink;
        }
        #endregion
    }
}
