// Stand-in for a Team Foundation server, as reached by the Microsoft.TeamFoundation client stand-in
// (stubs/Microsoft.TeamFoundation) over a small JSON protocol of its own, all under /tfs/ and with
// basic authentication against the users of data/tfs.json:
//   GET  /tfs/connect                               the signed-in user
//   GET  /tfs/catalog?type=ProjectCollection        the collections
//   GET  /tfs/catalog?type=TeamProject&parent={id}  the projects of a collection
//   GET  /tfs/catalog/{collection}                  one collection (503 while it is offline)
//   GET  /tfs/{collection}/projects                 projects with their work item types and fields
//   POST /tfs/{collection}/workitems[/validate]     saves (or only checks) a work item
//   GET  /tfs/{project}/_workitems/edit/{id}        a saved work item
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  public class Tfs : ITracker
  {
    private readonly JObject _data = Server.Seed("tfs");
    private readonly JArray _workItems = new JArray();

    public bool Handle(HttpListenerContext context, Request request)
    {
      var parts = request.Path.Trim('/').Split('/');
      if (parts[0] != "tfs")
        return false;
      var credentials = request.BasicCredentials();
      var user = _data["users"].FirstOrDefault(u => (string)u["name"] == credentials[0] && (string)u["password"] == credentials[1]);
      if (user == null)
      {
        request.Json(new { message = "User " + credentials[0] + " is not authorized." }, 401);
        return true;
      }
      var collections = (JArray)_data["collections"];
      if (parts.Length == 2 && parts[1] == "connect")
        request.Json(new { user = (string)user["name"] });
      else if (parts.Length == 2 && parts[1] == "catalog")
      {
        var parent = request.Query("parent");
        var nodes = request.Query("type") == "TeamProject"
          ? collections.Where(c => (string)c["id"] == parent).SelectMany(c => c["projects"])
          : parent == null ? collections : Enumerable.Empty<JToken>();
        request.Json(new JArray(nodes.Select(n => new JObject { ["id"] = n["id"], ["name"] = n["name"] })));
      }
      else if (parts.Length == 3 && parts[1] == "catalog")
        Collection(request, parts[2], c => request.Json(new JObject { ["id"] = c["id"], ["name"] = c["name"] }));
      else if (parts.Length == 3 && parts[2] == "projects")
        Collection(request, parts[1], c => request.Json(new JArray(c["projects"].Select(p => new JObject {
          ["id"] = p["id"], ["name"] = p["name"], ["uri"] = "vstfs:///Classification/TeamProject/" + p["id"],
          ["types"] = new JArray(p["types"].Select(t => new JObject { ["name"] = t, ["fields"] = _data["workItemTypes"][(string)t] }))
        }))));
      else if (parts.Length >= 3 && parts[2] == "workitems" && request.Method == "POST")
        Collection(request, parts[1], c => Save(request, c, parts.Length == 4 && parts[3] == "validate"));
      else if (parts.Length == 5 && parts[2] == "_workitems" && parts[3] == "edit")
      {
        var item = _workItems.FirstOrDefault(w => (string)w["id"] == parts[4] && (string)w["project"] == parts[1]);
        if (item == null)
          request.Json(new { message = "No work item " + parts[4] }, 404);
        else
          request.Json(item);
      }
      else
        return false;
      return true;
    }

    /// <summary>Runs the answer for a known, online collection; 404 or 503 otherwise.</summary>
    private void Collection(Request request, string id, Action<JToken> answer)
    {
      var collection = _data["collections"].FirstOrDefault(c => (string)c["id"] == id);
      if (collection == null)
        request.Json(new { message = "No collection " + id }, 404);
      else if (!(bool)collection["online"])
        request.Json(new { message = "Collection " + collection["name"] + " is offline." }, 503);
      else
        answer(collection);
    }

    /// <summary>Checks the work item's fields against its type; saves it with a new id unless only checking.</summary>
    private void Save(Request request, JToken collection, bool validateOnly)
    {
      var item = JObject.Parse(request.BodyText);
      var project = collection["projects"].FirstOrDefault(p => (string)p["id"] == (string)item["project"]);
      var typeName = project == null ? null : project["types"].Select(t => (string)t).FirstOrDefault(t => t == (string)item["type"]);
      if (typeName == null)
      {
        request.Json(new { message = "No work item type " + item["type"] + " in project " + item["project"] }, 404);
        return;
      }
      var invalid = new JArray();
      foreach (var field in _data["workItemTypes"][typeName])
      {
        var status = Check(field, (string)item["fields"][(string)field["name"]]);
        if (status != null)
          invalid.Add(new JObject { ["field"] = field["name"], ["status"] = status });
      }
      if (validateOnly || invalid.Count > 0)
      {
        request.Json(new JObject { ["invalid"] = invalid }, invalid.Count > 0 && !validateOnly ? 400 : 200);
        return;
      }
      lock (_workItems)
      {
        item["id"] = _workItems.Count + 1;
        _workItems.Add(item);
      }
      request.Json(new JObject { ["id"] = item["id"] }, 201);
    }

    /// <summary>The failed rule's status name, or null when the value is valid.</summary>
    private static string Check(JToken field, string value)
    {
      if (string.IsNullOrEmpty(value))
        return field.Value<bool>("required") ? "InvalidEmpty" : null;
      var allowed = field["allowedValues"];
      if (allowed != null && !allowed.Any(a => (string)a == value))
        return "InvalidListValue";
      switch ((string)field["type"])
      {
        case "Integer": return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) ? null : "InvalidType";
        case "Double": return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? null : "InvalidType";
        case "DateTime": return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? null : "InvalidDate";
        case "String": return value.Length > 255 ? "InvalidTooLong" : null;
      }
      return null;
    }
  }
}
