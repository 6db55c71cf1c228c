/*
 * Exercises JiraAgent against the server's /jira routes: sign-in, listing projects, loading one
 * project's issue types with their fields and choices, publishing an issue with attachments,
 * looking up a custom field's ID, and saving field settings through ProjectDataAdapter. LoggedIn
 * calls Login before it returns the agent, so every other call runs on a signed-in agent. Demo
 * loads project DEMO with the given dictionary as the adapter's store. A new empty dictionary
 * means nothing is saved, while passing the same one lets a later load see what an earlier adapter
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Jira;
using solreVan.Publishing.Jira.Models;
using Xunit;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;

namespace Brarozo.Tests
{
  /// <summary>The Jira plug-in's agent (JiraAgent) and settings store, called as JiraPublisher and its dialogs call them, against the tracker stand-in's SOAP service.</summary>
  public class JiraTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for every test, so each test starts its own server, and Dispose
    /// stops it.
    /// </summary>
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();

    public void Dispose() { _server.Dispose(); }

    private JiraAgent LoggedIn(string password = "secret")
    {
      // Only the password differs between callers, and because Login runs here, a bad password
      // throws from this helper.
      var agent = new JiraAgent(new PublisherSettings { Url = _server.BaseUrl + "/jira", UserName = "reporter", Password = password, TimeoutInMillis = 20000 });
      agent.Login();
      return agent;
    }

    private static Project Demo(JiraAgent agent, Dictionary<string, string> store)
    {
      // The adapter wraps the dictionary it is given, so saved settings in it shape the fields
      // that load.
      return agent.LoadProjectDetails("10000", "DEMO", "Demonstration", new ProjectDataAdapter(store));
    }

    [Fact]
    public void VerifyLogsInWithGoodCredentialsAndRefusesBadOnes()
    {
      // JiraPublisher.Verify is new JiraAgent(settings).Login().
      LoggedIn();
      // The refusal surfaces from Login as a PublishingException.
      var error = Assert.Throws<PublishingException>(() => LoggedIn("wrong"));
      Assert.Contains("Invalid username or password", error.Message);
    }

    [Fact]
    public void ListsProjectsThenLoadsOneProjectsTypesChoicesAndDefaultFields()
    {
      var agent = LoggedIn();

      var projects = agent.LoadProjects();
      // The project's first issue type; with an empty store its fields come from the built-in set.
      var bug = Demo(agent, new Dictionary<string, string>()).IssueTypes.First();

      Assert.Equal(new[] { "DEMO", "WEB" }, projects.Select(p => p.ProjectKey));
      Assert.Equal("Bug", bug.Name);
      // Four priorities, from which the publish and round-trip tests below pick entries by index.
      Assert.Equal(4, bug.Priorities.Count);
      // With nothing saved, each issue type gets the seven built-in fields, their choices taken from the project.
      Assert.Equal(new[] { "priority", "duedate", "components", "versions", "fixVersions", "assignee", "environment" }, bug.Fields.Select(f => f.FieldId));
      Assert.Equal(new[] { "Client", "Server" }, bug.Fields.Single(f => f.FieldId == "components").AcceptedValues.Select(v => v.Name));
      Assert.Equal(new[] { "1.0", "1.1" }, bug.Fields.Single(f => f.FieldId == "fixVersions").AcceptedValues.Select(v => v.Name));
    }

    [Fact]
    public void PublishCreatesTheIssueInWikiMarkupAndUploadsFilesButNotLinks()
    {
      var agent = LoggedIn();
      var project = Demo(agent, new Dictionary<string, string>());
      var bug = project.IssueTypes.First();
      var fields = bug.Fields.ToList();
      // fields[0] is priority, so this picks the second priority, which the server stores with id
      // 2.
      fields[0].Value = bug.Priorities[1];
      // ToList made a new list, so this custom field joins only the fields sent with the issue,
      // and bug.Fields is left as loaded.
      fields.Add(new Field { FieldId = "customfield_10100", FieldName = "Found In Build", Type = FieldType.Text, IsCustomField = true, IsShowed = true, Value = "build 7" });
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
      File.WriteAllBytes(Path.Combine(folder, "shot.png"), new byte[] { 1, 2, 3, 4, 5 });
      File.WriteAllText(Path.Combine(folder, "log.txt"), "big log");
      // log.txt exists on disk but is marked AttachAsLink, so it is expected not to be uploaded.
      var attachments = new List<Attachment> { new Attachment(Path.Combine(folder, "shot.png")), new Attachment(Path.Combine(folder, "log.txt")) { AttachAsLink = true } };

      var result = agent.Publish(new PublishingRecord { Title = "Crash on save", Description = Markers.Heading1 + "Steps", TraceSteps = "1. Save" }, project, bug, fields, attachments);
      // The issue is read back by its RecordId through the server's REST route, apart from the
      // agent.
      var issue = JObject.Parse(new WebClient().DownloadString(_server.BaseUrl + "/jira/rest/api/2/issue/" + result.RecordId))["fields"];

      // The first issue created in DEMO gets the key DEMO-1, and its URL is that key's browse page
      // under /jira.
      Assert.Equal(("DEMO-1", _server.BaseUrl + "/jira/browse/DEMO-1"), (result.RecordId, result.RecordUrl));
      Assert.Equal("Crash on save", (string)issue["summary"]);
      // The heading marker is published as the h3. prefix of wiki markup.
      Assert.StartsWith("h3. Steps", (string)issue["description"]);
      Assert.Equal("2", (string)issue["priority"]["id"]);
      Assert.Equal(new[] { "shot.png:5" }, issue["attachment"].Select(a => a["filename"] + ":" + a["size"]));
    }

    [Fact]
    public void CustomFieldIdIsFoundByNameAndAnUnknownNameIsRefused()
    {
      var agent = LoggedIn();

      // The lookup by name ignores case, since "found in build" matches the field named Found In
      // Build.
      Assert.Equal("customfield_10100", agent.GetFieldIdByName("found in build", "DEMO", "1"));
      // An unknown name gives an empty string, not an exception.
      Assert.Equal("", agent.GetFieldIdByName("Severity", "DEMO", "1"));
    }

    [Fact]
    public void SavedFieldSettingsRoundTripAndFeedTheNextLoad()
    {
      var store = new Dictionary<string, string>();
      var agent = LoggedIn();
      var project = Demo(agent, store);
      var bug = project.IssueTypes.First();
      // Priorities[2] is the third priority, which comes back below with ID 3.
      bug.Fields[0].Value = bug.Priorities[2];
      // Index 5 is assignee in the built-in order, so the reload checks it by FieldId.
      bug.Fields[5].IsShowed = false;
      bug.Fields.Add(new Field { FieldId = "customfield_10100", FieldName = "Found In Build", Type = FieldType.Text, IsCustomField = true, IsShowed = true, Value = "7" });

      // As the Manage Fields dialog saves, then a new dialog reads the same stored values.
      new ProjectDataAdapter(store).AddProject(project);
      new ProjectDataAdapter(store).SelectedIssueTypeID = "1";
      var reloaded = Demo(agent, store).IssueTypes.First().Fields;

      Assert.Equal("1", new ProjectDataAdapter(store).SelectedIssueTypeID);
      Assert.Equal("3", ((NameIDValue)reloaded[0].Value).ID);
      // The saved priority comes back with its full list of four choices, not just the chosen one.
      Assert.Equal(4, reloaded[0].AcceptedValues.Count);
      Assert.False(reloaded.Single(f => f.FieldId == "assignee").IsShowed);
      // The added custom field is restored last, with its text value.
      Assert.Equal("7", reloaded.Last().Value);
    }
  }
}
