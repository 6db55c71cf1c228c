// Stand-in for Rally.RestApi.Request and Rally.RestApi.Query: what a query asks for.
using System.Collections.Generic;

namespace Rally.RestApi
{
  public class Request
  {
    public Request(string artifactName) { ArtifactName = artifactName; }

    public string ArtifactName { get; private set; }
    public string Workspace { get; set; }
    public string Project { get; set; }
    public List<string> Fetch { get; set; }
    public Query Query { get; set; }
  }

  public class Query
  {
    /// <summary>
    /// Only Equals here; the library's Query.Operator has more, such as Contains.
    /// </summary>
    public enum Operator { Equals }

    public Query(string queryClause) { QueryClause = queryClause ?? ""; }

    public Query(string attribute, Operator op, string value)
    {
      QueryClause = "(" + attribute + " = \"" + value + "\")";
    }

    public string QueryClause { get; private set; }
  }
}
