// Stand-in for Rally.RestApi.RallyRestApi: a JSON-over-HTTP client with basic authentication to
// {serverUrl}/slm/webservice/{wsapiVersion}, reading, querying and creating objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rally.RestApi.Response;

namespace Rally.RestApi
{
  public class RallyRestApi
  {
    public enum HeaderType { Vendor, Name, Version }

    private static readonly Dictionary<HeaderType, string> HeaderNames = new Dictionary<HeaderType, string>
    {
      { HeaderType.Vendor, "X-RallyIntegrationVendor" },
      { HeaderType.Name, "X-RallyIntegrationName" },
      { HeaderType.Version, "X-RallyIntegrationVersion" }
    };

    private readonly string _service;
    private readonly string _authorization;
    private readonly WebProxy _proxy;

    public Dictionary<HeaderType, string> Headers { get; } = new Dictionary<HeaderType, string>();

    public RallyRestApi(string userName, string password, string serverUrl, string wsapiVersion, WebProxy proxy)
    {
      _service = serverUrl.TrimEnd('/') + "/slm/webservice/" + wsapiVersion;
      _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
      _proxy = proxy;
    }

    public DynamicJsonObject GetCurrentUser(params string[] fetch) { return GetByReference(_service + "/user", fetch); }

    public DynamicJsonObject GetSubscription(params string[] fetch) { return GetByReference(_service + "/subscription", fetch); }

    /// <summary>Reads one object; null when the service cannot find it.</summary>
    public DynamicJsonObject GetByReference(string reference, params string[] fetch)
    {
      var url = (reference.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? reference : _service + "/" + reference.TrimStart('/'))
                + (fetch.Length > 0 ? "?fetch=" + Uri.EscapeDataString(string.Join(",", fetch)) : "");
      var root = (JObject)Send("GET", url, null);
      var body = root.Properties().First();
      return body.Name == "OperationResult" ? null : (DynamicJsonObject)DynamicJsonObject.From(body.Value);
    }

    public QueryResult Query(Request request)
    {
      var parameters = new List<string>();
      if (request.Workspace != null) parameters.Add("workspace=" + Uri.EscapeDataString(request.Workspace));
      if (request.Project != null) parameters.Add("project=" + Uri.EscapeDataString(request.Project));
      if (request.Fetch != null && request.Fetch.Count > 0) parameters.Add("fetch=" + Uri.EscapeDataString(string.Join(",", request.Fetch)));
      parameters.Add("query=" + Uri.EscapeDataString(request.Query == null ? "" : request.Query.QueryClause));
      // This makes one GET with no start or pagesize, so Results holds only the first page the
      // service returns; the library's Query pages through the results up to the request's limit.
      var result = (JObject)Send("GET", _service + "/" + request.ArtifactName.ToLowerInvariant() + "?" + string.Join("&", parameters), null)["QueryResult"];
      return new QueryResult
      {
        Errors = result["Errors"].Values<string>().ToList(),
        Results = result["Results"].Select(r => (DynamicJsonObject)DynamicJsonObject.From(r)).ToList()
      };
    }

    public CreateResult Create(string typePath, DynamicJsonObject obj)
    {
      var body = "{" + DynamicJsonObject.Write(typePath) + ":" + DynamicJsonObject.Write(obj) + "}";
      // This posts without a security token, whereas the library fetches one from the service and
      // adds it as key to create calls under WSAPI 2.0.
      var result = (JObject)Send("POST", _service + "/" + typePath.ToLowerInvariant() + "/create", body)["CreateResult"];
      return new CreateResult
      {
        Errors = result["Errors"].Values<string>().ToList(),
        Reference = (string)result["Object"]?["_ref"]
      };
    }

    private JToken Send(string method, string url, string body)
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Method = method;
      request.Accept = "application/json";
      request.Headers["Authorization"] = _authorization;
      if (_proxy != null) request.Proxy = _proxy;
      foreach (var header in Headers) request.Headers[HeaderNames[header.Key]] = header.Value;
      if (body != null)
      {
        var bytes = Encoding.UTF8.GetBytes(body);
        request.ContentType = "application/json";
        using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
      }
      using (var response = request.GetResponse())
      using (var reader = new JsonTextReader(new StreamReader(response.GetResponseStream(), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
        return JToken.ReadFrom(reader);
    }
  }
}
