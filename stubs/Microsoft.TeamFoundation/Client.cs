// Stand-in for the Team Foundation client connection and catalog (Microsoft.TeamFoundation.Client,
// .Framework.Client, .Framework.Common): signs in with the given credentials and reads collections
// and projects from the tracker stand-in's /tfs/ routes (stubs/TrackerServer/Tfs.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.TeamFoundation
{
  public class TeamFoundationServerException : Exception
  {
    public TeamFoundationServerException(string message, Exception innerException = null) : base(message, innerException) { }
  }

  /// <summary>The server or collection can't be reached, or is offline.</summary>
  public class TeamFoundationServiceUnavailableException : TeamFoundationServerException
  {
    public TeamFoundationServiceUnavailableException(string message, Exception innerException = null) : base(message, innerException) { }
  }
}

namespace Microsoft.TeamFoundation.Client
{
  public class TfsConfigurationServer
  {
    private readonly Uri _uri;
    private readonly NetworkCredential _credential;

    public TfsConfigurationServer(Uri uri, ICredentials credentials)
    {
      _uri = uri;
      _credential = credentials.GetCredential(uri, "Basic");
    }

    /// <summary>Signs in now, so bad credentials fail here.</summary>
    public void EnsureAuthenticated() { Call("GET", "connect"); }

    /// <summary>The root of the catalog, whose children are the collections.</summary>
    public CatalogNode CatalogNode { get { return new CatalogNode(this, null); } }

    public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId) { return new TfsTeamProjectCollection(this, collectionId); }

    /// <summary>One call to the server's JSON protocol; failures become the client's exceptions.</summary>
    internal JToken Call(string method, string path, JToken body = null)
    {
      var request = (HttpWebRequest)WebRequest.Create(_uri.AbsoluteUri.TrimEnd('/') + "/" + path);
      request.Method = method;
      var user = string.IsNullOrEmpty(_credential.Domain) ? _credential.UserName : _credential.Domain + "\\" + _credential.UserName;
      request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + _credential.Password));
      try
      {
        if (body != null)
        {
          request.ContentType = "application/json";
          var bytes = Encoding.UTF8.GetBytes(body.ToString());
          using (var stream = request.GetRequestStream())
            stream.Write(bytes, 0, bytes.Length);
        }
        using (var response = request.GetResponse())
          return Read(response);
      }
      catch (WebException e)
      {
        var failed = e.Response as HttpWebResponse;
        if (failed == null || failed.StatusCode == HttpStatusCode.ServiceUnavailable)
          throw new TeamFoundationServiceUnavailableException(failed == null ? e.Message : (string)Read(failed)["message"], e);
        var answer = Read(failed);
        if (failed.StatusCode == HttpStatusCode.BadRequest)
          throw new ValidationException("The work item is not ready to save: " +
            string.Join(", ", answer["invalid"].Select(i => i["field"] + " (" + i["status"] + ")")));
        throw new TeamFoundationServerException((string)answer["message"], e);
      }
    }

    private static JToken Read(WebResponse response)
    {
      using (var reader = new StreamReader(response.GetResponseStream()))
        return JToken.Parse(reader.ReadToEnd());
    }
  }

  public class TfsTeamProjectCollection
  {
    internal readonly TfsConfigurationServer Server;
    internal readonly Guid Id;

    internal TfsTeamProjectCollection(TfsConfigurationServer server, Guid id)
    {
      Server = server;
      Id = id;
    }

    /// <summary>Reads the collection's own catalog entry; an offline collection throws TeamFoundationServiceUnavailableException.</summary>
    public CatalogNode CatalogNode { get { return new CatalogNode(Server, Server.Call("GET", "catalog/" + Id)); } }
  }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
  public static class CatalogResourceTypes
  {
    /// <summary>
    /// In this stub the resource types are plain names, sent as the catalog route's type value. In
    /// the library these fields are Guids, and QueryChildren takes Guid identifiers.
    /// </summary>
    public static readonly string ProjectCollection = "ProjectCollection";
    public static readonly string TeamProject = "TeamProject";
  }

  public static class CatalogResourcePropertyNames
  {
    public const string InstanceId = "InstanceId";
  }

  public enum CatalogQueryOptions { None }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
  public class CatalogResource
  {
    public string DisplayName { get; internal set; }
    public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
  }

  public class CatalogNode
  {
    private readonly TfsConfigurationServer _server;

    /// <summary>A node from the server's answer {id, name}; the root has none.</summary>
    internal CatalogNode(TfsConfigurationServer server, JToken node)
    {
      _server = server;
      if (node == null)
        return;
      Resource = new CatalogResource { DisplayName = (string)node["name"] };
      Resource.Properties[CatalogResourcePropertyNames.InstanceId] = (string)node["id"];
    }

    public CatalogResource Resource { get; }

    /// <summary>The children of the given resource types (collections under the root, projects under a collection).</summary>
    public ReadOnlyCollection<CatalogNode> QueryChildren(IEnumerable<string> resourceTypes, bool recurse, CatalogQueryOptions queryOptions)
    {
      // This stub ignores recurse and queryOptions, so only the nodes the catalog route returns
      // for this parent come back. In the library, recurse set to true returns descendants at
      // every depth.
      var parent = Resource == null ? "" : "&parent=" + Resource.Properties[CatalogResourcePropertyNames.InstanceId];
      return resourceTypes.SelectMany(type => _server.Call("GET", "catalog?type=" + type + parent))
        .Select(node => new CatalogNode(_server, node)).ToList().AsReadOnly();
    }
  }
}
