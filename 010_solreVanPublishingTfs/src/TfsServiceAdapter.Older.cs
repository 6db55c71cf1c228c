using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using solreVan.Publishing.Generic;
using Field = solreVan.Publishing.Contracts.Adapter.Field;
using FieldType = solreVan.Publishing.Contracts.Adapter.FieldType;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using Markers = solreVan.Publishing.Contracts.Markers;

namespace solreVan.Publishing.Tfs {

    /// <summary>
    /// The MEF export lets the host discover this adapter through IServiceAdapter.
    /// </summary>
    [Export(typeof(IServiceAdapter))]
    internal class TfsServiceAdapter:BaseTfsServiceAdapter, IServiceAdapter {

        /// <summary>
        /// This is null until GetIndependentFields runs. It is then replaced on every call and read
        /// by GetDependentFields.
        /// </summary>
        private List<Field> m_fields;

        #region Protected

        protected override string[] FieldsToExclude {
            get {
                // The array size is fixed at 26 and must equal the number of entries, or the code
                // will not compile. Names listed here are never offered on the form.
                return new string[26] {
                                          TfsFields.AreaId,
                                          TfsFields.BoardColumn,
                                          TfsFields.BoardColumnDone,
                                          TfsFields.BoardLane,
                                          TfsFields.DateCreated,
                                          TfsFields.DateModified,
                                          TfsFields.Description,
                                          TfsFields.DevelopmentOrClientAfterRelease,
                                          TfsFields.FixedInBuildNumber,
                                          TfsFields.Id,
                                          TfsFields.IterationId,
                                          TfsFields.IterationPath,
                                          TfsFields.LinkCount,
                                          TfsFields.NodeName,
                                          TfsFields.Parent,
                                          TfsFields.ProjectName,
                                          TfsFields.Rev,
                                          TfsFields.RevisedDate,
                                          TfsFields.State,
                                          TfsFields.TfsDefectCauseBreakingchange,
                                          TfsFields.TreePath,
                                          TfsFields.TriagePendingReason,
                                          TfsFields.UpdatedDate,
                                          TfsFields.AreaPath,
                                          TfsFields.FixInBuildNumberDescription,
                                          TfsFields.FixedInBuildNumberGuid
                                      };
            }
        }
        
        protected override string[] NonEditableFields {
            get {
                // Membership here only sets ShowInSubmissionScreen to true in
                // GetIndependentFields.
                return new[] {
                                 TfsFields.AssociatedBuilds,
                                 TfsFields.AssociatedChangesets,
                                 TfsFields.BoardColumn,
                                 TfsFields.BoardColumnDone,
                                 TfsFields.BoardLane,
                                 TfsFields.ChangedBy,
                                 TfsFields.ChangedByName,
                                 TfsFields.ClosedBy,
                                 TfsFields.ClosedDate,
                                 TfsFields.CreatedByName,
                                 TfsFields.CreatedDate,
                                 TfsFields.Resolution
                             };
            }
        }
        
        protected override string[] FieldsToHide {
            get {
                // These are filled by Publish from the record or used for the project lookup. They
                // are kept off the form and skipped in Publish's generic field loop, so form
                // values never overwrite them.
                return new[] {
                                 TfsFields.Description,
                                 TfsFields.ReproSteps,
                                 TfsFields.SystemInfo,
                                 TfsFields.Title,
                                 TfsFields.TeamProject
                             };
            }
        }
        #endregion

        #region Constructor

        public TfsServiceAdapter() {
        }

        #endregion

        #region Implementation of IServiceAdapter

        public PublisherInfo GetMetadata() {
            PublisherInfo info = new PublisherInfo {
                                                       DisplayName = Messages.TfsPublisherName,
                                                       SmallIconUri = "/solreVan.Publishing.Tfs;component/Images/tfs16.ico",
                                                       LargeIconUri = "/solreVan.Publishing.Tfs;component/Images/tfs24.ico",
                                                       HelpUrl = "http://www.reporter-help.example/Reporter-Tutorials"
                                                   };

            return info;
        }

        /// <summary>
        /// This method is used to specify the independent fields. It runs each time the bug reporter is invoked. The WorkItem service gets
        /// the connection to TFS Server and loads all the team projects. For those Team Projects that have the "Bug" work item type,
        /// the work item fields for the "Bug" work item type are loaded and their attributes are set within the Field object.
        /// </summary>
        /// <returns>A list of Field objects or null if no connection to the server is available.</returns>
        public List<Field> GetIndependentFields(PublisherSettings settings) {
            try {
                // Empty the list of fields before refreshing it
                m_fields = new List<Field>();

                // Connection or authentication failures throw from here already wrapped, and a
                // null collection yields a null list.
                TfsTeamProjectCollection teamProjectCollection = GetTeamProjectCollection(settings);

                if(teamProjectCollection == null) {
                    return null;
                }

                var connectionField = new Field {
                                                    Name = TfsFields.Connection,
                                                    DisplayName = Messages.TfsConnectionDisplayNameLabel,
                                                    IsFoundationField = true,
                                                    FieldType = FieldType.DropDown,
                                                    DisplayOrder = 1,
                                                    HasDependentFields = true
                                                };

                Field connection = connectionField;
                m_fields.Add(connection);

                connection.AcceptedValues.Add(new AcceptedValue {
                                                                    Id = teamProjectCollection.InstanceId.ToString(),
                                                                    Value = new Uri(settings.Url).Host
                                                                });

                // First() cannot fail here because one value was just added.
                connection.Value = connection.DefaultValue = connection.AcceptedValues.First().Id;

                // Its ParentFieldValue equals the connection Id, so GetDependentFields(Connection,
                // that Id) returns this field.
                var projectsField = new Field {
                                                  Name = TfsFields.TeamProject,
                                                  ParentFieldName = TfsFields.Connection,
                                                  ParentFieldValue = connection.Value,
                                                  DisplayName = TfsFields.TeamProject,
                                                  IsFoundationField = true,
                                                  DisplayOrder = 2,
                                                  FieldType = FieldType.DropDown,
                                                  HasDependentFields = true
                                              };

                Field projectField = projectsField;

                var store = new WorkItemStore(teamProjectCollection);
                // A project is listed even when it has no defect work item type. It then simply
                // has no dependent fields.
                foreach(Project project in store.Projects) {
                    // Add the projects to the Team Project drop-down.
                    projectField.AcceptedValues.Add(new AcceptedValue {
                                                                          Id = project.Id.ToString(),
                                                                          Value = project.Name
                                                                      });

                    WorkItemType workItemType = null;

                    // We check if the Team Project has the Bug work item type. If it does, we retrieve all the 
                    // fields in the Bug work item type.
                    for(int i = 0; i < project.WorkItemTypes.Count; i++) {
                        // The comparison ignores case and the first matching type wins. Publish
                        // uses the same rule, so the form and the saved item agree.
                        if(project.WorkItemTypes[i].Name.Equals(WorkItemTypes.DefectWorkItemType,
                            StringComparison.InvariantCultureIgnoreCase)) {
                            workItemType = project.WorkItemTypes[i];
                            break;
                        }
                    }

                    if(workItemType != null) {
                        // The first 3 fields will be Title, Description and Environment Information. Hence, we start the counter
                        // from 3. As each field looks up into the fields to exclude and adds if it not found there, the display order
                        // will be maintained nicely.
                        int displayOrder = 3;

                        // We now retrieve each field and load it into the object.
                        for(int j = 0; j < workItemType.FieldDefinitions.Count; j++) {
                            FieldDefinition field = workItemType.FieldDefinitions[j];

                            // If the field is in the list of fields to exclude, we skip.
                            if(FieldsToExclude.Contains(field.Name)) {
                                continue;
                            }

                            // If the field is in the list of fields to hide, we skip.
                            if(FieldsToHide.Contains(field.Name)) {
                                continue;
                            }

                            // Create a field and load its properties.
                            var cField = new Field {
                                                       Name = field.Name,
                                                       DisplayName = field.Name,
                                                       DisplayOrder = displayOrder++,
                                                       ParentFieldName = projectField.Name,
                                                       ParentFieldValue = project.Id.ToString(),
                                                       IsFoundationField = false,
                                                       DefaultValue = string.Empty,
                                                       FieldType =
                                                           (field.AllowedValues.Count > 0) ? FieldType.DropDown : ConvertFieldType(field.FieldType),
                                                       ShowInSubmissionScreen = NonEditableFields.Contains(field.Name)
                                                   };

                            // Any field with allowed values became a drop-down above, whatever its
                            // underlying type. ShowInSubmissionScreen is true only for names in
                            // NonEditableFields.
                            Field publishingField = cField;

                            // Some work item fields such as Title, Repro Steps are not included in the dropdown and hence the count will
                            // be zero.
                            for(int i = 0; i < field.AllowedValues.Count; i++) {
                                // Id and Value are both the raw allowed value, so the choice is
                                // written back unchanged by Publish.
                                string value = field.AllowedValues[i];
                                publishingField.AcceptedValues.Add(new AcceptedValue {
                                                                                         Id = value,
                                                                                         Value = value
                                                                                     });
                            }

                            m_fields.Add(publishingField);
                        }
                    }
                }

                // With no projects the project field is still added, but it has no value or
                // default.
                if(projectField.AcceptedValues.Count > 0) {
                    // If projects exist, select the first project in the drop down.
                    AcceptedValue selectedValue = projectField.AcceptedValues.First();
                    projectField.Value = projectField.DefaultValue = selectedValue.Id;
                }

                m_fields.Add(projectField);
                return m_fields;
            } catch(TypeInitializationException) {
                throw new PublishingException(TypeInitializationExceptionMsg);
            } catch(Exception ex) {
                throw HandleException(ex);
            }
        }


        /// <summary>
        /// All the Drop Down fields that are dependent of a particular field where the value is changed, are returned here.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="parentFieldName">The param that is used to identify the calling method.</param>
        /// <param name="parentFieldValue">The value of the field which has been changed and to which the other fields are dependent.</param>
        /// <returns>A list of Field objects representing the fields that have to be changed or added based on the change in the calling method.</returns>
        public List<Field> GetDependentFields(PublisherSettings settings, string parentFieldName, string parentFieldValue) {
            // Matching on parent name and value is exact. The result is null before the first
            // GetIndependentFields call and an empty list when nothing matches.
            return m_fields == null
                ? null
                : m_fields.Where(f => f.ParentFieldName == parentFieldName && f.ParentFieldValue == parentFieldValue).ToList();
        }


        /// <summary>
        /// Verifies that the settings provided are correct. If an error is thrown, we know that the settings are not correct.
        /// </summary>
        /// <param name="settings">The settings to connect to the TFS server.</param>
        /// <returns>A VerificationResult object. Right now, there is no implementation for that.</returns>
        public VerificationResult Verify(PublisherSettings settings) {
            // Success is shown only by the absence of an exception. Bad settings throw a
            // PublishingException from GetTeamProjectCollection.
            GetTeamProjectCollection(settings);
            return new VerificationResult();
        }


        /// <summary>
        /// This method takes in the fields or the Bug work item attached to the report and creates a new item in the TFS server.
        /// </summary>
        /// <param name="settings">The settings for connecting to the TFS server.</param>
        /// <param name="fieldsValues">The bug report fields with their user inputted values.</param>
        /// <param name="attachments">All the attachments of the bug report.</param>
        /// <returns>A PublisingResult object that states whether the bug report was submitted to the database or not.</returns>
        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record, IDictionary<string, string[]> fieldsValues,
                                        List<Attachment> attachments)
        {
            // This is declared outside the try so the ValidationException handler can call
            // Validate on it.
            WorkItem workitem = null;

            try {
                TfsTeamProjectCollection teamProjectCollection = GetTeamProjectCollection(settings);

                if(teamProjectCollection == null) {
                    return null;
                }

                var store = new WorkItemStore(teamProjectCollection);

                // A server with no projects returns a null result rather than throwing.
                if(store.Projects.Count == 0) {
                    return null;
                }

                // Only the first submitted value is used. A missing key or an empty value is
                // reported as a mandatory team project.
                string teamProjectId = fieldsValues.ContainsKey(TfsFields.TeamProject) ? fieldsValues[TfsFields.TeamProject][0] : null;

                if(string.IsNullOrEmpty(teamProjectId)) {
                    throw new PublishingException(Messages.TeamProjectMandatoryMessage);
                }

                Project project = null;

                for(int i = 0; i < store.Projects.Count; i++) {
                    // This matches because the form offered project.Id.ToString() as the drop-down
                    // Id.
                    if(store.Projects[i].Id.ToString() == teamProjectId) {
                        project = store.Projects[i];
                        break;
                    }
                }


                if(project == null) {
                    throw new PublishingException(Messages.TeamProjectNotFoundMessage);
                }

                WorkItemType workItemType = null;

                for(int i = 0; i < project.WorkItemTypes.Count; i++) {
                    if(project.WorkItemTypes[i].Name.Equals(WorkItemTypes.DefectWorkItemType, StringComparison.InvariantCultureIgnoreCase)) {
                        workItemType = project.WorkItemTypes[i];
                        break;
                    }
                }


                if(workItemType == null) {
                    throw new PublishingException(Messages.BugWorkItemTypeNotFoundMessage);
                }

                workitem = workItemType.NewWorkItem();
                workitem.Fields[TfsFields.Title].Value = record.Title;

                // A null description becomes empty so the concatenations below never see null.
                string description = record.Description ?? string.Empty;
                // The link text is built once here but appended to Description only after the
                // steps and environment details.
                string attachmentContent = attachments.ToEmbeddedLinks(false).FormatForTfs();

                // Steps go into ReproSteps when the type has that field. Otherwise they are
                // appended to Description after a line break, and the combined text is formatted.
                if(workitem.Fields.Contains(TfsFields.ReproSteps)) {
                    workitem.Fields[TfsFields.Description].Value = description;
                    workitem.Fields[TfsFields.ReproSteps].Value = string.Format("{0}", record.TraceSteps.FormatForTfs());
                } else {
                    workitem.Fields[TfsFields.Description].Value = (description + Environment.NewLine + record.TraceSteps).FormatForTfs();
                }

                // Empty environment details leave both SystemInfo and Description untouched.
                if(workitem.Fields.Contains(TfsFields.SystemInfo)) {
                    if(!string.IsNullOrEmpty(record.EnvironmentInformation)) {
                        workitem.Fields[TfsFields.SystemInfo].Value = string.Format("{0}", record.EnvironmentInformation.FormatForTfs());
                    }
                }
                else {
                    if(!string.IsNullOrEmpty(record.EnvironmentInformation)) {
                        global::Microsoft.TeamFoundation.WorkItemTracking.Client.Field desc1 = workitem.Fields[TfsFields.Description];
                        // Value is an object, so concatenation uses its string form. The
                        // environment text is appended on a new line.
                        desc1.Value = desc1.Value + (Environment.NewLine + record.EnvironmentInformation).FormatForTfs();
                    }
                }

                global::Microsoft.TeamFoundation.WorkItemTracking.Client.Field desc = workitem.Fields[TfsFields.Description];
                // Appending here puts the attachment links after the description, steps and
                // environment text.
                desc.Value = desc.Value + attachmentContent;

                // Attachments are added to the Bug work item
                foreach(Attachment attachment in attachments.Where(a=>!a.AttachAsLink)) {
                    // Attachments marked AttachAsLink are not uploaded. Every other attachment is
                    // uploaded from its Location path.
                    workitem.Attachments.Add(new global::Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachment.Location));
                }

                // All other fields that were not specified above are added/updated.
                foreach(KeyValuePair<string, string[]> fieldsValue in fieldsValues) {
                    // Hidden fields, including TeamProject, are already set above or used only for
                    // the lookup.
                    if(FieldsToHide.Contains(fieldsValue.Key)) {
                        continue;
                    }
                    // Names the work item type lacks are ignored. An empty first value leaves the
                    // field at its default, and any values after the first are never used.
                    if(workitem.Fields.Contains(fieldsValue.Key)) {
                        if(!string.IsNullOrEmpty(fieldsValue.Value[0])) {
                            workitem.Fields[fieldsValue.Key].Value = fieldsValue.Value[0];
                        }
                    }
                }

                // Finally, we save the work item on TFS.
                workitem.Save();
                var retValue = new PublishingResult();
                // Invariant culture keeps the number free of group separators, e.g. 1234 rather
                // than "1,234".
                retValue.RecordId = workitem.Id.ToString(CultureInfo.InvariantCulture);
                retValue.RecordUrl = settings.Url.TrimEnd('/') + @"/_workitems#id=" +
                                                       workitem.Id.ToString(CultureInfo.InvariantCulture);

                return retValue;
            } catch(OutOfMemoryException ex) {
                // Running out of memory while building or saving the item is reported as an
                // oversized HTML file.
                throw new PublishingException(Messages.HtmlFileSizeTooLargeMessage, ex);
            }
            catch(PublishingException ex) {
                // HandleException throws these two kinds itself, so they leave the method as
                // PublishingException.
                throw HandleException(ex);
            } catch(TypeInitializationException ex) {
                throw HandleException(ex);
            }
            catch(ValidationException ex) {
                // Validate lists the fields that failed. The first one with a non-valid status is
                // turned into a PublishingException naming that field.
                ArrayList fillInStatus = workitem.Validate();

                if(fillInStatus != null) {
                    foreach (object diag in fillInStatus) {
                        if(diag is global::Microsoft.TeamFoundation.WorkItemTracking.Client.Field) {
                            var f = (global::Microsoft.TeamFoundation.WorkItemTracking.Client.Field)diag;

                            if (f.Status != FieldStatus.Valid) {
                                // Note that if you want to customize these error messages for localization or marketing purposes, 
                                // you should replace them with other text via an extra layer of mapping.  
                                switch (f.Status) {
                                    case FieldStatus.InvalidEmpty:
                                        throw new PublishingException("Invalid value for the '" +
                                                               f.Name + "' field. You must specify a value.");

                                    case FieldStatus.InvalidListValue:
                                        throw new PublishingException("Invalid value for the '" +
                                                                f.Name + "' field.");

                                    case FieldStatus.InvalidFormat:
                                        throw new PublishingException("Invalid value for the '" +
                                                               f.Name + "' field. The format is not valid.");

                                    case FieldStatus.InvalidTooLong:
                                        throw new PublishingException("Invalid value for the '" +
                                                                f.Name + "' field. The value is too long.");

                                    case FieldStatus.InvalidCharacters:
                                        throw new PublishingException("Invalid value for the '" +
                                                                f.Name + "' field. The value contains invalid characters.");

                                    case FieldStatus.InvalidDate:
                                        throw new PublishingException("Invalid value for the '" +
                                                                f.Name + "' field. The date is not valid.");

                                    case FieldStatus.InvalidType:
                                        throw new PublishingException("Invalid value for the '" +
                                                                f.Name + "' field. The value has the wrong type.");

                                    case FieldStatus.InvalidPath:
                                        throw new PublishingException("Invalid path in the '" +
                                                               f.Name + "' field.");

                                    default:
                                        throw new PublishingException(ex.Message + ", " + "The current status of the " +
                                                                "field is: " + f.Status.ToString() +
                                                                ". Contact the site administrator for more information.");
                                }
                            }
                        }
                    }
                }
            }

            // This is reached only when a ValidationException occurs and Validate reports no
            // invalid field, so the caller gets null.
            return null;
        }

        #endregion

        #region Private

        /// <summary>
        /// Gets the TFS connection instance what will be used to query TFS for projects, bug work item type, etc.
        /// </summary>
        /// <returns></returns>
        private TfsTeamProjectCollection GetTeamProjectCollection(PublisherSettings settings) {
            try {
                // Surrounding whitespace in the URL is tolerated. A malformed URL throws and is
                // wrapped by HandleException.
                var userProvidedUri = new Uri(settings.Url.Trim());

                var server = new TeamFoundationServer(userProvidedUri, NetUtils.BuildNetworkCredential(settings.UserName, settings.Password));
                // Calling this forces a sign-in now, so bad credentials fail here rather than at
                // the first query.
                server.EnsureAuthenticated();
                return server.TfsTeamProjectCollection;
            } catch(Exception ex) {
                throw HandleException(ex);
            }
        }
        #endregion
    }
}
