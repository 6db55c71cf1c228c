/*
 * Turns any exception raised while talking to Rally into a PublishingException with a message
 * suited to the user, and holds the lists of field names that are kept out of the case submission
 * UI.
 */
using System;
using System.Net;
using Rally.RestApi;
using System.Dynamic;
using solreVan.Publishing.Rally.Models;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using FieldType = solreVan.Publishing.Rally.Models.FieldType;

namespace solreVan.Publishing.Rally
{
    partial class RallyServiceAdapter
    {
        // System fields that I do not want in case submition UI
        static readonly string[] SystemHiddenFields = { "Name", "Description", "Attachments", "Project", "Duplicates", "Workspace", "Salesforce Case ID", "Salesforce Case Number", "Test Case Result", "Submitted By" };
        static readonly string[] SubmitionHiddenFields = new[] { "Tags", "Resolution", "ReleaseNote", "FixedInBuild", "VerifiedInBuild", "TargetDate", "AffectsDoc", "Release", "PlanEstimate", "Rank", "Blocked", "Iteration", "Notes", "TestCase", "Requirement" };

        private PublishingException WrapException(Exception ex)
        {
            // An existing PublishingException is passed through unchanged, so repeated wrapping
            // never nests it.
            if (ex is PublishingException)
                return (PublishingException) ex;

            // By default the original message is kept and the exception becomes the inner one; the
            // branches below replace this only for recognized web failures.
            var publishingException = new PublishingException(ex.Message, ex);

            if (ex is WebException)
            {
                var wex = (WebException) ex;
                // A null Response means the request never got an HTTP reply, as happens with an
                // unreachable host.
                if (wex.Response == null)
                {
                    publishingException = new PublishingException("Could not connect to the remote server", ex);
                }
                else if (wex.Response is HttpWebResponse)
                {
                    // Only 401 and 403 get new messages; any other HTTP status code keeps the
                    // default message.
                    if (((HttpWebResponse) wex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        publishingException = new PublishingException("Invalid username or password", ex);
                    }
                    else if(((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.Forbidden)
                    {
                        publishingException = new PublishingException("You may not have sufficient privileges to perform this operation. Please contact your system administrator.", ex);
                    }
                }
            }

            return publishingException;
        }

    }
}
