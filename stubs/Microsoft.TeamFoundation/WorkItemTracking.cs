// Stand-in for the Team Foundation work item tracking client (Microsoft.TeamFoundation.WorkItemTracking.Client):
// projects, work item types and field definitions read from the tracker stand-in, and work items
// saved there with their attachments; the server assigns ids and checks the fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
  /// <summary>
  /// Building a WorkItemStore fetches the whole tree of projects, types and field definitions in
  /// one call. Every later call goes to the same collection's server under its id. A new work item
  /// starts with one field per definition, holding that definition's default. Validation and saving
  /// both send fields as invariant-culture strings, with null kept as null, and saving also reads
  /// each attachment from disk and sends it base64-encoded.
  /// </summary>
  public enum FieldType { String, Integer, DateTime, PlainText, Html, TreePath, History, Double, Guid, Boolean }

  public enum FieldStatus { Valid, InvalidEmpty, InvalidListValue, InvalidFormat, InvalidTooLong, InvalidCharacters, InvalidDate, InvalidType, InvalidPath }

  /// <summary>A work item was saved with invalid fields.</summary>
  public class ValidationException : TeamFoundationServerException
  {
    public ValidationException(string message) : base(message) { }
  }

  public class WorkItemStore
  {
    internal readonly TfsTeamProjectCollection Collection;

    /// <summary>Reads the collection's projects, their work item types and field definitions.</summary>
    public WorkItemStore(TfsTeamProjectCollection collection)
    {
      Collection = collection;
      Projects = new ProjectCollection(Call("GET", "projects").Select(p => new Project(this, p)).ToList());
    }

    public ProjectCollection Projects { get; }

    internal JToken Call(string method, string path, JToken body = null)
    {
      return Collection.Server.Call(method, Collection.Id + "/" + path, body);
    }
  }

  public class ProjectCollection : ReadOnlyCollection<Project>
  {
    internal ProjectCollection(IList<Project> projects) : base(projects) { }

    /// <summary>
    /// An unknown name throws InvalidOperationException here, whereas the Team Foundation client
    /// throws DeniedOrNotExistException.
    /// </summary>
    public Project this[string name] { get { return this.First(p => p.Name == name); } }
  }

  public class Project
  {
    internal readonly WorkItemStore Store;
    internal readonly string Id;

    internal Project(WorkItemStore store, JToken project)
    {
      Store = store;
      Id = (string)project["id"];
      Name = (string)project["name"];
      Uri = new Uri((string)project["uri"]);
      WorkItemTypes = new WorkItemTypeCollection(project["types"].Select(t => new WorkItemType(this, t)).ToList());
    }

    public string Name { get; }
    public Uri Uri { get; }
    public WorkItemTypeCollection WorkItemTypes { get; }
  }

  public class WorkItemTypeCollection : ReadOnlyCollection<WorkItemType>
  {
    internal WorkItemTypeCollection(IList<WorkItemType> types) : base(types) { }
  }

  public class WorkItemType
  {
    internal readonly Project Project;

    internal WorkItemType(Project project, JToken type)
    {
      Project = project;
      Name = (string)type["name"];
      FieldDefinitions = new FieldDefinitionCollection(type["fields"].Select(f => new FieldDefinition(f)).ToList());
    }

    public string Name { get; }
    public FieldDefinitionCollection FieldDefinitions { get; }

    public WorkItem NewWorkItem() { return new WorkItem(this); }
  }

  public class FieldDefinitionCollection : ReadOnlyCollection<FieldDefinition>
  {
    internal FieldDefinitionCollection(IList<FieldDefinition> definitions) : base(definitions) { }
  }

  public class FieldDefinition
  {
    internal readonly string Default;

    internal FieldDefinition(JToken field)
    {
      Name = (string)field["name"];
      FieldType = (FieldType)Enum.Parse(typeof(FieldType), (string)field["type"]);
      Default = (string)field["default"];
      AllowedValues = new AllowedValuesCollection((field["allowedValues"] ?? new JArray()).Select(v => (string)v).ToList());
    }

    public string Name { get; }
    public FieldType FieldType { get; }
    public AllowedValuesCollection AllowedValues { get; }
  }

  public class AllowedValuesCollection : ReadOnlyCollection<string>
  {
    internal AllowedValuesCollection(IList<string> values) : base(values) { }
  }

  public class Field
  {
    internal Field(FieldDefinition definition)
    {
      Name = definition.Name;
      Value = definition.Default;
    }

    public string Name { get; }
    public object Value { get; set; }
    public FieldStatus Status { get; internal set; }
  }

  public class FieldCollection : ReadOnlyCollection<Field>
  {
    internal FieldCollection(IList<Field> fields) : base(fields) { }

    public bool Contains(string name) { return this.Any(f => f.Name == name); }

    public Field this[string name] { get { return this.First(f => f.Name == name); } }
  }

  /// <summary>A file to upload with the work item when it is saved.</summary>
  public class Attachment
  {
    internal readonly string Path;

    public Attachment(string path) { Path = path; }
  }

  public class AttachmentCollection : Collection<Attachment>
  {
    public new int Add(Attachment attachment)
    {
      base.Add(attachment);
      return Count - 1;
    }
  }

  public class WorkItem
  {
    private readonly WorkItemType _type;

    internal WorkItem(WorkItemType type)
    {
      _type = type;
      Fields = new FieldCollection(type.FieldDefinitions.Select(d => new Field(d)).ToList());
    }

    public int Id { get; private set; }
    public FieldCollection Fields { get; }
    public AttachmentCollection Attachments { get; } = new AttachmentCollection();

    /// <summary>Sends the item with its attachments; the server checks the fields and assigns the id.</summary>
    public void Save()
    {
      var item = ToJson();
      item["attachments"] = new JArray(Attachments.Select(a => new JObject {
        ["name"] = System.IO.Path.GetFileName(a.Path), ["content"] = Convert.ToBase64String(File.ReadAllBytes(a.Path)) }));
      Id = (int)_type.Project.Store.Call("POST", "workitems", item)["id"];
    }

    /// <summary>Asks the server to check the fields; sets each field's status and returns the invalid ones.</summary>
    public ArrayList Validate()
    {
      var invalid = _type.Project.Store.Call("POST", "workitems/validate", ToJson())["invalid"];
      foreach (var field in Fields)
      {
        var found = invalid.FirstOrDefault(i => (string)i["field"] == field.Name);
        field.Status = found == null ? FieldStatus.Valid : (FieldStatus)Enum.Parse(typeof(FieldStatus), (string)found["status"]);
      }
      return new ArrayList(Fields.Where(f => f.Status != FieldStatus.Valid).ToList());
    }

    private JObject ToJson()
    {
      var fields = new JObject();
      foreach (var field in Fields)
        fields[field.Name] = field.Value == null ? null : Convert.ToString(field.Value, CultureInfo.InvariantCulture);
      return new JObject { ["project"] = _type.Project.Id, ["type"] = _type.Name, ["fields"] = fields };
    }
  }
}
