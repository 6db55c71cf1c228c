/*
 * Helper routines for the Rally adapter that open a REST connection from the publisher settings,
 * read reference lists such as tags, turn field models into values ready to send, and upload file
 * attachments to an artifact. GetRestApi supplies the RallyRestApi instance that the other helpers
 * take as a parameter. GetFieldValue converts one Field at a time, while GetTags and GetRefValues
 * both produce Collection<RefValue> items holding a reference, a name and an ObjectID string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Rally.Models;
using Rally.RestApi;
using Rally.RestApi.Response;
using Field = solreVan.Publishing.Rally.Models.Field;
using FieldType = solreVan.Publishing.Rally.Models.FieldType;

namespace solreVan.Publishing.Rally
{
    /// <summary>
    ///     Manages adapter for Rally Service.
    /// </summary>
    internal partial class RallyServiceAdapter
    {
        #region Private Methods

        /// <summary>
        /// Returns the workspace's non-archived tags; an unsuccessful query or null results yields
        /// an empty collection rather than an exception.
        /// </summary>
        private static Collection<RefValue> GetTags(RallyRestApi api, string workspaceRef)
        {
            var request = new Request("Tag")
                              {
                                  Workspace = workspaceRef,
                                  Fetch = new List<string> { "Name", "ObjectID" }
                              };

            QueryResult result = api.Query(request);
            var tagsCollection = new Collection<RefValue>();

            if (result.Success && result.Results != null)
            {
                foreach (dynamic item in result.Results)
                {
                    var arg = (DynamicJsonObject)item;
                    // The query fetches only Name and ObjectID, so each tag needs a further
                    // request by its reference to read Archived, which makes one extra round trip
                    // per tag.
                    dynamic tagRef = api.GetByReference(arg["_ref"]);
                    dynamic isArchived = tagRef["Archived"];
                    if (!isArchived)
                    {
                        tagsCollection.Add(new RefValue
                                               {
                                                   Ref = arg["_ref"],
                                                   Name = arg["Name"],
                                                   ID = arg["ObjectID"].ToString()
                                               });
                    }
                }
            }

            return tagsCollection;
        }

        /// <summary>
        /// Maps already-loaded link objects to RefValue items; a null input gives an empty
        /// collection, and each item must expose _ref, Name and ObjectID.
        /// </summary>
        private static Collection<RefValue> GetRefValues(dynamic refValueLinks)
        {
            var refValues = new Collection<RefValue>();

            if (refValueLinks != null)
            {
                foreach (dynamic item in refValueLinks)
                {
                    var link = (DynamicJsonObject)item;
                    refValues.Add(new RefValue
                        {
                            Ref = link["_ref"],
                            Name = link["Name"],
                            ID = link["ObjectID"].ToString()
                        });
                }
            }

            return refValues;
        }

        private RallyRestApi GetRestApi()
        {
            string url = _publisherSettings.Url.Trim();
            if (url.Length > 0 && url.LastIndexOf('/') == url.Length - 1)
            {
                url = url.Substring(0, url.Length - 1);
            }

            var api = new RallyRestApi(
                _publisherSettings.UserName,
                _publisherSettings.Password,
                url,
                "1.43",
                (WebProxy)null);
            // Identifies the calling product, company and version to the service through request
            // headers.
            api.Headers[RallyRestApi.HeaderType.Vendor] = AssemblyUtils.ProductName;
            api.Headers[RallyRestApi.HeaderType.Name] = AssemblyUtils.CompanyName;
            api.Headers[RallyRestApi.HeaderType.Version] = AssemblyUtils.Version.ToString();
            return api;
        }

        /// <summary>
        /// Converts a field's Value by its Type; for any type other than WebLink, Value must be
        /// non-null and of the type that the case casts to.
        /// </summary>
        private static dynamic GetFieldValue(Field field)
        {
            dynamic fieldValue = null;

            switch (field.Type)
            {
                case FieldType.Date:
                    DateTime date = (DateTime)field.Value;
                    // The "o" format gives round-trip ISO 8601 text.
                    fieldValue = date.ToString("o");
                    break;

                case FieldType.DropDownList:
                    fieldValue = field.Value;
                    break;

                case FieldType.Chooser:
                    fieldValue = ((RefValue)field.Value).Ref;
                    break;

                case FieldType.Decimal:
                    // AllowDecimalPoint accepts only digits and a decimal point in the current
                    // culture, so "12.5" becomes "12.5", while "-3" or "1,000" raise a
                    // FormatException.
                    fieldValue = decimal.Parse(field.Value.ToString(), NumberStyles.AllowDecimalPoint, null).ToString();
                    break;

                case FieldType.WebLink:
                {
                    var webLink = field.Value as WebLink;
                    // A null WebLink or one without a LinkID leaves the result null, and a missing
                    // DisplayString is sent as an empty string.
                    if (webLink != null && !string.IsNullOrEmpty(webLink.LinkID))
                    {
                        fieldValue = new DynamicJsonObject();
                        fieldValue["LinkID"] = webLink.LinkID.FixJsonString();
                        fieldValue["DisplayString"] = !string.IsNullOrEmpty(webLink.DisplayString) ? webLink.DisplayString.FixJsonString() : string.Empty;
                    }

                    break;
                }

                default:
                    string val = field.Value.ToString();
                    fieldValue = val.FixJsonString();
                    break;
            }

            return fieldValue;
        }

        /// <summary>
        /// Uploads each attachment in two steps, first creating the content and then the Attachment
        /// that points at it; a failure throws at once, and any attachments created before it stay
        /// on the artifact.
        /// </summary>
        private static void PostAttachments(RallyRestApi api, string workspaceRef, string defectRef, List<Attachment> attachments, DynamicJsonObject userLink)
        {
            foreach (Attachment attachment in attachments)
            {
                string fileName = Path.GetFileName(attachment.Location);

                var attachmentContent = new DynamicJsonObject();
                // The bytes are sent as Base64 text.
                attachmentContent["Content"] = Convert.ToBase64String(attachment.Content);
                attachmentContent["Workspace"] = workspaceRef;

                CreateResult createResult = api.Create("AttachmentContent", attachmentContent);
                if (!createResult.Success)
                    throw new PublishingException(String.Join(".", createResult.Errors));

                var attachmentObj = new DynamicJsonObject();
                // Links the new Attachment to the content created above, which is why the content
                // must be created first.
                attachmentObj["Content"] = createResult.Reference;
                attachmentObj["ContentType"] = NetUtils.GetMimeType(fileName);
                attachmentObj["Name"] = fileName;
                // Size records the raw byte count, not the length of the Base64 text.
                attachmentObj["Size"] = attachment.Content.Length;
                attachmentObj["User"] = userLink["_ref"];
                attachmentObj["Artifact"] = defectRef;
                attachmentObj["Workspace"] = workspaceRef;

                createResult = api.Create("Attachment", attachmentObj);
                if (!createResult.Success)
                    throw new PublishingException(String.Join(".", createResult.Errors));
            }
        }

        #endregion Private Methods
    }
}
