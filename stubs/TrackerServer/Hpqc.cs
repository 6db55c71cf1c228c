// Quality Center's REST interface under /qcbin: authentication-point/authenticate (basic
// credentials, answered with a session cookie), rest/domains?include=[projects], and per project
// the defect field customization, used lists, users, releases, release cycles, defects and their
// attachments, in the server's XML, answered from data/hpqc.json and what was created since.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  public class Hpqc : ITracker
  {
    private const string Prefix = "/qcbin/";
    private readonly JObject _data = Server.Seed("hpqc");
    private readonly HashSet<string> _sessions = new HashSet<string>();
    private readonly List<JObject> _defects = new List<JObject>();

    public bool Handle(HttpListenerContext context, Request request)
    {
      if (!request.Path.StartsWith(Prefix)) return false;
      var path = request.Path.Substring(Prefix.Length).Trim('/');
      var credentials = request.BasicCredentials();
      var user = _data["users"].FirstOrDefault(u => (string)u["Name"] == credentials[0] && (string)u["Password"] == credentials[1]);
      var cookie = context.Request.Cookies["LWSSO_COOKIE_KEY"];
      if (path == "authentication-point/authenticate" && user != null)
      {
        var token = Guid.NewGuid().ToString("N");
        _sessions.Add(token);
        context.Response.AppendHeader("Set-Cookie", "LWSSO_COOKIE_KEY=" + token + "; Path=/qcbin");
        request.Reply(200, "text/plain", "");
      }
      else if (user == null && (cookie == null || !_sessions.Contains(cookie.Value)))
      {
        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"ALM\"");
        Error(request, 401, "Authentication failed. Verify that the user name and password are correct.");
      }
      else if (path == "rest/domains")
        request.Xml(new XElement("Domains", _data["domains"].Select(d => new XElement("Domain", new XAttribute("Name", (string)d["Name"]),
          request.Query("include") == "[projects]" ? new XElement("Projects", d["Projects"].Select(p => new XElement("Project", new XAttribute("Name", (string)p)))) : null))).ToString());
      else
        return Project(request, path.Split('/'));
      return true;
    }

    /// <summary>rest/domains/{domain}/projects/{project}/...</summary>
    private bool Project(Request request, string[] parts)
    {
      if (parts.Length < 6 || parts[0] != "rest" || parts[1] != "domains" || parts[3] != "projects") return false;
      var domain = _data["domains"].FirstOrDefault(d => (string)d["Name"] == parts[2]);
      if (domain == null || !domain["Projects"].Any(p => (string)p == parts[4]))
      {
        Error(request, 404, "Project " + parts[2] + "." + parts[4] + " does not exist.");
        return true;
      }
      // Query strings such as query and page-size are ignored on the routes below, so releases,
      // release cycles and attachments always come back whole, whereas ALM filters and pages these
      // collections.
      var route = string.Join("/", parts.Skip(5));
      var owner = parts[2] + "/" + parts[4];
      if (route == "customization/entities/defect/fields")
        request.Xml(new XElement("Fields", _data["fields"].Select(f => new XElement("Field",
          new XAttribute("Name", (string)f["Name"]), new XAttribute("Label", (string)(f["Label"] ?? f["Name"])),
          new XElement("Type", (string)f["Type"]), new XElement("Required", (bool)f["Required"] ? "true" : "false"), new XElement("System", (bool)f["System"] ? "true" : "false"),
          f["ListId"] == null ? null : new XElement("List-Id", (string)f["ListId"])))).ToString());
      else if (route == "customization/used-lists")
        request.Xml(new XElement("Lists", _data["lists"].Select(l => new XElement("List", new XElement("Name", (string)l["Name"]), new XElement("Id", (string)l["Id"]),
          new XElement("Items", l["Items"].Select(i => new XElement("Item", new XAttribute("value", (string)i))))))).ToString());
      else if (route == "customization/users")
        request.Xml(new XElement("Users", _data["users"].Select(u => new XElement("User", new XAttribute("Name", (string)u["Name"]), new XAttribute("FullName", (string)u["FullName"])))).ToString());
      else if ((route == "releases" || route == "release-cycles") && request.Method == "GET")
        request.Xml(Entities(route.TrimEnd('s'), _data[route].Cast<JObject>()).ToString());
      else if (route == "defects" && request.Method == "POST")
        CreateDefect(request, owner);
      else if (parts.Length >= 7 && parts[5] == "defects")
      {
        var defect = _defects.FirstOrDefault(d => (string)d["owner"] == owner && (string)d["fields"]["id"] == parts[6]);
        if (defect == null)
          Error(request, 404, "Entity of type defect with id " + parts[6] + " does not exist.");
        else if (parts.Length == 7 && request.Method == "GET")
          request.Xml(Entity("defect", (JObject)defect["fields"]).ToString());
        else if (parts.Length == 8 && parts[7] == "attachments" && request.Method == "POST")
        {
          // Only a raw body named by the Slug header is accepted, whereas ALM also takes
          // attachments as multipart/form-data; such an upload gets a 400 here unless a Slug
          // header is sent too.
          var name = request.Context.Request.Headers["Slug"];
          if (string.IsNullOrEmpty(name)) { Error(request, 400, "The attachment needs a file name (Slug header)."); return true; }
          var attachment = new JObject { ["id"] = ((JArray)defect["attachments"]).Count + 1, ["name"] = name, ["file-size"] = request.Body.Length, ["parent-id"] = parts[6], ["parent-type"] = "defect" };
          ((JArray)defect["attachments"]).Add(attachment);
          request.Reply(201, "application/xml", Entity("attachment", attachment).ToString());
        }
        else if (parts.Length == 8 && parts[7] == "attachments")
          request.Xml(Entities("attachment", defect["attachments"].Cast<JObject>()).ToString());
        else
          return false;
      }
      else
        return false;
      return true;
    }

    /// <summary>Creates a defect after the server's checks: known fields, required fields, and values from the field's list, users or references.</summary>
    private void CreateDefect(Request request, string owner)
    {
      var values = XDocument.Parse(request.BodyText).Root.Element("Fields").Elements("Field")
        .ToDictionary(f => (string)f.Attribute("Name"), f => (string)f.Element("Value") ?? "");
      foreach (var value in values)
      {
        var field = _data["fields"].FirstOrDefault(f => (string)f["Name"] == value.Key);
        var type = field == null ? null : (string)field["Type"];
        if (field == null)
          { Error(request, 400, "The field '" + value.Key + "' does not exist for entity defect."); return; }
        var allowed = type == "LookupList" ? _data["lists"].First(l => (int)l["Id"] == (int)field["ListId"])["Items"].Select(i => (string)i)
          : type == "UsersList" ? _data["users"].Select(u => (string)u["Name"])
          : type == "Reference" ? _data[(string)field["References"]].Select(r => (string)r["id"]) : null;
        if (allowed != null && value.Value != "" && !allowed.Contains(value.Value))
          { Error(request, 400, "The value '" + value.Value + "' is not valid for field '" + value.Key + "'."); return; }
      }
      var missing = _data["fields"].FirstOrDefault(f => (bool)f["Required"] && (!values.ContainsKey((string)f["Name"]) || values[(string)f["Name"]] == ""));
      if (missing != null)
        { Error(request, 400, "The field '" + missing["Name"] + "' is required."); return; }
      // Only the id and the posted fields are stored, so a later read returns just these, whereas
      // ALM also fills in fields the server sets, such as the creation time.
      var fields = new JObject { ["id"] = (_defects.Count + 1).ToString() };
      foreach (var value in values) fields[value.Key] = value.Value;
      _defects.Add(new JObject { ["owner"] = owner, ["fields"] = fields, ["attachments"] = new JArray() });
      request.Reply(201, "application/xml", Entity("defect", fields).ToString());
    }

    private static XElement Entity(string type, JObject fields)
    {
      return new XElement("Entity", new XAttribute("Type", type), new XElement("Fields",
        fields.Properties().Select(p => new XElement("Field", new XAttribute("Name", p.Name), new XElement("Value", (string)p.Value)))));
    }

    private static XElement Entities(string type, IEnumerable<JObject> items)
    {
      var list = items.Select(i => Entity(type, i)).ToList();
      return new XElement("Entities", new XAttribute("TotalResults", list.Count), list);
    }

    private static void Error(Request request, int status, string title)
    {
      request.Reply(status, "application/xml", new XElement("QCRestException", new XElement("Id", "qccore.general-error"), new XElement("Title", title)).ToString());
    }
  }
}
