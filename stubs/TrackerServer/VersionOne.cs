// VersionOne's web services, as the VersionOne.SDK stand-in calls them under the instance URL:
// meta.v1/{Type} (asset types, no login), rest-1.v1/Data/{Type}[/{id}] and query.v1/Data/... (query
// with sel and where, create, update; basic authentication) and attachment.img/{id} (an attachment's
// content), answered from data/versionone.json and what was created since.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  /// <summary>
  /// Serves VersionOne meta data, asset queries, creates, updates and attachment content from
  /// in-memory assets keyed by Type:number, so nothing outlives the process.
  /// </summary>
  public class VersionOne : ITracker
  {
    private static readonly Regex Route = new Regex(@"^(.*?)/(meta\.v1|rest-1\.v1|query\.v1|attachment\.img)/(.*)$");
    private static readonly Regex Term = new Regex(@"^(\w+)='([^']*)'$");
    private readonly JObject _meta;
    private readonly Dictionary<string, JObject> _assets = new Dictionary<string, JObject>();
    private long _nextId;

    /// <summary>An attribute of the meta data, written in the seed as Type[:RelatedType][*][!] (* many values, ! required).</summary>
    private class Attr
    {
      public string Name, Type, Related;
      public bool Many, Required;

      public Attr(JProperty property)
      {
        var text = (string)property.Value;
        Name = property.Name;
        Required = text.EndsWith("!");
        Many = text.Contains("*");
        var parts = text.TrimEnd('!', '*').Split(':');
        Type = parts[0];
        Related = parts.Length > 1 ? parts[1] : null;
      }
    }

    public VersionOne()
    {
      var seed = Server.Seed("versionone");
      _meta = (JObject)seed["meta"];
      foreach (var type in ((JObject)seed["assets"]).Properties())
        foreach (JObject asset in type.Value)
          _assets[(string)asset["id"]] = asset;
      _nextId = _assets.Keys.Max(k => long.Parse(k.Split(':')[1])) + 1;
    }

    public bool Handle(HttpListenerContext context, Request request)
    {
      var route = Route.Match(request.Path);
      if (!route.Success) return false;
      var href = route.Groups[1].Value + "/" + route.Groups[2].Value + "/";
      var parts = route.Groups[3].Value.Split('/').Select(Uri.UnescapeDataString).ToArray();
      if (route.Groups[2].Value == "meta.v1")
      {
        var attrs = Attrs(parts[0]);
        if (attrs == null)
          Error(request, 404, "Unknown AssetType: " + parts[0]);
        else
          request.Xml(new XElement("AssetType", new XAttribute("name", parts[0]), new XAttribute("token", parts[0]),
            attrs.Select(a => new XElement("Attribute", new XAttribute("name", a.Name), new XAttribute("token", parts[0] + "." + a.Name),
              new XAttribute("attributetype", a.Type), new XAttribute("isrequired", a.Required ? "True" : "False"),
              new XAttribute("ismultivalue", a.Many ? "True" : "False"),
              a.Related == null ? null : new XElement("RelatedAsset", new XAttribute("nameref", a.Related))))).ToString());
        return true;
      }
      var credentials = request.BasicCredentials();
      var user = _assets.Values.FirstOrDefault(m => Type(m) == "Member" && (string)m["Username"] == credentials[0] && (string)m["Password"] == credentials[1]);
      if (user == null)
      {
        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"VersionOne\"");
        request.Reply(401, "text/plain", "Unauthorized");
        return true;
      }
      try
      {
        if (route.Groups[2].Value == "attachment.img")
          Content(context, request, "Attachment:" + parts[0]);
        else if (parts[0] != "Data" || parts.Length < 2 || Attrs(parts[1]) == null)
          Error(request, 404, "Unknown asset type or path: " + route.Groups[3].Value);
        else if (request.Method == "POST")
          request.Xml(Out(Save(parts[1], parts.Length > 2 ? parts[1] + ":" + parts[2] : null, XElement.Parse(request.BodyText)), null, href).ToString());
        else if (parts.Length > 2)
          request.Xml(Out(Find(parts[1] + ":" + parts[2]), Selection(parts[1], request), href).ToString());
        else
          Query(request, parts[1], user, href);
      }
      catch (KeyNotFoundException e) { Error(request, 404, e.Message); }
      catch (ArgumentException e) { Error(request, 400, e.Message); }
      return true;
    }

    private void Query(Request request, string type, JObject user, string href)
    {
      var selection = Selection(type, request);
      var attrs = Attrs(type);
      // Only Name='value' terms joined by ';', all of which must hold, are taken; VersionOne also
      // accepts '|' for either-or and operators such as != or >, which here fail as invalid terms.
      var terms = (request.Query("where") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t =>
      {
        var term = Term.Match(t.Trim());
        if (!term.Success || (term.Groups[1].Value != "ID" && term.Groups[1].Value != "IsSelf" && attrs.All(a => a.Name != term.Groups[1].Value)))
          throw new ArgumentException("Invalid where term: " + t);
        return term;
      }).ToList();
      var found = _assets.Values.Where(a => Type(a) == type).Where(a => terms.All(term =>
      {
        var name = term.Groups[1].Value;
        var value = term.Groups[2].Value;
        if (name == "ID") return (string)a["id"] == value;
        if (name == "IsSelf") return (a == user) == (value == "true");
        var values = Values(a[name]);
        return value == "" ? values.Count == 0 : values.Contains(value);
      })).ToList();
      request.Xml(new XElement("Assets", new XAttribute("total", found.Count), found.Select(a => Out(a, selection, href))).ToString());
    }

    /// <summary>Creates (id null) or updates an asset from the Attribute and Relation changes VersionOne takes, checking each against the meta data.</summary>
    private JObject Save(string type, string id, XElement body)
    {
      var attrs = Attrs(type);
      var asset = id == null ? new JObject { { "id", type + ":" + _nextId } } : Find(id);
      foreach (var change in body.Elements())
      {
        var name = (string)change.Attribute("name");
        var attr = attrs.FirstOrDefault(a => a.Name == name);
        if (attr == null || (change.Name == "Relation") != (attr.Type == "Relation"))
          throw new ArgumentException("Unknown " + change.Name + " " + type + "." + name);
        if (attr.Type != "Relation")
        {
          decimal number;
          if (attr.Type == "Numeric" && change.Value != "" && !decimal.TryParse(change.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            throw new ArgumentException("Not a number for " + type + "." + name + ": " + change.Value);
          asset[name] = change.Value;
          continue;
        }
        var tokens = Values(asset[name]);
        if ((string)change.Attribute("act") == "set")
          tokens.Clear();
        foreach (var related in change.Elements("Asset"))
        {
          var token = (string)related.Attribute("idref");
          JObject target;
          if (!_assets.TryGetValue(token, out target) || (attr.Related != "BaseAsset" && Type(target) != attr.Related))
            throw new ArgumentException("Invalid relation " + type + "." + name + ": " + token);
          if ((string)related.Attribute("act") == "remove")
            tokens.Remove(token);
          else if (!tokens.Contains(token))
            tokens.Add(token);
        }
        if (!attr.Many && tokens.Count > 1)
          throw new ArgumentException(type + "." + name + " takes one value");
        asset[name] = attr.Many ? (JToken)new JArray(tokens) : tokens.FirstOrDefault();
      }
      var missing = attrs.FirstOrDefault(a => a.Required && Values(asset[a.Name]).Count == 0);
      if (missing != null)
        throw new ArgumentException(type + "." + missing.Name + " is required");
      if (id == null)
      {
        if (type == "Defect")
          asset["Number"] = "D-" + _nextId.ToString("00000");
        _nextId++;
        _assets[(string)asset["id"]] = asset;
      }
      return asset;
    }

    /// <summary>attachment.img/{id}: a POST stores the attachment's content, a GET returns it.</summary>
    private void Content(HttpListenerContext context, Request request, string id)
    {
      var attachment = Find(id);
      if (request.Method == "POST")
      {
        attachment["Content"] = Convert.ToBase64String(request.Body);
        request.Reply(200, "text/plain", "");
        return;
      }
      var bytes = Convert.FromBase64String((string)attachment["Content"] ?? "");
      context.Response.ContentType = (string)attachment["ContentType"];
      context.Response.ContentLength64 = bytes.Length;
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.OutputStream.Close();
    }

    private XElement Out(JObject asset, List<Attr> selection, string href)
    {
      var id = (string)asset["id"];
      return new XElement("Asset", new XAttribute("href", href + "Data/" + id.Replace(':', '/')), new XAttribute("id", id),
        (selection ?? Attrs(Type(asset))).Select(a => a.Type == "Relation"
          ? new XElement("Relation", new XAttribute("name", a.Name), Values(asset[a.Name]).Select(t => new XElement("Asset", new XAttribute("idref", t))))
          : new XElement("Attribute", new XAttribute("name", a.Name), Values(asset[a.Name]).FirstOrDefault())));
    }

    private List<Attr> Selection(string type, Request request)
    {
      var names = (request.Query("sel") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      var attrs = Attrs(type);
      // Only plain attribute names of the type are accepted; dotted paths such as Owners.Name,
      // which VersionOne resolves, are rejected here as unknown.
      var unknown = names.FirstOrDefault(n => attrs.All(a => a.Name != n));
      if (unknown != null)
        throw new ArgumentException("Unknown attribute " + type + "." + unknown);
      return names.Length == 0 ? attrs : attrs.Where(a => names.Contains(a.Name)).ToList();
    }

    private List<Attr> Attrs(string type)
    {
      var attrs = _meta[type] as JObject;
      return attrs == null ? null : attrs.Properties().Select(p => new Attr(p)).ToList();
    }

    private JObject Find(string id)
    {
      JObject asset;
      if (!_assets.TryGetValue(id, out asset))
        throw new KeyNotFoundException("Asset not found: " + id);
      return asset;
    }

    private static string Type(JObject asset) { return ((string)asset["id"]).Split(':')[0]; }

    /// <summary>A value as the list of its texts (booleans as true/false); empty when unset.</summary>
    private static List<string> Values(JToken token)
    {
      if (token == null || token.Type == JTokenType.Null) return new List<string>();
      if (token is JArray) return token.Select(t => (string)t).ToList();
      var text = token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : (string)token;
      return text == "" ? new List<string>() : new List<string> { text };
    }

    private static void Error(Request request, int status, string message)
    {
      request.Xml(new XElement("Error", new XElement("Message", message)).ToString(), status);
    }
  }
}
