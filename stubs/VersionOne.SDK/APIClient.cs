// Stand-in for VersionOne.SDK.APIClient: the XML-over-HTTP client of a VersionOne instance. The meta
// connector reads asset types ({url}/meta.v1/{Type}); the data connector queries and saves assets
// ({data url}/Data/{Type}[/{id}]?sel=...&where=...) with basic authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace VersionOne.SDK.APIClient
{
  public interface IAPIConnector
  {
    Stream GetData(string path);
    Stream SendData(string path, byte[] data, string contentType);
  }

  public class V1APIConnector : IAPIConnector
  {
    private readonly string _url;
    private readonly string _authorization;

    public V1APIConnector(string urlPrefix, string userName = null, string password = null)
    {
      _url = urlPrefix.TrimEnd('/') + "/";
      if (userName != null)
        _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
    }

    public Stream GetData(string path) { return Send("GET", path, null, null); }

    public Stream SendData(string path, byte[] data, string contentType) { return Send("POST", path, data, contentType); }

    private Stream Send(string method, string path, byte[] data, string contentType)
    {
      var request = (HttpWebRequest)WebRequest.Create(_url + path);
      request.Method = method;
      if (_authorization != null)
        request.Headers[HttpRequestHeader.Authorization] = _authorization;
      if (data != null)
      {
        request.ContentType = contentType;
        using (var body = request.GetRequestStream())
          body.Write(data, 0, data.Length);
      }
      var buffer = new MemoryStream();
      using (var response = request.GetResponse())
      using (var stream = response.GetResponseStream())
        stream.CopyTo(buffer);
      buffer.Position = 0;
      return buffer;
    }

    internal static XmlDocument Xml(Stream stream)
    {
      var document = new XmlDocument { XmlResolver = null };
      using (stream)
        document.Load(stream);
      return document;
    }
  }

  public interface IAttributeDefinition
  {
    string Name { get; }
    string Token { get; }
    /// <summary>Text, LongText, Numeric, Boolean, Date or Relation.</summary>
    string AttributeType { get; }
    bool IsMultiValue { get; }
    IAssetType AssetType { get; }
  }

  public interface IAssetType
  {
    string Token { get; }
    IAttributeDefinition GetAttributeDefinition(string name);
  }

  public interface IMetaModel
  {
    IAssetType GetAssetType(string token);
  }

  public class MetaModel : IMetaModel
  {
    private readonly IAPIConnector _connector;
    private readonly Dictionary<string, IAssetType> _types = new Dictionary<string, IAssetType>();

    public MetaModel(IAPIConnector connector) { _connector = connector; }

    /// <summary>Reads the type's definition once from meta.v1; an unknown type fails with the server's 404.</summary>
    public IAssetType GetAssetType(string token)
    {
      lock (_types)
      {
        IAssetType type;
        if (!_types.TryGetValue(token, out type))
        {
          var root = V1APIConnector.Xml(_connector.GetData(Uri.EscapeDataString(token))).DocumentElement;
          var assetType = new AssetType(root.GetAttribute("token"));
          foreach (XmlElement attribute in root.SelectNodes("Attribute"))
            assetType.Attributes[attribute.GetAttribute("name")] = new AttributeDefinition(assetType, attribute);
          _types[token] = type = assetType;
        }
        return type;
      }
    }

    private class AssetType : IAssetType
    {
      internal readonly Dictionary<string, IAttributeDefinition> Attributes = new Dictionary<string, IAttributeDefinition>();

      public AssetType(string token) { Token = token; }

      public string Token { get; private set; }

      public IAttributeDefinition GetAttributeDefinition(string name)
      {
        IAttributeDefinition definition;
        // An unknown attribute name throws ArgumentException in this stub, whereas the VersionOne
        // SDK throws its own MetaException for an unknown AttributeDefinition.
        if (!Attributes.TryGetValue(name, out definition))
          throw new ArgumentException("Unknown AttributeDefinition: " + Token + "." + name);
        return definition;
      }
    }

    private class AttributeDefinition : IAttributeDefinition
    {
      public AttributeDefinition(IAssetType assetType, XmlElement element)
      {
        AssetType = assetType;
        Name = element.GetAttribute("name");
        Token = element.GetAttribute("token");
        AttributeType = element.GetAttribute("attributetype");
        IsMultiValue = element.GetAttribute("ismultivalue") == "True";
      }

      public string Name { get; private set; }
      public string Token { get; private set; }
      public string AttributeType { get; private set; }
      public bool IsMultiValue { get; private set; }
      public IAssetType AssetType { get; private set; }
    }
  }

  public class Oid
  {
    internal Oid(string token) { Token = token; }

    public string Token { get; private set; }

    /// <summary>The number after the type, as the Data/{Type}/{id} path takes it.</summary>
    internal string Key { get { return Token.Split(':')[1]; } }

    public override string ToString() { return Token; }
  }

  public class Attribute
  {
    internal readonly List<object> ValueList = new List<object>();

    internal Attribute(IAttributeDefinition definition) { Definition = definition; }

    public IAttributeDefinition Definition { get; private set; }

    public object Value { get { return ValueList.FirstOrDefault(); } }

    public IEnumerable<object> Values { get { return ValueList; } }
  }

  public class Asset
  {
    private readonly Dictionary<string, Attribute> _attributes = new Dictionary<string, Attribute>();
    /// <summary>What Save sends: each change as (definition, act, value).</summary>
    internal readonly List<Tuple<IAttributeDefinition, string, object>> Changes = new List<Tuple<IAttributeDefinition, string, object>>();

    internal Asset(IAssetType assetType, Oid oid = null)
    {
      AssetType = assetType;
      Oid = oid;
    }

    public IAssetType AssetType { get; private set; }

    public Oid Oid { get; internal set; }

    public Attribute GetAttribute(IAttributeDefinition definition)
    {
      Attribute attribute;
      return _attributes.TryGetValue(definition.Name, out attribute) ? attribute : null;
    }

    internal Attribute Load(IAttributeDefinition definition)
    {
      Attribute attribute;
      if (!_attributes.TryGetValue(definition.Name, out attribute))
        _attributes[definition.Name] = attribute = new Attribute(definition);
      return attribute;
    }

    internal void SetAttributeValue(IAttributeDefinition definition, object value)
    {
      var attribute = Load(definition);
      attribute.ValueList.Clear();
      attribute.ValueList.Add(value);
      Changes.Add(Tuple.Create(definition, "set", value));
    }

    internal void AddAttributeValue(IAttributeDefinition definition, Oid value)
    {
      Load(definition).ValueList.Add(value);
      Changes.Add(Tuple.Create(definition, "add", (object)value));
    }
  }

  public class Query
  {
    public Query(IAssetType assetType)
    {
      AssetType = assetType;
      Selection = new List<IAttributeDefinition>();
    }

    internal Query(Oid oid, IAssetType assetType) : this(assetType) { Oid = oid; }

    public IAssetType AssetType { get; private set; }

    public List<IAttributeDefinition> Selection { get; private set; }

    internal Oid Oid { get; private set; }

    /// <summary>The where clause as VersionOne writes it, e.g. Parent='Scope:0'.</summary>
    internal string Where { get; set; }
  }

  public class QueryResult
  {
    internal QueryResult(List<Asset> assets) { Assets = assets; }

    public List<Asset> Assets { get; private set; }
  }

  public interface IServices
  {
    QueryResult Retrieve(Query query);
  }

  public class Services : IServices
  {
    private readonly IMetaModel _meta;
    private readonly IAPIConnector _connector;

    public Services(IMetaModel metaModel, IAPIConnector connector)
    {
      _meta = metaModel;
      _connector = connector;
    }

    public QueryResult Retrieve(Query query)
    {
      var path = "Data/" + query.AssetType.Token + (query.Oid == null ? "" : "/" + query.Oid.Key)
                 + "?sel=" + Uri.EscapeDataString(string.Join(",", query.Selection.Select(a => a.Name)))
                 + (query.Where == null ? "" : "&where=" + Uri.EscapeDataString(query.Where));
      var root = V1APIConnector.Xml(_connector.GetData(path)).DocumentElement;
      var assets = new List<Asset>();
      foreach (XmlElement element in root.LocalName == "Asset" ? new[] { root } : root.SelectNodes("Asset").Cast<XmlElement>().ToArray())
        assets.Add(Read(element, query.AssetType));
      return new QueryResult(assets);
    }

    /// <summary>Posts the asset's changes (a new asset to Data/{Type}, an existing one to Data/{Type}/{id}) and takes the id the server gives.</summary>
    internal void Save(Asset asset)
    {
      var xml = new StringBuilder();
      using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
      {
        writer.WriteStartElement("Asset");
        foreach (var change in asset.Changes)
        {
          var relation = change.Item1.AttributeType == "Relation";
          writer.WriteStartElement(relation ? "Relation" : "Attribute");
          writer.WriteAttributeString("name", change.Item1.Name);
          if (!relation || !change.Item1.IsMultiValue)
            writer.WriteAttributeString("act", "set");
          if (relation)
          {
            writer.WriteStartElement("Asset");
            writer.WriteAttributeString("idref", ((Oid)change.Item3).Token);
            if (change.Item1.IsMultiValue)
              writer.WriteAttributeString("act", change.Item2);
            writer.WriteEndElement();
          }
          else
            writer.WriteString(Convert.ToString(change.Item3, System.Globalization.CultureInfo.InvariantCulture));
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      var path = "Data/" + asset.AssetType.Token + (asset.Oid == null ? "" : "/" + asset.Oid.Key);
      var saved = V1APIConnector.Xml(_connector.SendData(path, Encoding.UTF8.GetBytes(xml.ToString()), "text/xml")).DocumentElement;
      asset.Oid = new Oid(saved.GetAttribute("id"));
      asset.Changes.Clear();
    }

    internal IAssetType Type(string token) { return _meta.GetAssetType(token); }

    internal IAPIConnector Connector { get { return _connector; } }

    private Asset Read(XmlElement element, IAssetType type)
    {
      var asset = new Asset(type, new Oid(element.GetAttribute("id")));
      foreach (XmlElement value in element.SelectNodes("Attribute|Relation"))
      {
        var attribute = asset.Load(type.GetAttributeDefinition(value.GetAttribute("name")));
        if (value.LocalName == "Attribute")
          attribute.ValueList.Add(value.InnerText);
        else
          foreach (XmlElement related in value.SelectNodes("Asset"))
            attribute.ValueList.Add(new Oid(related.GetAttribute("idref")));
      }
      return asset;
    }
  }
}
