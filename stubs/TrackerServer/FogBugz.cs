// Stand-in for a FogBugz server: the api.asp commands that 005's adapter sends (logon, the lists,
// workflow rules and new cases with files), under the path /fogbugz (so the publisher's URL setting
// is {BaseUrl}/fogbugz), answered from data/fogbugz.json and the cases created here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  public class FogBugz : ITracker
  {
    private const string Prefix = "/fogbugz";
    private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    private readonly JObject _seed = Server.Seed("fogbugz");
    private readonly Dictionary<string, JToken> _tokens = new Dictionary<string, JToken>();
    private readonly List<Case> _cases = new List<Case>();

    private class Case
    {
      public int Id;
      public Dictionary<string, string> Fields;
      public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    }

    public bool Handle(HttpListenerContext context, Request request)
    {
      if (request.Path == Prefix + "/default.asp")
        ShowCase(request, context.Request.Url.Query.TrimStart('?'));
      else if (request.Path == Prefix + "/api.asp")
      {
        var files = new Dictionary<string, byte[]>();
        // A POST is parsed only as multipart/form-data, so a url-encoded form post yields no
        // arguments here, whereas FogBugz's api.asp also takes url-encoded form posts.
        Api(request, request.Method == "POST" ? ReadForm(request, files) : Query(request), files);
      }
      else
        return false;
      return true;
    }

    private static Dictionary<string, string> Query(Request request)
    {
      var query = request.Context.Request.QueryString;
      return query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
    }

    /// <summary>Splits a multipart/form-data body into its text values; files go to the given dictionary.</summary>
    private static Dictionary<string, string> ReadForm(Request request, Dictionary<string, byte[]> files)
    {
      var values = new Dictionary<string, string>();
      var boundary = "--" + Regex.Match(request.Context.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
      foreach (var part in Latin1.GetString(request.Body).Split(new[] { boundary }, StringSplitOptions.None))
      {
        var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        if (split < 0)
          continue;
        var headers = part.Substring(0, split);
        var content = part.Substring(split + 4);
        content = content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
        var name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
        var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"");
        if (fileName.Success)
          files[name + "|" + fileName.Groups[1].Value] = Latin1.GetBytes(content);
        else
          values[name] = Encoding.UTF8.GetString(Latin1.GetBytes(content));
      }
      return values;
    }

    private static void Reply(Request request, params object[] content)
    {
      request.Xml(new XDocument(new XElement("response", content)).ToString());
    }

    private static XElement Error(int code, string message)
    {
      return new XElement("error", new XAttribute("code", code), message);
    }

    /// <summary>A list of seed items as elements named after the item, one child per property.</summary>
    private IEnumerable<XElement> List(string list, string item, Func<JToken, bool> where = null)
    {
      return _seed[list].Where(where ?? (t => true)).Select(t => new XElement(item,
        ((JObject)t).Properties().Where(p => p.Name != "password").Select(p => new XElement(p.Name, (string)p.Value))));
    }

    private void Api(Request request, Dictionary<string, string> args, Dictionary<string, byte[]> files)
    {
      string cmd, token, project;
      args.TryGetValue("cmd", out cmd);
      args.TryGetValue("ixProject", out project);
      if (cmd == "logon")
      {
        var person = _seed["people"].FirstOrDefault(p => (string)p["sEmail"] == Arg(args, "email") && (string)p["password"] == Arg(args, "password"));
        if (person == null)
        {
          Reply(request, Error(1, "Incorrect password or username"));
          return;
        }
        token = Guid.NewGuid().ToString("N");
        _tokens[token] = person;
        Reply(request, new XElement("token", token));
        return;
      }
      if (!_tokens.ContainsKey(Arg(args, "token") ?? ""))
      {
        Reply(request, Error(3, "Not logged on"));
        return;
      }
      switch (cmd)
      {
        case "listProjects":
          Reply(request, new XElement("projects", List("projects", "project")));
          break;
        case "getWorkflowRules":
          var rules = _seed["workflows"][Arg(args, "ixWorkflow") ?? ""];
          Reply(request, rules == null ? Error(19, "Workflow not found") : new XElement("rules", rules.Select(r =>
            new XElement("rule", new XElement("ixWorkflow", Arg(args, "ixWorkflow")), ((JObject)r).Properties().Select(p => new XElement(p.Name, (string)p.Value))))));
          break;
        case "listCategories":
          Reply(request, new XElement("categories", List("categories", "category")));
          break;
        case "listPriorities":
          Reply(request, new XElement("priorities", List("priorities", "Priority")));
          break;
        case "listPeople":
          Reply(request, new XElement("people", List("people", "person")));
          break;
        case "listAreas":
          Reply(request, new XElement("areas", List("areas", "Area", a => project == null || (string)a["ixProject"] == project)));
          break;
        case "listFixFors":
          Reply(request, new XElement("fixfors", List("fixfors", "FixFor", f => project == null || (string)f["ixProject"] == project)));
          break;
        case "new":
          New(request, args, files);
          break;
        default:
          Reply(request, Error(99, "Unknown command " + cmd));
          break;
      }
    }

    private static string Arg(Dictionary<string, string> args, string name)
    {
      string value;
      return args.TryGetValue(name, out value) ? value : null;
    }

    /// <summary>Opens a case after checking its project, area, category, priority and assignee; stores its files.</summary>
    private void New(Request request, Dictionary<string, string> args, Dictionary<string, byte[]> files)
    {
      var project = Arg(args, "ixProject") ?? (string)_seed["projects"][0]["ixProject"];
      string error = null;
      if (string.IsNullOrWhiteSpace(Arg(args, "sTitle")))
        error = "A case needs a title";
      else if (!_seed["projects"].Any(p => (string)p["ixProject"] == project))
        error = "Project " + project + " does not exist";
      else if (Arg(args, "ixArea") != null && !_seed["areas"].Any(a => (string)a["ixArea"] == args["ixArea"] && (string)a["ixProject"] == project))
        error = "Area " + args["ixArea"] + " is not in project " + project;
      else if (Arg(args, "ixCategory") != null && !_seed["categories"].Any(c => (string)c["ixCategory"] == args["ixCategory"]))
        error = "Category " + args["ixCategory"] + " does not exist";
      else if (Arg(args, "ixPriority") != null && !_seed["priorities"].Any(c => (string)c["ixPriority"] == args["ixPriority"]))
        error = "Priority " + args["ixPriority"] + " does not exist";
      else if ((Arg(args, "ixAssignedTo") ?? Arg(args, "ixPersonAssignedTo")) is string person && !_seed["people"].Any(p => (string)p["ixPerson"] == person))
        error = "Person " + person + " does not exist";
      else if (files.Count != int.Parse(Arg(args, "nFileCount") ?? "0"))
        error = "nFileCount says " + Arg(args, "nFileCount") + " files but " + files.Count + " came";
      if (error != null)
      {
        Reply(request, Error(9, error));
        return;
      }
      args["ixProject"] = project;
      var created = new Case { Id = _cases.Count + 1, Fields = args };
      foreach (var file in files)
        created.Files[file.Key.Substring(file.Key.IndexOf('|') + 1).Split('/', '\\').Last()] = file.Value;
      _cases.Add(created);
      Reply(request, new XElement("case", new XAttribute("ixBug", created.Id), new XAttribute("operations", "edit,assign,resolve,email,remind")));
    }

    /// <summary>The page of a case: its fields, its event text and its files.</summary>
    private void ShowCase(Request request, string id)
    {
      var found = _cases.FirstOrDefault(c => c.Id.ToString() == id);
      if (found == null)
      {
        request.Reply(404, "text/html", "<html><body>Case " + WebUtility.HtmlEncode(id) + " does not exist.</body></html>");
        return;
      }
      var page = new StringBuilder("<html><head><title>Case " + id + ": " + WebUtility.HtmlEncode(found.Fields["sTitle"]) + "</title></head><body><table>");
      foreach (var field in found.Fields.Where(f => f.Key != "token" && f.Key != "cmd"))
        page.Append("<tr><th>" + field.Key + "</th><td>" + WebUtility.HtmlEncode(field.Value) + "</td></tr>");
      page.Append("</table><ul>");
      foreach (var file in found.Files)
        page.Append("<li>" + WebUtility.HtmlEncode(file.Key) + " (" + file.Value.Length + " bytes)</li>");
      request.Reply(200, "text/html", page.Append("</ul></body></html>").ToString());
    }
  }
}
