// Stand-in for Rally.RestApi.Response: the results of a query and of a create.
using System.Collections.Generic;

namespace Rally.RestApi.Response
{
  public class QueryResult
  {
    public List<string> Errors { get; set; }
    public bool Success { get { return Errors.Count == 0; } }
    public IEnumerable<DynamicJsonObject> Results { get; set; }
  }

  public class CreateResult
  {
    public List<string> Errors { get; set; }
    public bool Success { get { return Errors.Count == 0; } }
    public string Reference { get; set; }
  }
}
