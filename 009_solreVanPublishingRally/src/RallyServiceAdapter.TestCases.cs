/*
 * Lists test cases from the Rally REST API as reference, formatted ID and name triples. It returns
 * either every test case in a workspace and project, or only those linked to one requirement.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rally.RestApi;
using Rally.RestApi.Response;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally
{
    partial class RallyServiceAdapter
    {

        public Collection<RefValue> GetTestCases(string workspaceRef, string projectRef, string requirementRef = null)
        {
            var result = new Collection<RefValue>(); 
            var restApi = GetRestApi();
            // A null or empty requirementRef selects the project-wide query; workspaceRef and
            // projectRef are used only on that path.
            if (string.IsNullOrEmpty(requirementRef))
            {
                var request = new Request("TestCase")
                {
                    Workspace = workspaceRef,
                    Project = projectRef,
                    Fetch = new List<string>()
                        {
                            "FormattedID",
                            "Name"
                        }
                };

                QueryResult queryResult = restApi.Query(request);

                // An unsuccessful query leaves the result empty instead of raising an error.
                if (queryResult.Success)
                {
                    foreach(dynamic testResult in queryResult.Results)
                        result.Add(new RefValue() { Ref = testResult["_ref"], ID = testResult["FormattedID"], Name = testResult["Name"] });
              
               
                }
            }
            else
            {
                dynamic requirement = restApi.GetByReference(requirementRef,"TestCases");
                // A missing requirement or TestCases collection also yields an empty collection.
                if (requirement != null)
                {
                    var testCasecollection = requirement["TestCases"];
                    if (testCasecollection != null) {
                        foreach (dynamic testResult in testCasecollection)
                        {
                            // Each linked entry is fetched again by its reference to read
                            // FormattedID and Name, so a requirement with five test cases costs
                            // six calls.
                            var testCaseRef = restApi.GetByReference(testResult["_ref"],"FormattedID","Name");
                            result.Add(new RefValue() { Ref = testCaseRef["_ref"], ID = testCaseRef["FormattedID"], Name = testCaseRef["Name"] });
                        }
                        
                    }
                }
                

            }
            return result;
        }

    }
}
