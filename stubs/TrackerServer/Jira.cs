// Stand-in for the Jira SOAP service (rpc/soap/jirasoapservice-v2, rpc/encoded envelopes) with the
// calls the Jira publisher makes, plus GET rest/api/2/issue/{key} to read an issue back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  /// <summary>
  /// Answers the Jira SOAP calls and one REST issue read from an in-memory copy of the seed, so
  /// created issues and attachments last only while the process runs, and the REST read returns
  /// just summary, description, type id, project key, priority id and attachment names and sizes,
  /// where Jira returns many more fields.
  /// </summary>
  public class Jira : ITracker
  {
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Enc = "http://schemas.xmlsoap.org/soap/encoding/";
    static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
    static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
    static readonly XNamespace Svc = "http://jira.atlassian.com/rpc/soap/jirasoapservice-v2";
    static readonly XNamespace Beans = "http://beans.soap.rpc.jira.atlassian.com";

    readonly JObject data = Server.Seed("jira");
    readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

    public bool Handle(HttpListenerContext context, Request request)
    {
      var rest = request.Path.IndexOf("/rest/api/2/issue/", StringComparison.Ordinal);
      if (request.Method == "GET" && rest >= 0)
      {
        var issue = FindIssue(request.Path.Substring(rest + "/rest/api/2/issue/".Length));
        if (issue == null) request.Json(new { errorMessages = new[] { "Issue does not exist" } }, 404);
        else request.Json(new JObject { ["key"] = issue["key"], ["fields"] = new JObject {
          ["summary"] = issue["summary"], ["description"] = issue["description"], ["issuetype"] = new JObject { ["id"] = issue["type"] },
          ["project"] = new JObject { ["key"] = issue["project"] }, ["priority"] = new JObject { ["id"] = issue["priority"] },
          ["attachment"] = new JArray(issue["attachments"].Select(a => new JObject { ["filename"] = a["filename"], ["size"] = Convert.FromBase64String((string)a["content"]).Length })) } });
        return true;
      }
      if (request.Method != "POST" || !request.Path.EndsWith("/rpc/soap/jirasoapservice-v2"))
        return false;
      var body = XDocument.Parse(request.BodyText).Root.Elements().First(e => e.Name.LocalName == "Body");
      var call = body.Elements().First();
      var args = call.Elements().Select(a => Deref(body, a)).ToList();
      try
      {
        var op = call.Name.LocalName;
        if (op != "login" && !tokens.ContainsKey(Text(args[0])))
          throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteAuthenticationException: User not authenticated yet, or session timed out.");
        Answer(request, op, Call(op, body, args));
      }
      catch (JiraFault fault)
      {
        request.Reply(500, "text/xml; charset=utf-8", Envelope(new XElement(Soap + "Fault",
          new XElement("faultcode", "soapenv:Server.userException"), new XElement("faultstring", fault.Message), new XElement("detail"))).ToString());
      }
      return true;
    }

    XElement Call(string op, XElement body, List<XElement> args)
    {
      var ret = op + "Return";
      switch (op)
      {
        case "login":
          if (!data["users"].Any(u => (string)u["name"] == Text(args[0]) && (string)u["password"] == Text(args[1])))
            throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteAuthenticationException: Invalid username or password.");
          var token = Guid.NewGuid().ToString("N").Substring(0, 10);
          // Tokens are kept for the life of the process and never time out here, whereas Jira
          // sessions expire, as the fault text at the token check says.
          tokens[token] = Text(args[0]);
          return Str(ret, token);
        case "getProjectsNoSchemes":
          return Array(ret, "RemoteProject", data["projects"], "id", "key", "name");
        case "getIssueTypesForProject":
          return Array(ret, "RemoteIssueType", Project("id", Text(args[1]))["issueTypes"], "id", "name");
        case "getPriorities":
          return Array(ret, "RemotePriority", data["priorities"], "id", "name");
        case "getVersions":
          return Array(ret, "RemoteVersion", Project("key", Text(args[1]))["versions"], "id", "name");
        case "getComponents":
          return Array(ret, "RemoteComponent", Project("key", Text(args[1]))["components"], "id", "name");
        case "getFieldsForCreate":
          var project = Project("key", Text(args[1]));
          var type = IssueType(project, Text(args[2]));
          return Array(ret, "RemoteField", data["standardFields"].Concat(project["customFields"].Where(c => c["issueTypes"].Any(t => (string)t == type))), "id", "name");
        case "createIssue":
          return Bean(ret, "RemoteIssue", Create(body, args[1]), "id", "key", "project", "type", "summary", "description", "priority", "environment", "assignee");
        case "addBase64EncodedAttachmentsToIssue":
          var issue = FindIssue(Text(args[1])) ?? throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteException: Issue " + Text(args[1]) + " does not exist.");
          var names = args[2].Elements().Select(e => Text(Deref(body, e))).ToList();
          var contents = args[3].Elements().Select(e => Text(Deref(body, e))).ToList();
          if (names.Count != contents.Count)
            throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteException: File names and contents differ in number.");
          for (var i = 0; i < names.Count; i++)
          {
            try { Convert.FromBase64String(contents[i]); }
            catch (FormatException) { throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteException: " + names[i] + " is not base64 encoded."); }
            ((JArray)issue["attachments"]).Add(new JObject { ["filename"] = names[i], ["content"] = contents[i] });
          }
          return new XElement(ret, new XAttribute(Xsi + "type", "xsd:boolean"), "true");
        // Every other operation Jira's SOAP service offers, such as getIssue or updateIssue, fails
        // here with this fault.
        default:
          throw new JiraFault("No such operation '" + op + "'");
      }
    }

    JObject Create(XElement body, XElement remote)
    {
      Func<string, XElement> field = n => remote.Elements().FirstOrDefault(e => e.Name.LocalName == n)?.Let(e => Deref(body, e));
      Func<string, string> text = n => Text(field(n));
      Func<string, JToken, JArray> ids = (n, allowed) => new JArray((field(n)?.Elements() ?? Enumerable.Empty<XElement>())
        .Select(e => Text(Deref(body, e).Elements().First(c => c.Name.LocalName == "id")))
        .Select(id => allowed.Any(a => (string)a["id"] == id) ? id : throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteValidationException: " + n + " " + id + " is not valid for the project.")));
      var project = Project("key", text("project"));
      IssueType(project, text("type"));
      if (string.IsNullOrWhiteSpace(text("summary")))
        throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteValidationException: {summary=You must specify a summary of the issue.}");
      if (text("priority") != null && !data["priorities"].Any(p => (string)p["id"] == text("priority")))
        throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteValidationException: {priority=Priority " + text("priority") + " does not exist.}");
      var custom = new JArray((field("customFieldValues")?.Elements() ?? Enumerable.Empty<XElement>()).Select(e => Deref(body, e)).Select(c =>
      {
        var id = Text(c.Elements().First(x => x.Name.LocalName == "customfieldId"));
        if (!project["customFields"].Any(f => (string)f["id"] == id))
          throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteValidationException: Custom field " + id + " is not available.");
        var values = c.Elements().FirstOrDefault(x => x.Name.LocalName == "values")?.Let(v => Deref(body, v));
        return new JObject { ["customfieldId"] = id, ["values"] = new JArray((values?.Elements() ?? Enumerable.Empty<XElement>()).Select(v => Text(Deref(body, v)))) };
      }));
      var issues = (JArray)data["issues"];
      var issue = new JObject
      {
        ["id"] = (10000 + issues.Count).ToString(), ["key"] = project["key"] + "-" + (issues.Count(i => (string)i["project"] == (string)project["key"]) + 1),
        ["project"] = project["key"], ["type"] = text("type"), ["summary"] = text("summary"), ["description"] = text("description"),
        ["priority"] = text("priority"), ["environment"] = text("environment"), ["assignee"] = text("assignee"), ["duedate"] = text("duedate"),
        ["components"] = ids("components", project["components"]), ["affectsVersions"] = ids("affectsVersions", project["versions"]),
        ["fixVersions"] = ids("fixVersions", project["versions"]), ["customFieldValues"] = custom, ["attachments"] = new JArray()
      };
      issues.Add(issue);
      return issue;
    }

    JToken Project(string by, string value)
    {
      return data["projects"].FirstOrDefault(p => (string)p[by] == value)
        ?? throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteException: No project could be found with " + by + " '" + value + "'.");
    }

    static string IssueType(JToken project, string id)
    {
      if (!project["issueTypes"].Any(t => (string)t["id"] == id))
        throw new JiraFault("com.atlassian.jira.rpc.exception.RemoteValidationException: {issuetype=The issue type selected is invalid.}");
      return id;
    }

    JToken FindIssue(string key) { return data["issues"].FirstOrDefault(i => (string)i["key"] == key); }

    /// <summary>An encoded argument may stand elsewhere in the body, referred to by href="#id".</summary>
    static XElement Deref(XElement body, XElement e)
    {
      var href = (string)e.Attribute("href");
      return href == null ? e : body.Descendants().First(d => (string)d.Attribute("id") == href.Substring(1));
    }

    static string Text(XElement e) { return e == null || (string)e.Attribute(Xsi + "nil") == "true" ? null : e.Value; }

    static XElement Str(string name, string value)
    {
      return value == null ? new XElement(name, new XAttribute(Xsi + "nil", "true")) : new XElement(name, new XAttribute(Xsi + "type", "xsd:string"), value);
    }

    static XElement Bean(string name, string type, JToken item, params string[] fields)
    {
      return new XElement(name, new XAttribute(Xsi + "type", "ns2:" + type), fields.Select(f => Str(f, (string)item[f])));
    }

    static XElement Array(string name, string type, IEnumerable<JToken> items, params string[] fields)
    {
      var list = items.Select(i => Bean(name, type, i, fields)).ToList();
      return new XElement(name, new XAttribute(Xsi + "type", "soapenc:Array"), new XAttribute(Enc + "arrayType", "ns2:" + type + "[" + list.Count + "]"), list);
    }

    static XElement Envelope(XElement content)
    {
      return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap), new XAttribute(XNamespace.Xmlns + "soapenc", Enc),
        new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd), new XAttribute(XNamespace.Xmlns + "ns1", Svc),
        new XAttribute(XNamespace.Xmlns + "ns2", Beans), new XElement(Soap + "Body", content));
    }

    static void Answer(Request request, string op, XElement value)
    {
      request.Xml(Envelope(new XElement(Svc + (op + "Response"), new XAttribute(Soap + "encodingStyle", Enc), value)).ToString(SaveOptions.DisableFormatting));
    }
  }

  class JiraFault : Exception { public JiraFault(string message) : base(message) { } }

  static class JiraExtensions
  {
    public static R Let<T, R>(this T value, Func<T, R> func) { return func(value); }
  }
}
