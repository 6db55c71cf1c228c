/*
 * Drives A.HpqcAgent against the server started for each test, checking sign-in, the listing of
 * domains and projects, loading one project's defect fields with their value lists, publishing a
 * defect with attachments, and storing field choices through GlobalSettings. _store backs both the
 * agent's AdditionalSettingsValues and every GlobalSettings a test makes, so values saved through
 * one settings object are seen by the next one built over it. Demo loads a project model and
 * copies it into a ProjectViewModel, and Pick sets a field to one of its accepted values. Read and
 * Field fetch an entity's XML over REST to check what the server recorded, without going through
 * the agent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Hpqc;
using solreVan.Publishing.Hpqc.Models;
using solreVan.Publishing.Hpqc.ViewModels;
using Xunit;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;

namespace Brarozo.Tests
{
  /// <summary>
  /// The Quality Center plug-in's agent (A.HpqcAgent), its settings (GlobalSettings) and field rules, called as
  /// HpqcPublisher and HpqcViewModel call them (the dialogs need WPF), against the tracker stand-in's REST routes.
  /// </summary>
  public class HpqcTests : IDisposable
  {
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh server, and Dispose
    /// stops it afterwards.
    /// </summary>
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();
    /// <summary>
    /// Starts empty in each test, so a project loads with no saved field values or rules until a
    /// test writes them through SetProject.
    /// </summary>
    private readonly Dictionary<string, string> _store = new Dictionary<string, string>();

    public void Dispose() { _server.Dispose(); }

    private A.HpqcAgent Agent(string password = "secret")
    {
      // Every agent points at the server's /qcbin path with the same user, timeout and store; only
      // the password varies, so Agent("wrong") differs from Agent() in the credential alone.
      return new A.HpqcAgent(new PublisherSettings { Url = _server.BaseUrl + "/qcbin", UserName = "alex", Password = password, TimeoutInMillis = 20000, AdditionalSettingsValues = _store });
    }

    /// <summary>The project as HpqcViewModel binds it: the agent's model copied into a ProjectViewModel.</summary>
    private ProjectViewModel Demo(GlobalSettings settings)
    {
      var project = new ProjectViewModel();
      // LoadProjectDetails is given domain DEFAULT and project Demo and reads any saved values
      // through the settings; CopyFromModel turns that model into the view model the assertions
      // inspect.
      project.CopyFromModel(Agent().LoadProjectDetails("DEFAULT", "Demo", settings));
      return project;
    }

    private static NameIDValue Pick(ProjectViewModel project, string field, string id)
    {
      // Looks up the field by Name and the value by ID, assigns the value and returns it; Single
      // throws if either is absent or appears twice, so a wrong ID fails the test right at the
      // pick.
      return project.DefectFields.Single(f => f.Name == field).Value = project.DefectFields.Single(f => f.Name == field).AcceptedValues.Single(v => v.ID == id);
    }

    [Fact]
    public void VerifyAuthenticatesGoodCredentialsAndRefusesBadOnes()
    {
      // HpqcPublisher.Verify is new A.HpqcAgent(settings).Authenticate().
      Agent().Authenticate();
      // A rejected password comes out of Authenticate as a PublishingException.
      var error = Assert.Throws<PublishingException>(() => Agent("wrong").Authenticate());
      Assert.StartsWith("Authentication failed", error.Message);
    }

    [Fact]
    public void ListsDomainsAndProjectsThenOneProjectsFieldsWithTheirLists()
    {
      var domains = Agent().LoadDomains(new GlobalSettings(_store));
      var project = Demo(new GlobalSettings(_store));
      // Maps a field's Name to the Names of its accepted values, in list order.
      Func<string, IEnumerable<string>> values = name => project.DefectFields.Single(f => f.Name == name).AcceptedValues.Select(v => v.Name);

      // Each domain is rendered as its name followed by its project names; for example, DEFAULT
      // with Demo and Website gives "DEFAULT: Demo, Website".
      Assert.Equal(new[] { "DEFAULT: Demo, Website", "MOBILE: Phone" }, domains.Select(d => d.Name + ": " + string.Join(", ", d.Projects.Select(p => p.Name))));
      // The view model's Id joins domain and project with a slash; this is the same string later
      // passed to GetDefectFieldsOfProject.
      Assert.Equal("DEFAULT/Demo", project.Id);
      // The record fills summary and description, so they are not among the fields.
      Assert.Equal("Detected By:UsersList Detected on Date:Date Severity:LookupList Priority:LookupList Assigned To:UsersList Module:LookupList Component:LookupList Estimated Fix Time:Number Detected in Release:Reference Detected in Cycle:Reference",
        string.Join(" ", project.DefectFields.Select(f => f.Label + ":" + f.Type)));
      // The six lists include the Client Components and Server Components lists that the
      // dependence-rule test picks by name.
      Assert.Equal(6, project.AvailableLists.Count);
      Assert.Equal(new[] { "1-Low", "2-Medium", "3-High" }, values("Priority"));
      Assert.Equal(new[] { "Alex Tester", "Dana Developer" }, values("Detected By"));
      // Reference fields are looked up by a Name ending in ID, while their Labels drop it, and
      // each list begins with a null entry so that the field can be left empty.
      Assert.Equal(new[] { null, "Release 1.0", "Release 2.0" }, values("Detected in Release ID"));
      Assert.Equal(new[] { null, "Cycle 1", "Cycle 2" }, values("Detected in Cycle ID"));
    }

    [Fact]
    public void SubmitCreatesTheDefectWithItsFieldsAndUploadsTheFileButNotTheLink()
    {
      var project = Demo(new GlobalSettings(_store));
      Pick(project, "Detected By", "dana");
      Pick(project, "Severity", "3-High");
      Pick(project, "Detected in Release ID", "1002");
      project.DefectFields.Single(f => f.Name == "Detected on Date").Value = new DateTime(2026, 12, 1);
      // A fresh folder under the temporary path; shot.png is five bytes, which the server reports
      // back as file-size 5.
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
      File.WriteAllBytes(Path.Combine(folder, "shot.png"), new byte[] { 1, 2, 3, 4, 5 });
      // big.zip is never written to disk: as a link it is not uploaded, and its Location is
      // expected at the end of the description instead.
      var attachments = new List<Attachment> { new Attachment(Path.Combine(folder, "shot.png")), new Attachment(Path.Combine(folder, "big.zip")) { AttachAsLink = true, Location = @"\\share\big.zip" } };

      // The heading marker before Steps is dropped in the stored description, which joins the
      // description, the trace steps and the link location with Environment.NewLine.
      var result = Agent().Publish(new PublishingRecord { Title = "Crash on save", Description = Markers.Heading1 + "Steps", TraceSteps = "1. Save" }, "DEFAULT", project.ToModel(), attachments);
      var defect = Read("/defects/" + result.RecordId);
      var files = Read("/defects/" + result.RecordId + "/attachments");

      // RecordUrl is the REST address of the new defect under its domain and project.
      Assert.Equal(_server.BaseUrl + "/qcbin/rest/domains/DEFAULT/projects/Demo/defects/" + result.RecordId, result.RecordUrl);
      // Each expected value lines up with the field name at the same index in the second array;
      // the DateTime is stored in year-month-day form.
      Assert.Equal(new[] { "Crash on save", "Steps" + Environment.NewLine + "1. Save" + Environment.NewLine + @"\\share\big.zip", "dana", "2026-12-01", "3-High", "1002" },
        new[] { "Summary", "Description", "Detected By", "Detected on Date", "Severity", "Detected in Release ID" }.Select(n => Field(defect, n)));
      // Cycle was never picked, so the defect carries no value for it.
      Assert.Null(Field(defect, "Detected in Cycle ID"));
      // Only the file was uploaded: one entity, named shot.png and five bytes long.
      Assert.Equal(new[] { "shot.png:5" }, files.Elements("Entity").Select(e => Field(e, "name") + ":" + Field(e, "file-size")));
    }

    [Fact]
    public void ASavedDependenceRuleComesBackWithTheProjectAndNarrowsTheDependentFieldsValues()
    {
      // The model comes straight from the agent rather than through the view model, because
      // SetProject saves a model.
      var model = Agent().LoadProjectDetails("DEFAULT", "Demo", new GlobalSettings(_store));
      var lists = model.AvailableLists;
      // Database appears in the Server Components list but not in the Client Components list, and
      // the two checks below depend on that.
      model.DefectFields.Single(f => f.Name == "Component").Value = new NameIDValue { ID = "Database", Name = "Database" };
      // The rule maps each Module value to the list that Component may take its values from.
      model.DependenceRules.Add(new DependenceRule
      {
        PrimaryField = model.DefectFields.Single(f => f.Name == "Module"),
        SecondaryField = model.DefectFields.Single(f => f.Name == "Component"),
        MatchingRules = new Collection<MatchingRule>
        {
          new MatchingRule { PrimaryValue = "Client", SecondaryList = lists.Single(l => l.Name == "Client Components") },
          new MatchingRule { PrimaryValue = "Server", SecondaryList = lists.Single(l => l.Name == "Server Components") }
        }
      });
      // Saved as HpqcManageFieldsViewModel.Save does; the next dialog reads it through new settings over the same store.
      new GlobalSettings(_store).SetProject(model);
      // A second settings object over the same store, as a newly opened dialog would build it, so
      // the rule and the Database value come only from what was saved.
      var settings = new GlobalSettings(_store);
      var project = Demo(settings);
      var component = project.DefectFields.Single(f => f.Name == "Component");

      // HpqcViewModel.RunDependenceRule, after the user picks a module.
      Pick(project, "Module", "Server");
      // SetRuleFields is given the changed field, the rules, all fields and the saved fields, and
      // it moves Component to the list matching the module's value.
      FieldModel.SetRuleFields(project.DefectFields.Single(f => f.Name == "Module"), project.DependenceRules, project.DefectFields, settings.GetDefectFieldsOfProject(project.Id));
      object kept = component.Value;
      // Server selects list 6, holding Database and Network; Database is in it, so the saved value
      // survives.
      Assert.Equal((6, "Database Network", "Database"), (component.ListID.Value, string.Join(" ", component.AcceptedValues.Select(v => v.ID)), ((NameIDValue)kept).ID));

      // The saved value is not in the client list, so it is cleared.
      Pick(project, "Module", "Client");
      FieldModel.SetRuleFields(project.DefectFields.Single(f => f.Name == "Module"), project.DependenceRules, project.DefectFields, settings.GetDefectFieldsOfProject(project.Id));
      object cleared = component.Value;
      // Client selects list 5, holding UI and Printing.
      Assert.Equal((5, "UI Printing"), (component.ListID.Value, string.Join(" ", component.AcceptedValues.Select(v => v.ID))));
      Assert.Null(cleared);
    }

    [Fact]
    public void SettingsStoredInTheOldContractNamespaceAreRewrittenAndRead()
    {
      var model = Agent().LoadProjectDetails("DEFAULT", "Demo", new GlobalSettings(_store));
      model.DefectFields.Single(f => f.Name == "Severity").Value = new NameIDValue { ID = "2-Medium", Name = "2-Medium" };
      new GlobalSettings(_store).SetProject(model);
      // The key exists only because SetProject wrote it; the quoted model namespace is swapped for
      // the older data-contract form, whose last segment spells solrevan in lower case.
      _store["HpqcProjects"] = _store["HpqcProjects"].Replace("\"solreVan.Publishing.Hpqc.Models\"", "\"http://schemas.datacontract.org/2004/07/solrevan.Publishing.Hpqc.Models\"");

      var settings = new GlobalSettings(_store);
      // Normalisation runs before the read, so that the project saved under the older namespace
      // can be loaded.
      settings.NormalizeComplexCacheValue();
      var fields = settings.GetDefectFieldsOfProject("DEFAULT/Demo");

      // Field names and their order survive the round trip, and Severity keeps its saved value.
      Assert.Equal(model.DefectFields.Select(f => f.Name), fields.Select(f => f.Name));
      Assert.Equal("2-Medium", ((NameIDValue)fields.Single(f => f.Name == "Severity").Value).ID);
    }

    private XElement Read(string path)
    {
      // Paths are relative to project Demo in domain DEFAULT, and the request carries its own
      // Basic header, made by encoding the user name and password as UTF-8 and then Base64.
      var request = WebRequest.Create(_server.BaseUrl + "/qcbin/rest/domains/DEFAULT/projects/Demo" + path);
      request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("alex:secret"));
      // The response is disposed once its root has been loaded; an HTTP error status makes
      // GetResponse throw WebException.
      using (var response = request.GetResponse())
        return XDocument.Load(response.GetResponseStream()).Root;
    }

    private static string Field(XElement entity, string name)
    {
      // An entity holds Fields/Field elements, each with a Name attribute and a Value child; the
      // first match's Value is returned, or null when no field has that name or the field has no
      // Value.
      return entity.Element("Fields").Elements("Field").Where(f => (string)f.Attribute("Name") == name).Select(f => (string)f.Element("Value")).FirstOrDefault();
    }
  }
}
