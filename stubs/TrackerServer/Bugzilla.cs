// Stand-in for a Bugzilla server: the log-in, configuration, bug and attachment calls that 004's
// adapter makes, under the path /bugzilla (so the publisher's URL setting is {BaseUrl}/bugzilla),
// answered from data/bugzilla.json and the bugs created here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  public class Bugzilla : ITracker
  {
    private const string Prefix = "/bugzilla";
    private readonly JObject _seed = Server.Seed("bugzilla");
    private readonly List<JObject> _bugs = new List<JObject>();
    private readonly List<JObject> _attachments = new List<JObject>();

    public bool Handle(HttpListenerContext context, Request request)
    {
      if (!request.Path.StartsWith(Prefix + "/"))
        return false;
      var path = request.Path.Substring(Prefix.Length);
      var site = context.Request.Url.GetLeftPart(UriPartial.Authority) + Prefix;
      if (path == "/show_bug.cgi")
      {
        ShowBug(request, request.Query("id"));
        return true;
      }
      // Every call but show_bug.cgi needs login and password (or Bugzilla_login and
      // Bugzilla_password) in the query string, so a token from /rest/login alone gets a 401 here,
      // whereas Bugzilla accepts a token in place of the credentials.
      var user = ((JArray)_seed["users"]).FirstOrDefault(u =>
        (string)u["login"] == (request.Query("login") ?? request.Query("Bugzilla_login")) &&
        (string)u["password"] == (request.Query("password") ?? request.Query("Bugzilla_password")));
      var parts = path.Split('/');
      if (user == null)
        Error(request, 401, 300, "The username or password you entered is not valid.");
      else if (path == "/rest/login")
        request.Json(new JObject { ["id"] = user["id"], ["token"] = user["id"] + "-" + Guid.NewGuid().ToString("N") });
      else if (path == "/config.cgi")
        request.Json(new JObject { ["product"] = _seed["product"], ["field"] = _seed["field"] });
      else if (path == "/rest/bug" && request.Method == "POST")
        CreateBug(request, site);
      else if (parts.Length == 5 && parts[1] == "rest" && parts[2] == "bug" && parts[4] == "attachment" && request.Method == "POST")
        AddAttachment(request, site, parts[3]);
      else
        return false;
      return true;
    }

    private static void Error(Request request, int status, int code, string message)
    {
      request.Json(new JObject { ["error"] = true, ["code"] = code, ["message"] = message }, status);
    }

    private static void Created(Request request, string location, JObject body)
    {
      request.Context.Response.AddHeader("Location", location);
      request.Json(body, 201);
    }

    /// <summary>Checks the bug against the products, components, versions and field values, then stores it.</summary>
    private void CreateBug(Request request, string site)
    {
      var bug = JObject.Parse(request.BodyText);
      foreach (var attribute in bug.Properties().Where(p => p.Name.StartsWith("@")).ToList())
        attribute.Remove();
      var product = _seed["product"][(string)bug["product"] ?? ""];
      string error = null;
      // A bug without a version passes these checks, though Bugzilla's bug creation requires a
      // version.
      if (string.IsNullOrWhiteSpace((string)bug["short_desc"]))
        error = "You must enter a summary for this bug.";
      else if (product == null)
        error = "There is no product named '" + bug["product"] + "'.";
      else if (product["component"][(string)bug["component"] ?? ""] == null)
        error = "There is no component named '" + bug["component"] + "' in '" + bug["product"] + "'.";
      else if (bug["version"] != null && !product["version"].Values<string>().Contains((string)bug["version"]))
        error = "There is no version named '" + bug["version"] + "' in '" + bug["product"] + "'.";
      else
        foreach (var field in ((JObject)_seed["field"]).Properties().Where(f => bug[f.Name] != null && f.Value["values"] != null))
          foreach (var value in bug[field.Name] is JArray ? bug[field.Name].Values<string>() : new[] { (string)bug[field.Name] })
            if (!field.Value["values"].Values<string>().Contains(value))
              error = "There is no value named '" + value + "' in the '" + field.Name + "' field.";
      if (error != null)
      {
        Error(request, 400, 32000, error);
        return;
      }
      bug["id"] = _bugs.Count + 1;
      _bugs.Add(bug);
      Created(request, site + "/show_bug.cgi?id=" + bug["id"], new JObject { ["id"] = bug["id"] });
    }

    private void AddAttachment(Request request, string site, string bugId)
    {
      if (!_bugs.Any(b => (string)b["id"] == bugId))
      {
        Error(request, 404, 101, "Bug #" + bugId + " does not exist.");
        return;
      }
      var attachment = JObject.Parse(request.BodyText);
      // Only file_name and data are required here, while Bugzilla's attachment call also requires
      // summary and content_type.
      if (string.IsNullOrEmpty((string)attachment["file_name"]) || string.IsNullOrEmpty((string)attachment["data"]))
      {
        Error(request, 400, 600, "An attachment needs a file name and data.");
        return;
      }
      attachment["size"] = Convert.FromBase64String((string)attachment["data"]).Length;
      attachment["bug_id"] = int.Parse(bugId);
      attachment["id"] = _attachments.Count + 1;
      _attachments.Add(attachment);
      Created(request, site + "/attachment.cgi?id=" + attachment["id"], new JObject { ["ids"] = new JArray(attachment["id"]) });
    }

    /// <summary>The page of a bug: its fields, its description and its attachments.</summary>
    private void ShowBug(Request request, string id)
    {
      var bug = _bugs.FirstOrDefault(b => (string)b["id"] == id);
      if (bug == null)
      {
        request.Reply(404, "text/html", "<html><body>Bug #" + WebUtility.HtmlEncode(id) + " does not exist.</body></html>");
        return;
      }
      var page = new StringBuilder("<html><head><title>Bug " + id + " - " + WebUtility.HtmlEncode((string)bug["short_desc"]) + "</title></head><body><table>");
      foreach (var field in bug.Properties().Where(p => p.Name != "long_desc"))
        page.Append("<tr><th>" + field.Name + "</th><td>" + WebUtility.HtmlEncode(field.Value is JArray ? string.Join(", ", field.Value.Values<string>()) : (string)field.Value) + "</td></tr>");
      page.Append("</table><pre>" + WebUtility.HtmlEncode((string)bug.SelectToken("long_desc.thetext")) + "</pre><ul>");
      foreach (var attachment in _attachments.Where(a => (string)a["bug_id"] == id))
        page.Append("<li>" + WebUtility.HtmlEncode((string)attachment["file_name"]) + " (" + attachment["content_type"] + ", " + attachment["size"] + " bytes)</li>");
      request.Reply(200, "text/html", page.Append("</ul></body></html>").ToString());
    }
  }
}
