/*
 * Wraps the VersionOne SDK for the publisher. Each connector, built from one settings object,
 * holds an object-model instance for projects, members, defects and attachments. It also holds a
 * query connector and a metadata connector, which back an IMetaModel and IServices for asset
 * queries. Callers verify credentials, fill selection lists from open projects or from a named
 * asset type's Name values, and then publish a record as a Defect with a description, custom
 * fields, an owner and file attachments. Every public method routes failures through
 * WrapException, so callers see PublishingException, with network and availability errors reworded
 * for users.
 */
#region Using Direcives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;
using solreVan.Publishing.VersionOne.Models;
using solreVan.Publishing.VersionOne.ViewModels;
using solreVan.Publishing.VersionOne.Views;
using VersionOne.SDK.APIClient;
using VersionOne.SDK.ObjectModel;
using Field = solreVan.Publishing.VersionOne.Models.Field;
using AcceptedValue = solreVan.Publishing.VersionOne.Models.AcceptedValue;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;

#endregion

namespace solreVan.Publishing.VersionOne
{
    internal class VersionOneConnector
    {
        #region Member Variables

        readonly PublisherSettings settings;

        readonly V1Instance versionOneInstance;

        readonly V1APIConnector dataConnector;

        /// <summary>
        /// Built without credentials; in this class it is used only to build metaModel.
        /// </summary>
        readonly V1APIConnector metaConnector;

        readonly IMetaModel metaModel;

        readonly IServices services;

        #endregion

        #region Construction

        public VersionOneConnector(PublisherSettings settings)
        {
            this.settings = settings;

            // Url and user name are trimmed, but the password is passed as given. The query and
            // meta endpoints are the trimmed Url with "/query.v1" or "/meta.v1" appended.
            var instanceUrl = settings.Url.Trim();
            var username = settings.UserName.Trim();

            versionOneInstance = new V1Instance(instanceUrl, username, settings.Password);

            dataConnector = new V1APIConnector(
                string.Format("{0}/query.v1", instanceUrl),
                username,
                settings.Password);

            metaConnector = new V1APIConnector(
                string.Format("{0}/meta.v1", instanceUrl));


            // The meta model must exist before Services is built, since Services takes it together
            // with the query connector.
            metaModel = new MetaModel(metaConnector);

            services = new Services(metaModel, dataConnector);
        }

        public PublisherSettings Settings
        {
            get { return settings; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates the current settings.
        /// </summary>
        public void Verify()
        {
            try
            {
                // Validate contacts the server with the stored credentials; any failure is turned
                // into a PublishingException below.
                versionOneInstance.Validate();
            }
            catch (Exception e)
            {
                // An unavailable application gets a fixed retry message. Everything else goes
                // through WrapException, which rethrows a PublishingException unchanged.
                if (e is ApplicationUnavailableException)
                    throw new PublishingException(
                        "VersionOne is unavailable. Check your connection and try again.",
                        e);
                else
                    throw WrapException(e.Message, e);
            }
        }

        public ObservableCollection<ProjectItem> GetVersionOneProjects()
        {
            try
            {
                var list = new ObservableCollection<ProjectItem>();
                // Starts at the instance's top-level Projects collection with nesting level 0.
                BuildProjectList(versionOneInstance.Projects, list);
                return list;
            }
            catch (Exception e)
            {
                throw WrapException("Error fetching VesionOne projects", e);
            }
        }

        /// <summary>
        /// Depth-first walk that adds each open project and then its open descendants directly
        /// below it, indenting names by one space per level. Children of a closed project are never
        /// visited. Example: open root A with open child B and open grandchild C gives "A", " B", "
        /// C" in that order.
        /// </summary>
        private void BuildProjectList(
         IEnumerable<Project> projects, ObservableCollection<ProjectItem> list, int level = 0)
        {
            string textPrefix = "";
            int i;

            for (i = 0; i < level; i++)
                textPrefix += '\x20';

            foreach (Project project in projects.Where(x => x.IsClosed == false))
            {
                list.Add(new ProjectItem
                {
                    Id = (string)project.ID,
                    Name = (textPrefix + project.Name)
                });

                BuildProjectList(project.GetChildProjects(), list, level + 1);
            }
        }

        /// <summary>
        /// Gets a list of Priorities from VersionOne.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ArtifactType> GetVersionOnePriorities()
        {
            ObservableCollection<ArtifactType> list;

            try
            {
                list = new ObservableCollection<ArtifactType>();

                // Get a dynamically resolved IAssetType
                IAssetType priorityType = metaModel.GetAssetType("Priority");

                // Query Priorities, selecting only the Name attribute
                Query query = new Query(priorityType);
                // Only Name is selected, so each returned asset carries just its OID and its Name.
                IAttributeDefinition nameAttribute = priorityType.GetAttributeDefinition("Name");
                query.Selection.Add(nameAttribute);

                // Execute the query
                QueryResult result = services.Retrieve(query);

                // Add each Asset in the result to the save list
                foreach (var asset in result.Assets)
                {
                    // The OID token, not the name, becomes the Id, so later writes can refer to
                    // the asset directly.
                    list.Add(new ArtifactType()
                    {
                        Id = asset.Oid.Token,
                        Name = asset.GetAttribute(nameAttribute).Value.ToString()
                    });
                }
            }
            catch (Exception e)
            {
                throw WrapException("Error fetching Priorities from VersionOne", e);
            }

            return list;
        }

        /// <summary>
        /// Runs the same query as GetVersionOnePriorities for any asset type name. Any failure,
        /// including a type name the meta model does not resolve, surfaces as a PublishingException
        /// that names typeName.
        /// </summary>
        public IList<AcceptedValue> GetAcceptedValues(string typeName)
        {
            List<AcceptedValue> list;

            try
            {
                list = new List<AcceptedValue>();

                // Get a dynamically resolved IAssetType
                IAssetType assetType = metaModel.GetAssetType(typeName);

                // Query the assets, selecting only the Name attribute
                Query query = new Query(assetType);
                IAttributeDefinition nameAttribute = assetType.GetAttributeDefinition("Name");
                query.Selection.Add(nameAttribute);

                // Execute the query
                QueryResult result = services.Retrieve(query);

                // Add each Asset in the result to the save list
                foreach (var asset in result.Assets)
                {
                    // Value holds the OID token. The owner field's value is read back in
                    // PublishIssue with AssetID.FromToken, which takes this form.
                    list.Add(new AcceptedValue()
                    {
                        Value = asset.Oid.Token,
                        Name = asset.GetAttribute(nameAttribute).Value.ToString()
                    });
                }
            }
            catch (Exception e)
            {
                throw WrapException(string.Format("Error fetching {0}s from VersionOne", typeName), e);
            }

            return list;
        }

        /// <summary>
        /// Publish the supplied issue to VersionOne.
        /// </summary>
        /// <param name="record">Issue to publish.</param>
        /// <param name="attachments">Attachments for the issue.</param>
        /// <param name="project">Project to publish the issue to.</param>
        /// <param name="fields">Fields to include when creating the VersionOne Defect.</param>
        /// <returns></returns>
        public PublishingResult PublishIssue(
            PublishingRecord record,
            List<Attachment> attachments,
            ProjectItem project,
            IList<Field> fields)
        {
            try
            {
                // Retrieve the Project to publish to
                Project parent = versionOneInstance.Get.ProjectByID(project.Id);

                // Create the Defect, with all the field's we've calculated
                var v1Fields = new Dictionary<string, object>();

                // Description, and links to Attachments
                var description = (record.Summary
                    + AttachmentUtils.ToEmbeddedLinks(attachments, false))
                      .Replace(Markers.Heading1, "HTML:<H1>")
                      .Replace(Markers.Heading2, "HTML:<H2>")
                      .Replace(Markers.Heading3, "")
                      .Replace(Markers.Note, "<b>Note: </b>")
                      .Replace(Markers.NewLine, Environment.NewLine)
                      .Replace('–', '-')
                      .Replace('•', '*')
                      .Replace('’', '\'')        // Smart Quote yo
                      .Replace('\xA0', ' ')      // Non-breaking space yo
                      .Replace(Environment.NewLine, "\r"); // EPIC HACK!!;

                // The order of replacements matters. Markers go first, so Markers.NewLine becomes
                // Environment.NewLine, and the last Replace then turns every such newline,
                // including ones already in the summary, into a lone '\r'. The character
                // replacements map an en dash to '-', a bullet to '*', a right single quote to an
                // apostrophe and a non-breaking space to a space.
                v1Fields.Add("Description", description);

                // Custom Fields
                string owner = "";
                // Fields with empty values are left out. The owner field is held back because
                // ownership is set after creation through Owners. Every other field is keyed by
                // its SystemName, so two fields sharing a SystemName make Dictionary.Add throw.
                foreach (Field field in fields)
                {
                    if (!string.IsNullOrEmpty(field.Value))
                    {
                        if (field.Name == VersionOneViewModel.OwnerFieldName)
                            owner = field.Value;
                        else
                            v1Fields.Add(field.SystemName, field.Value);
                    }
                }

                // Create the defect.
                Defect defect = parent.CreateDefect(record.Title, v1Fields);

                // Add the owner
                if (!string.IsNullOrEmpty(owner))
                {
                    // A null lookup result leaves the defect without an owner and raises no error.
                    Member owningMember = versionOneInstance.Get.MemberByID(AssetID.FromToken(owner));
                    if (owningMember != null)
                    {
                        defect.Owners.Add(owningMember);
                        // Save is needed because the defect already exists on the server by the
                        // time the owner is added.
                        defect.Save();
                    }
                }

                // Create a VersionOne attachment for each attachment that is not a link
                foreach (var attachment in attachments.Where(x => x.AttachAsLink == false))
                {
                    // Make sure we're sending VersionOne only the file name, not the full path
                    var fileName = Path.GetFileName(attachment.Location);

                    // The VersionOne SDK expects a Stream
                    var content = attachment.Content;
                    // Each attachment's content is held whole in memory; an OutOfMemoryException
                    // from this is what the handler below reports.
                    var memoryStream = new MemoryStream(content);

                    // Write the attachment to the server
                    versionOneInstance.Create.Attachment(fileName, defect, fileName, memoryStream);
                }

                // Return a reference to the created issue
                return new PublishingResult { RecordId = defect.DisplayID, RecordUrl = defect.URL };
            }
            catch (OutOfMemoryException oom)
            {
                // This is the only catch here that bypasses WrapException; it replaces the message
                // with advice to remove attachments.
                throw new PublishingException(
                    "The size of this Issue's attachment(s) is too large.  " +
                    "Please delete one or more attachments and resubmit.", oom);
            }
            catch (Exception e)
            {
                // The underlying message follows on a new line, e.g. "Could not publish this Issue
                // to VersionOne:" and then the SDK's text. A PublishingException raised inside the
                // try is rethrown unchanged by WrapException.
                throw WrapException(
                    string.Format("Could not publish this Issue to {0}: {1}{2}",
                    "VersionOne", Environment.NewLine, e.Message), e);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Wrap the given exception in a <see cref="PublishingException"/>.  If the given
        /// exception already is a <see cref="PublishingException"/>, it will be
        /// rethrown
        /// </summary>
        /// <param name="message">Message for the wrapper</param>
        /// <param name="e">Exception to wrap</param>
        /// <returns>A wrapped exception</returns>
        private PublishingException WrapException(string message, Exception e)
        {
            // Throwing here means a PublishingException escapes unchanged and the caller's throw
            // statement is never reached.
            if (e is PublishingException)
                throw (PublishingException)e;

            // Convert network errors to ones users can work with
            var wrapper = new PublishingException(message, e);
            // The web error is looked for on the exception itself and one level down in
            // InnerException only.
            WebException webError = null;
            if (e is WebException)
                webError = (WebException)e;
            else if (e.InnerException is WebException)
                webError = (WebException)e.InnerException;

            if (webError != null)
            {
                // No response means the request never got an HTTP reply, so it is reported as a
                // connection problem.
                if (webError.Response == null)
                    wrapper = new PublishingException(
                        "Could not connect to the server.  Please check that the server is online and the Url is correct.",
                        e);
                else
                {
                    // Only status 407 changes the wrapper, which keeps the original message with
                    // the web error as inner exception. Other status codes keep the caller's
                    // message.
                    var status = ((HttpWebResponse)webError.Response).StatusCode;
                    if (status == HttpStatusCode.ProxyAuthenticationRequired)
                        wrapper = new PublishingException(e.Message, webError);
                }
            }
            else if (e is ApplicationUnavailableException)
                wrapper = new PublishingException(
                    "VersionOne is unavailable. Check your connection and try again.",
                    e);

            return wrapper;
        }

        #endregion
    }
}
