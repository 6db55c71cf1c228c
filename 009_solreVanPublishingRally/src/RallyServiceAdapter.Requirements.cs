/*
 * Reads Rally requirements through the REST API from GetRestApi and maps each into a
 * Models.RefValue holding its reference, formatted ID and name. One method lists a workspace and
 * project's hierarchical requirements; the other follows a test case's WorkProduct link to its
 * single requirement.
 */
using Rally.RestApi;
using Rally.RestApi.Response;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace solreVan.Publishing.Rally
{
    internal partial class RallyServiceAdapter
    {


        public Collection<Models.RefValue> GetRequirements(string workspaceRef, string projectRef)
        {
            var request = new Request("HierarchicalRequirement");
            request.Workspace = workspaceRef;
            request.Project = projectRef;
            request.Fetch = new List<string>() { "FormattedID", "Name" };

            Collection<Models.RefValue> result = new Collection<Models.RefValue>();

            QueryResult queryResult = GetRestApi().Query(request);

            // A failed query raises nothing here; the caller simply gets an empty collection.
            if (queryResult.Success)
            {
                foreach (dynamic item in queryResult.Results)
                {
                    result.Add(new Models.RefValue()
                    {
                        Ref = item["_ref"],
                        ID = item["FormattedID"],
                        Name = item["Name"]
                    });
                }
            }

            return result;
        }

        public Models.RefValue GetRequirementOfTestCase(string testCaseRef)
        {
            RallyRestApi api = GetRestApi();

            // Only WorkProduct is fetched, because the test case is used just to reach its linked
            // item.
            dynamic testCase = api.GetByReference(testCaseRef, "WorkProduct");

            if (testCase != null)
            {
                dynamic workItem = testCase["WorkProduct"];

                if (workItem != null)
                {
                    // The first fetch asked only for WorkProduct, so FormattedID and Name come
                    // from a second lookup on its _ref.
                    dynamic dynamicItem = api.GetByReference(workItem["_ref"], "FormattedID", "Name");

                    if (dynamicItem != null)
                    {
                        Models.RefValue item = new Models.RefValue();
                        item.Ref = dynamicItem["_ref"];
                        item.ID = dynamicItem["FormattedID"];
                        item.Name = dynamicItem["Name"];
                        return item;
                    }
                }
            }

            // Null when the test case, its work product or the second lookup is missing.
            return null;
        }
    }
}
