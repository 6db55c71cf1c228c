// Rally's web services (WSAPI), as the Rally.RestApi stand-in calls them: JSON over HTTP with basic
// authentication under /slm/webservice/{version}/: the current user, the subscription, objects by
// reference, queries and creates, answered from data/rally.json and what was created since.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  /// <summary>
  /// Serves Rally reads, queries and creates from an in-memory map keyed by lower-case type and
  /// ObjectID, seeded at construction, so nothing outlives the process.
  /// </summary>
  public class Rally : ITracker
  {
    private const string Root = "/slm/webservice/";
    private readonly Dictionary<string, JObject> _objects = new Dictionary<string, JObject>();
    private long _nextId;

    public Rally()
    {
      foreach (var type in Server.Seed("rally").Properties())
        foreach (JObject obj in type.Value)
        {
          obj["_type"] = type.Name;
          _objects[Key(obj)] = obj;
        }
      _nextId = _objects.Values.Max(o => (long)o["ObjectID"]) + 1;
    }

    public bool Handle(HttpListenerContext context, Request request)
    {
      if (!request.Path.StartsWith(Root)) return false;
      var credentials = request.BasicCredentials();
      var user = Of("User").FirstOrDefault(u => (string)u["UserName"] == credentials[0] && (string)u["Password"] == credentials[1]);
      if (user == null)
      {
        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Rally\"");
        request.Reply(401, "text/plain", "Unauthorized");
        return true;
      }
      // version / type [/ id | create]
      var parts = request.Path.Substring(Root.Length).Trim('/').Split('/');
      var baseRef = context.Request.Url.GetLeftPart(UriPartial.Authority) + Root + parts[0] + "/";
      var type = parts.Length > 1 ? parts[1].ToLowerInvariant() : "";
      var fetch = request.Query("fetch");
      JObject obj;
      // Without a query, /user is the caller and /subscription the only subscription.
      if (parts.Length == 2 && (type == "user" || type == "subscription") && request.Query("query") == null)
      {
        obj = type == "user" ? user : Of("Subscription").First();
        request.Json(new JObject { { (string)obj["_type"], Out(obj, fetch, baseRef) } });
      }
      else if (parts.Length == 2)
        request.Json(new JObject { { "QueryResult", Query(type, request, fetch, baseRef) } });
      else if (parts.Length == 3 && parts[2] == "create" && request.Method == "POST")
        request.Json(new JObject { { "CreateResult", Create(JObject.Parse(request.BodyText).Properties().First(), baseRef) } });
      else if (parts.Length == 3)
        request.Json(_objects.TryGetValue(type + "/" + parts[2], out obj)
          ? new JObject { { (string)obj["_type"], Out(obj, fetch, baseRef) } }
          : new JObject { { "OperationResult", Result("Cannot find object to read") } });
      else
        return false;
      return true;
    }

    private JObject Query(string type, Request request, string fetch, string baseRef)
    {
      var query = request.Query("query") ?? "";
      // Only one parenthesised Field = value clause is understood; Rally also takes AND/OR
      // combinations and other operators, which here come back as a parse error.
      var clause = Regex.Match(query, "^\\((\\w+) = \"?(.*?)\"?\\)$");
      if (query.Length > 0 && !clause.Success)
        return Result("Could not parse: " + query);
      var result = Result();
      // Every match is returned at once, with no paging by start or pagesize, unlike Rally, which
      // pages query results.
      result["Results"] = new JArray(Of(type)
        .Where(o => InScope(o, "Workspace", request.Query("workspace")) && InScope(o, "Project", request.Query("project")))
        .Where(o => !clause.Success || (o[clause.Groups[1].Value] ?? "").ToString() == clause.Groups[2].Value)
        .Select(o => Out(o, fetch, baseRef)));
      result["TotalResultCount"] = ((JArray)result["Results"]).Count;
      return result;
    }

    /// <summary>Creates an object after the checks its type definition asks for (required and allowed values).</summary>
    private JObject Create(JProperty input, string baseRef)
    {
      try
      {
        var type = char.ToUpperInvariant(input.Name[0]) + input.Name.Substring(1);
        var obj = new JObject();
        foreach (var property in ((JObject)input.Value).Properties())
          obj[property.Name] = property.Value is JArray ? new JArray(property.Value.Select(ToLink)) : ToLink(property.Value);
        var definition = Of("TypeDefinition").FirstOrDefault(d => string.Equals((string)d["Name"], type, StringComparison.OrdinalIgnoreCase));
        foreach (var attribute in definition == null ? new JToken[0] : definition["Attributes"].ToArray())
        {
          var value = obj[(string)attribute["ElementName"]];
          var allowed = attribute["AllowedValues"].Select(v => (string)v["StringValue"]).ToList();
          if ((bool)attribute["Required"] && (value == null || value.ToString() == ""))
            return Result("Validation error: " + type + "." + attribute["ElementName"] + " should not be null");
          if (value is JValue && allowed.Count > 0 && !allowed.Contains(value.ToString()))
            return Result("Could not convert: \"" + value + "\" is not an allowed value for " + attribute["Name"]);
        }
        if (type == "AttachmentContent")
          Convert.FromBase64String((string)obj["Content"]);
        obj["ObjectID"] = _nextId++;
        obj["_type"] = type;
        if (type == "Defect")
          obj["FormattedID"] = "DE" + (Of("Defect").Count() + 1);
        if (type == "Attachment")
        {
          var artifact = _objects[(string)obj["Artifact"]["_ref"]];
          ((JArray)(artifact["Attachments"] ?? (artifact["Attachments"] = new JArray()))).Add(new JObject { { "_ref", Key(obj) } });
        }
        _objects[Key(obj)] = obj;
        var result = Result();
        result["Object"] = Out(obj, null, baseRef);
        return result;
      }
      catch (Exception e)
      {
        return Result(e.Message);
      }
    }

    /// <summary>A reference (a link object or a reference URL) becomes a link to a known object.</summary>
    private JToken ToLink(JToken value)
    {
      var reference = value is JObject ? (string)value["_ref"] : value.Type == JTokenType.String && ((string)value).Contains(Root) ? (string)value : null;
      if (reference == null)
        return value.DeepClone();
      var segments = reference.TrimEnd('/').Split('/');
      var key = segments[segments.Length - 2].ToLowerInvariant() + "/" + segments[segments.Length - 1];
      if (!_objects.ContainsKey(key))
        throw new InvalidOperationException("Could not read: could not resolve reference " + reference);
      return new JObject { { "_ref", key } };
    }

    private bool InScope(JObject obj, string field, string reference)
    {
      return reference == null || obj[field] == null || reference.EndsWith("/" + obj[field]["_ref"]);
    }

    /// <summary>An object with its links written as summaries; only the fetched fields when fetch names some.</summary>
    private JObject Out(JObject obj, string fetch, string baseRef)
    {
      var fields = string.IsNullOrEmpty(fetch) || fetch == "true" ? null : fetch.Split(',');
      var result = Head(obj, baseRef);
      foreach (var property in obj.Properties().Where(p => p.Name != "Password" && p.Name != "_type" && (fields == null || fields.Contains(p.Name))))
        result[property.Name] = Link(property.Value, baseRef);
      return result;
    }

    private JToken Link(JToken value, string baseRef)
    {
      if (value is JArray)
        return new JArray(value.Select(v => Link(v, baseRef)));
      if (!(value is JObject) || value["_ref"] == null)
        return value.DeepClone();
      var target = _objects[(string)value["_ref"]];
      var summary = Head(target, baseRef);
      foreach (var name in new[] { "ObjectID", "Name", "FormattedID" })
        if (target[name] != null) summary[name] = target[name];
      return summary;
    }

    private JObject Head(JObject obj, string baseRef)
    {
      return new JObject { { "_ref", baseRef + Key(obj) }, { "_refObjectName", obj["Name"] ?? obj["DisplayName"] ?? obj["UserName"] }, { "_type", obj["_type"] } };
    }

    private IEnumerable<JObject> Of(string type)
    {
      return _objects.Values.Where(o => string.Equals((string)o["_type"], type, StringComparison.OrdinalIgnoreCase));
    }

    private static string Key(JObject obj) { return ((string)obj["_type"]).ToLowerInvariant() + "/" + obj["ObjectID"]; }

    private static JObject Result(params string[] errors)
    {
      return new JObject { { "Errors", new JArray(errors) }, { "Warnings", new JArray() } };
    }
  }
}
