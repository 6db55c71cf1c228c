/*
 * Tests drive the Rally adapter and its settings store against a local tracker server: login,
 * loading workspaces and project detail, publishing a defect with fields and attachments, listing
 * requirements and test cases, and migrating stored settings. xUnit builds a new instance of the
 * class for each test, so each test gets its own server, which Dispose stops afterwards. Each test
 * makes fresh adapters from settings that point at that server's base URL. Publishing needs the
 * workspace list and the project detail loaded first, because the project's fields, users and tags
 * come from GetProjectDetail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Rally.RestApi;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Rally;
using solreVan.Publishing.Rally.Models;
using Xunit;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;

namespace Brarozo.Tests
{
  /// <summary>The Rally plug-in's adapter, called as its dialogs call it, against the tracker stand-in.</summary>
  public class RallyTests : IDisposable
  {
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();

    public void Dispose() { _server.Dispose(); }

    private PublisherSettings Settings(string password = "secret", string url = null)
    {
      // A trailing slash is added to the base URL; passing url lets a test aim at a server that is
      // no longer running.
      return new PublisherSettings { Url = (url ?? _server.BaseUrl) + "/", UserName = "jdoe@example.com", Password = password };
    }

    private RallyServiceAdapter Adapter() { return new RallyServiceAdapter(Settings()); }

    [Fact]
    public void LoginAcceptsGoodCredentialsAndRefusesBadOnes()
    {
      // Good credentials pass by not throwing.
      Adapter().Login();
      Assert.Equal("Invalid username or password", Assert.Throws<PublishingException>(() => new RallyServiceAdapter(Settings("wrong")).Login()).Message);
      // The server is started and disposed at once, so its base URL is left with no running
      // server, and logging in there must fail with a connection message.
      var closed = TrackerServer.Server.Start();
      closed.Dispose();
      Assert.Equal("Could not connect to the remote server", Assert.Throws<PublishingException>(() => new RallyServiceAdapter(Settings(url: closed.BaseUrl)).Login()).Message);
    }

    [Fact]
    public void LoadsWorkspacesWithSortedProjectsThenOneProjectsDetail()
    {
      var workspaces = Adapter().GetWorkspaces();
      Assert.Equal(new[] { "Alpha Workspace", "Beta Workspace" }, workspaces.Select(w => w.Name));
      // The calls go to a web-service version that exists (1.x, whose objects hold their collections).
      Assert.StartsWith(_server.BaseUrl + "/slm/webservice/1.43/workspace/", workspaces[0].Ref);
      Assert.Equal(new[] { "Desktop App", "Mobile App" }, workspaces[0].Projects.Select(p => p.Name));

      // Index 1 is the second of the sorted projects, "Mobile App", whose ID is 11.
      var detail = Adapter().GetProjectDetail(workspaces[0].Ref, workspaces[0].Projects[1].Ref);

      Assert.Equal((11L, "Mobile App"), (detail.ID, detail.Name));
      Assert.Equal(new[] { "Sprint 1", "Sprint 2" }, detail.Iterations.Select(i => i.Name));
      Assert.Equal(new[] { "1.0" }, detail.Releases.Select(r => r.Name));
      Assert.Equal(new[] { "John Doe", "Anna Smith" }, detail.Users.Select(u => u.Name));
      // Archived tags and those of other workspaces are left out.
      Assert.Equal(new[] { "ui" }, detail.Tags.Select(t => t.Name));
      // Read-only, hidden and system fields are not offered.
      Assert.Equal(new[] { "Severity", "State", "Owner", "Iteration", "Release", "Requirement", "TestCase", "Tags", "Blocked", "TargetDate", "c_FoundIn" },
        detail.Fields.Select(f => f.FieldName));
      // ToDictionary throws on a repeated key, so this line also checks that field names are
      // distinct.
      var fields = detail.Fields.ToDictionary(f => f.FieldName);
      // The accepted values begin with an empty entry, followed by the tracker's values.
      Assert.Equal(new[] { "", "Critical", "Major", "Minor" }, fields["Severity"].AcceptedValues.Select(v => v.Name));
      Assert.Equal((FieldType.Chooser, "User Story", FieldType.List, FieldType.Date, FieldType.Boolean),
        (fields["Requirement"].Type, fields["Requirement"].DisplayName, fields["Tags"].Type, fields["TargetDate"].Type, fields["Blocked"].Type));
      // Custom fields and those hidden on submission start hidden.
      Assert.Equal(new[] { "Severity", "State", "Owner" }, detail.Fields.Where(f => f.IsShowed).Select(f => f.FieldName));
    }

    [Fact]
    public void PublishCreatesDefectWithFieldsAndAttachmentAndReturnsFormattedId()
    {
      var adapter = Adapter();
      var workspace = adapter.GetWorkspaces()[0];
      var project = adapter.GetProjectDetail(workspace.Ref, workspace.Projects[1].Ref);
      var fields = project.Fields.ToDictionary(f => f.FieldName);
      // Severity and Owner are shown by default; Requirement and Tags are shown below so they are
      // sent too.
      fields["Severity"].Value = "Major";
      fields["Owner"].Value = project.Users[1].Ref;
      fields["Requirement"].Value = adapter.GetRequirements(workspace.Ref, project.Ref)[0];
      fields["Tags"].Value = project.Tags[0].Ref;
      fields["Requirement"].IsShowed = fields["Tags"].IsShowed = true;
      // TestCase gets a value but stays hidden, and the defect read back has TestCase null, so
      // hidden fields are not sent.
      fields["TestCase"].Value = new RefValue { Ref = "not shown" };
      // A folder named by a fresh GUID keeps the files apart from other runs.
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
      File.WriteAllText(Path.Combine(folder, "steps.txt"), "1. Save");
      File.WriteAllText(Path.Combine(folder, "log.txt"), "big log");
      // steps.txt is uploaded, while log.txt is attached as a link, so the defect later has one
      // attachment and a reference to the log's location in its description.
      var attachments = new List<Attachment> { new Attachment(Path.Combine(folder, "steps.txt")), new Attachment(Path.Combine(folder, "log.txt")) { AttachAsLink = true } };
      // The quotes test the escaping of the title; the heading marker becomes "* " and the newline
      // marker "<br/>".
      var record = new PublishingRecord { Title = "Crash on \"save\"", Summary = Markers.Heading1 + "Steps" + Markers.NewLine + "Press save" };

      var result = adapter.Publish(record, workspace.Ref, project, attachments);

      // The first defect on a fresh server is numbered DE1.
      Assert.Equal("DE1", result.RecordId);
      // A separate REST client on version 1.43 reads the defect back without using the adapter.
      var api = new RallyRestApi("jdoe@example.com", "secret", _server.BaseUrl, "1.43", null);
      dynamic defect = api.Query(new Request("Defect") { Query = new Query("FormattedID", Query.Operator.Equals, "DE1") }).Results.Single();
      Assert.Equal("Crash on \"save\"", defect["Name"]);
      // After the converted summary comes a blank line, then the list of linked files, each
      // starting with "* ".
      Assert.StartsWith("* Steps<br/>Press save<br/><br/>* ", (string)defect["Description"]);
      Assert.Contains(" + " + attachments[1].Location, (string)defect["Description"]);
      // SubmittedBy is filled although no field set it.
      Assert.Equal(new object[] { "Major", "Anna Smith", "US1", "ui", "John Doe", null },
        new object[] { defect["Severity"], defect["Owner"]["_refObjectName"], defect["Requirement"]["FormattedID"], defect["Tags"][0]["Name"], defect["SubmittedBy"]["_refObjectName"], defect["TestCase"] });
      Assert.Equal(1, defect["Attachments"].Count);
      dynamic attachment = api.GetByReference(defect["Attachments"][0]["_ref"]);
      // Size 7 is the UTF-8 byte count of "1. Save", which is seven ASCII characters.
      Assert.Equal(new object[] { "steps.txt", "application/octet-stream", 7L }, new object[] { attachment["Name"], attachment["ContentType"], attachment["Size"] });
      // The content is a separate object, fetched by its reference and decoded from Base64.
      Assert.Equal("1. Save", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(api.GetByReference(attachment["Content"]["_ref"])["Content"])));

      // A refused attachment is reported, not dropped (here its workspace is gone).
      Assert.Contains("could not resolve reference", Assert.Throws<PublishingException>(() => adapter.Publish(record, workspace.Ref.Replace("workspace/2", "workspace/99"), project, attachments)).Message);

      // A refused create reports the tracker's errors.
      fields["Severity"].Value = "Huge";
      // With no attachments, this error can only come from the create itself.
      Assert.Contains("not an allowed value for Severity", Assert.Throws<PublishingException>(() => adapter.Publish(record, workspace.Ref, project, new List<Attachment>())).Message);
    }

    [Fact]
    public void ListsRequirementsAndTestCasesAndFindsATestCasesRequirement()
    {
      var adapter = Adapter();
      var workspace = adapter.GetWorkspaces()[0];
      var project = workspace.Projects[1];

      // Both lists are for "Mobile App", the second project.
      var requirements = adapter.GetRequirements(workspace.Ref, project.Ref);
      var testCases = adapter.GetTestCases(workspace.Ref, project.Ref);

      Assert.Equal(new[] { "US1 : Login screen", "US2 : Search" }, requirements.Select(r => r.ToString()));
      Assert.Equal(new[] { "TC1 : Login works", "TC2 : Search is fast" }, testCases.Select(t => t.ToString()));
      // A project with no requirements gives an empty list rather than null.
      Assert.Empty(adapter.GetRequirements(workspace.Ref, workspace.Projects[0].Ref));
      // Passing a requirement reference narrows the test cases to those of US1, which is only TC1.
      Assert.Equal(new[] { "TC1" }, adapter.GetTestCases(workspace.Ref, project.Ref, requirements[0].Ref).Select(t => t.ID));
      Assert.Equal(requirements[0].Ref, adapter.GetRequirementOfTestCase(testCases[0].Ref).Ref);
      // A test case with no requirement gives null.
      Assert.Null(adapter.GetRequirementOfTestCase(testCases[1].Ref));
    }

    [Fact]
    public void MigratesOldProjectSettingsAndSavesFieldDefaultsPerProject()
    {
      // The old stored XML puts the model elements in this namespace; migration has to read them
      // from it.
      const string m = "Brarozo.Trackers.Rally.Models";
      var stored = new Dictionary<string, string>
      {
        { "RallyProjects", "<ArrayOfKeyValueOflongProject xmlns=\"urn:a\" xmlns:m=\"" + m + "\"><KeyValueOflongProject><Key>11</Key><Value><m:Ref>r11</m:Ref><m:Name>Mobile App</m:Name><m:Fields>"
          + "<m:Field><m:DateFormat /><m:DisplayName>Severity</m:DisplayName><m:FieldName>Severity</m:FieldName><m:IsCustom>false</m:IsCustom><m:IsRequired>false</m:IsRequired>"
          + "<m:IsShowed>false</m:IsShowed><m:MaxLength>0</m:MaxLength><m:Type>DropDownList</m:Type><m:Value>Major</m:Value></m:Field></m:Fields></Value></KeyValueOflongProject></ArrayOfKeyValueOflongProject>" }
      };
      // Both RallySetting instances work on the same dictionary, so the second one sees what the
      // first one wrote.
      var setting = new RallySetting(stored);
      // Migration rewrites the old "RallyProjects" entry into the per-project form that GetFields
      // reads.
      setting.MigrateSetting();
      // Project 12 is read before any fields are saved for it, and the save that follows must
      // still work.
      setting.GetFields(12);
      setting.SaveFieldSettings(new Project { ID = 12, Ref = "r12", Name = "Desktop App", Fields = new Collection<Field> { new Field { FieldName = "c_FoundIn", Value = "QA", IsShowed = true } } });

      var settings = new RallySetting(stored);
      // The migrated field keeps its value "Major" and its hidden state.
      Assert.Equal(("Severity", "Major", false), settings.GetFields(11).Select(f => (f.FieldName, (string)f.Value, f.IsShowed)).Single());
      Assert.Equal(("c_FoundIn", "QA", true), settings.GetFields(12).Select(f => (f.FieldName, (string)f.Value, f.IsShowed)).Single());
      // A project with nothing saved gives null, not an empty list.
      Assert.Null(settings.GetFields(13));
    }
  }
}
