// Stand-in for VersionOne.SDK.ObjectModel: V1Instance and the assets the project uses (projects,
// defects, members, attachments), read and written through the APIClient stand-in at
// {url}/meta.v1, {url}/rest-1.v1 and {url}/attachment.img.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using VersionOne.SDK.APIClient;

namespace VersionOne.SDK.ObjectModel
{
  public class ApplicationUnavailableException : Exception
  {
    public ApplicationUnavailableException(string message, Exception innerException) : base(message, innerException) { }
  }

  public class AssetID
  {
    private readonly string _token;

    private AssetID(string token) { _token = token; }

    public static AssetID FromToken(string token) { return new AssetID(token); }

    public static implicit operator string(AssetID id) { return id == null ? null : id._token; }

    public static implicit operator AssetID(string token) { return token == null ? null : new AssetID(token); }

    public override string ToString() { return _token; }
  }

  public class V1Instance
  {
    internal readonly Services Services;
    internal readonly IAPIConnector Content;

    public V1Instance(string applicationPath, string username, string password)
    {
      ApplicationPath = applicationPath.TrimEnd('/');
      Services = new Services(new MetaModel(new V1APIConnector(ApplicationPath + "/meta.v1/")),
                              new V1APIConnector(ApplicationPath + "/rest-1.v1/", username, password));
      Content = new V1APIConnector(ApplicationPath + "/attachment.img/", username, password);
      Get = new GetMethods(this);
      Create = new CreateMethods(this);
    }

    internal string ApplicationPath { get; private set; }

    public GetMethods Get { get; private set; }

    public CreateMethods Create { get; private set; }

    /// <summary>The root projects (those with no parent).</summary>
    public ICollection<Project> Projects
    {
      get { return Query("Scope", "Parent=''", a => new Project(this, a)); }
    }

    /// <summary>
    /// Asks for the logged-in member: no VersionOne at the URL gives ApplicationUnavailableException,
    /// refused credentials the server's 401.
    /// </summary>
    public void Validate()
    {
      try
      {
        if (Query("Member", "IsSelf='true'", a => a).Count == 0)
          throw new ApplicationUnavailableException("VersionOne did not report the logged-in member", null);
      }
      catch (WebException e)
      {
        var response = e.Response as HttpWebResponse;
        if (response == null || response.StatusCode == HttpStatusCode.NotFound)
          throw new ApplicationUnavailableException("Unable to reach VersionOne at " + ApplicationPath, e);
        throw;
      }
    }

    internal List<T> Query<T>(string type, string where, Func<Asset, T> create)
    {
      var assetType = Services.Type(type);
      var query = new Query(assetType) { Where = where };
      query.Selection.Add(assetType.GetAttributeDefinition("Name"));
      return Services.Retrieve(query).Assets.Select(create).ToList();
    }
  }

  public class GetMethods
  {
    private readonly V1Instance _instance;

    internal GetMethods(V1Instance instance) { _instance = instance; }

    public Project ProjectByID(AssetID id)
    {
      return _instance.Query("Scope", "ID='" + id + "'", a => new Project(_instance, a)).FirstOrDefault();
    }

    public Member MemberByID(AssetID id)
    {
      return _instance.Query("Member", "ID='" + id + "'", a => new Member(_instance, a)).FirstOrDefault();
    }
  }

  public class CreateMethods
  {
    private readonly V1Instance _instance;

    internal CreateMethods(V1Instance instance) { _instance = instance; }

    /// <summary>Creates the attachment asset on the given asset, then uploads its content to attachment.img/{id}.</summary>
    public Attachment Attachment(string name, BaseAsset asset, string filename, Stream stream)
    {
      const string contentType = "application/octet-stream";
      var type = _instance.Services.Type("Attachment");
      var attachment = new Asset(type);
      attachment.SetAttributeValue(type.GetAttributeDefinition("Name"), name);
      attachment.SetAttributeValue(type.GetAttributeDefinition("Filename"), filename);
      attachment.SetAttributeValue(type.GetAttributeDefinition("ContentType"), contentType);
      attachment.SetAttributeValue(type.GetAttributeDefinition("Asset"), new Oid(asset.ID));
      _instance.Services.Save(attachment);
      var content = new MemoryStream();
      stream.CopyTo(content);
      _instance.Content.SendData(attachment.Oid.Key, content.ToArray(), contentType).Dispose();
      return new Attachment(_instance, attachment);
    }
  }

  public abstract class BaseAsset
  {
    internal readonly V1Instance Instance;
    internal readonly Asset Asset;

    internal BaseAsset(V1Instance instance, Asset asset)
    {
      Instance = instance;
      Asset = asset;
    }

    public AssetID ID { get { return Asset.Oid.Token; } }

    public string Name { get { return (string)Value("Name"); } }

    /// <summary>An attribute's value, read from the server the first time it is asked for.</summary>
    internal object Value(string name)
    {
      var definition = Asset.AssetType.GetAttributeDefinition(name);
      var attribute = Asset.GetAttribute(definition);
      if (attribute == null)
      {
        var query = new Query(Asset.Oid, Asset.AssetType);
        query.Selection.Add(definition);
        var fetched = Instance.Services.Retrieve(query).Assets.Single().GetAttribute(definition);
        attribute = Asset.Load(definition);
        attribute.ValueList.AddRange(fetched == null ? Enumerable.Empty<object>() : fetched.Values);
      }
      return attribute.Value;
    }
  }

  public class Project : BaseAsset
  {
    internal Project(V1Instance instance, Asset asset) : base(instance, asset) { }

    public bool IsClosed { get { return (string)Value("IsClosed") == "true"; } }

    public ICollection<Project> GetChildProjects()
    {
      return Instance.Query("Scope", "Parent='" + ID + "'", a => new Project(Instance, a));
    }

    /// <summary>Creates a defect in this project; a relation attribute takes its value as an asset token.</summary>
    public Defect CreateDefect(string name, IDictionary<string, object> attributes)
    {
      var type = Instance.Services.Type("Defect");
      var defect = new Asset(type);
      defect.SetAttributeValue(type.GetAttributeDefinition("Name"), name);
      defect.SetAttributeValue(type.GetAttributeDefinition("Scope"), new Oid(ID));
      foreach (var attribute in attributes)
      {
        var definition = type.GetAttributeDefinition(attribute.Key);
        if (definition.AttributeType != "Relation")
          defect.SetAttributeValue(definition, attribute.Value);
        else if (definition.IsMultiValue)
          defect.AddAttributeValue(definition, new Oid(attribute.Value.ToString()));
        else
          defect.SetAttributeValue(definition, new Oid(attribute.Value.ToString()));
      }
      Instance.Services.Save(defect);
      return new Defect(Instance, defect);
    }
  }

  public class Defect : BaseAsset
  {
    private readonly List<string> _savedOwners = new List<string>();

    internal Defect(V1Instance instance, Asset asset) : base(instance, asset)
    {
      // Owners starts empty for every defect in this stub, so it never holds owners already on the
      // server, and Save sends only those added since the last save. In the VersionOne SDK, Owners
      // is the defect's relation collection and holds its current owners.
      Owners = new List<Member>();
    }

    public ICollection<Member> Owners { get; private set; }

    /// <summary>The number VersionOne gives the defect, e.g. D-01001.</summary>
    public string DisplayID { get { return (string)Value("Number"); } }

    public string URL { get { return Instance.ApplicationPath + "/assetdetail.v1?oid=" + ID; } }

    /// <summary>Sends the owners added since the last save.</summary>
    public void Save()
    {
      var owners = Asset.AssetType.GetAttributeDefinition("Owners");
      foreach (var owner in Owners.Where(o => !_savedOwners.Contains(o.ID)))
        Asset.AddAttributeValue(owners, new Oid(owner.ID));
      Instance.Services.Save(Asset);
      _savedOwners.Clear();
      _savedOwners.AddRange(Owners.Select(o => (string)o.ID));
    }
  }

  public class Member : BaseAsset
  {
    internal Member(V1Instance instance, Asset asset) : base(instance, asset) { }
  }

  public class Attachment : BaseAsset
  {
    internal Attachment(V1Instance instance, Asset asset) : base(instance, asset) { }
  }
}
