/*
 * Creates a Rally defect from a publishing record and returns its formatted ID. The summary, with
 * attachment links appended, has its markers converted to HTML line breaks. It is sent with the
 * title, the project, the current user as submitter and the project's shown field values. After
 * creation the defect is reloaded and the non-link attachments are posted to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Rally.Models;
using Rally;
using Rally.RestApi;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using Field = solreVan.Publishing.Rally.Models.Field;

namespace solreVan.Publishing.Rally
{
    internal partial class RallyServiceAdapter
    {
        public PublishingResult Publish(PublishingRecord publishingRecord, string workspaceRef, Project project,
                                        List<Attachment> attachments)
        {
            try
            {
                var restApi = GetRestApi();

                DynamicJsonObject me = restApi.GetCurrentUser();

                // Marker replacements run before the final step, so the CRLF produced from
                // Markers.NewLine also becomes <br/>.
                var summary = (publishingRecord.Summary + attachments.ToEmbeddedLinks(false))
                    .Replace(Markers.Heading1, "* ")
                    .Replace(Markers.Heading2, " + ")
                    .Replace(Markers.Heading3, "")
                    .Replace(Markers.Note, "  ** ")
                    .Replace(Markers.NewLine, "\r\n")
                    .Replace("\r\n", "<br/>");

                var fields = new DynamicJsonObject();
                fields["Name"] = publishingRecord.Title.FixJsonString();
                fields["Description"] = summary.FixJsonString();

                fields["Project"] = project.Ref;
                fields["SubmittedBy"] = me["_ref"];

                // Only fields that have a value and whose IsShowed is true are sent.
                foreach (Field field in project.Fields.Where(f => f.Value != null && !f.IsShowed == false))
                {
                    dynamic value = GetFieldValue(field);

                    if (field.FieldName == "Tags")
                    {
                        var tagArray = new List<DynamicJsonObject>();

                        string tags = (string)field.Value;

                        // The Tags value is split on commas and each piece becomes a {_ref}
                        // object; with "a,,b" the empty piece is dropped, giving two tags, and if
                        // no piece remains the Tags field is not set at all.
                        foreach (string tag in tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var tagObject = new DynamicJsonObject();
                            tagObject["_ref"] = tag;
                            tagArray.Add(tagObject);
                        }

                        if (tagArray.Count > 0)
                            fields[field.FieldName] = tagArray;
                    }
                    else
                    {
                        // A null converted value leaves the field out of the request.
                        if (value != null)
                            fields[field.FieldName] = value;
                    }
                }

                var result = restApi.Create("defect", fields);

                if (result.Success)
                {
                    // The created defect is fetched by reference to read its _ref for attachments
                    // and its FormattedID for the result.
                    dynamic defect = restApi.GetByReference(result.Reference);

                    PostAttachments(restApi, workspaceRef, defect["_ref"], attachments.Where(x => !x.AttachAsLink).ToList(), me);

                    return new PublishingResult { RecordId = defect["FormattedID"] };
                }

                // API errors are joined with "." into one message.
                string s = String.Join(".", result.Errors);
                throw new PublishingException(s);
            }
            catch (OutOfMemoryException ex)
            {
                // This clause precedes the general catch so memory failures get their own message.
                throw new PublishingException("There is not enough memory to process. This is probably because the submission data is too big.", ex);
            }
            catch (Exception ex)
            {
                throw WrapException(ex);
            }
        }
    }
}
