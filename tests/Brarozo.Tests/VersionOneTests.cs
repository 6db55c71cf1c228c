/*
 * Drives VersionOneConnector and the field helpers against a local tracker server: verifying
 * credentials, listing projects and accepted values, publishing a defect with fields, owner and
 * file, and saving field choices per project. Default fields come from the shipped
 * VersionOne.Fields.xml; published data is read back through the rest-1.v1 Data endpoint and
 * attachment.img, with Basic authentication built by Client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.VersionOne;
using solreVan.Publishing.VersionOne.Models;
using solreVan.Publishing.VersionOne.ViewModels;
using Xunit;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using Field = solreVan.Publishing.VersionOne.Models.Field;

namespace Brarozo.Tests
{
  /// <summary>The VersionOne plug-in's connector and field settings, called as its dialogs call them, against the tracker stand-in.</summary>
  public class VersionOneTests : IDisposable
  {
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();

    public void Dispose() { _server.Dispose(); }

    private PublisherSettings Settings(string password = "secret", string url = null)
    {
      return new PublisherSettings { Url = (url ?? _server.BaseUrl) + "/Company", UserName = "dana", Password = password };
    }

    // The shipped default fields, copied beside the tests as beside the program (the test host's base directory is elsewhere).
    private static readonly string DefaultFields = Path.Combine(Path.GetDirectoryName(typeof(VersionOneTests).Assembly.Location), "_configs", "VersionOne.Fields.xml");
    /// <summary>
    /// The leading space matches how the project tree indents names by depth.
    /// </summary>
    private static readonly ProjectItem WebStore = new ProjectItem { Id = "Scope:1001", Name = " Web Store" };

    [Fact]
    public void VerifyAcceptsGoodCredentialsAndRefusesBadOnes()
    {
      new VersionOneConnector(Settings()).Verify();
      // Bad credentials surface the HTTP 401 status in the message.
      Assert.Contains("(401) Unauthorized", Assert.Throws<PublishingException>(() => new VersionOneConnector(Settings("wrong")).Verify()).Message);
      var closed = TrackerServer.Server.Start();
      closed.Dispose();
      // Starting and disposing a server gives an address that refuses connections, which is
      // reported as unavailable.
      Assert.Equal("VersionOne is unavailable. Check your connection and try again.",
        Assert.Throws<PublishingException>(() => new VersionOneConnector(Settings(url: closed.BaseUrl)).Verify()).Message);
    }

    [Fact]
    public void ListsOpenProjectsAsATreeAndADropDownsValues()
    {
      var connector = new VersionOneConnector(Settings());
      // Project names are indented one space per level below the root System project.
      Assert.Equal(new[] { "Scope:0 System (All Projects)", "Scope:1001  Web Store", "Scope:1002   Checkout" },
        connector.GetVersionOneProjects().Select(p => p.Id + " " + p.Name));
      Assert.Equal(new[] { "WorkitemPriority:138 Low", "WorkitemPriority:139 Medium", "WorkitemPriority:140 High" },
        connector.GetAcceptedValues("WorkitemPriority").Select(v => v.Value + " " + v.Name));
      // Fetching values for Severity fails, and the message is built from the asset name with an s
      // appended.
      Assert.Equal("Error fetching Severitys from VersionOne", Assert.Throws<PublishingException>(() => connector.GetAcceptedValues("Severity")).Message);
    }

    [Fact]
    public void PublishCreatesTheDefectWithItsFieldsOwnerAndFile()
    {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-steps.txt");
      File.WriteAllText(file, "step 1");
      var fields = FieldViewModelUtils.LoadFieldsFromFile(DefaultFields).ToList();
      // Owner takes a member oid and Priority a priority oid, in the form GetAcceptedValues
      // returns.
      fields.Single(f => f.Name == VersionOneViewModel.OwnerFieldName).Value = "Member:20";
      fields.Single(f => f.Name == "Priority").Value = "WorkitemPriority:140";
      // A custom field not among the defaults is sent under its SystemName.
      fields.Add(new FieldViewModel { Name = "Browser", SystemName = "Custom_Browser", Value = "Firefox" });
      var record = new PublishingRecord { Title = "Cart total wrong", Summary = Markers.Heading1 + "Steps" + Markers.NewLine + "Add two items" };
      var connector = new VersionOneConnector(Settings());

      // The view models are mapped to Field models, as the dialog passes them.
      var result = connector.PublishIssue(record, new List<Attachment> { new Attachment(file) }, WebStore, fields.Select(f => f.ToModel<Field>()).ToList());

      // RecordId is the defect's Number, so it finds the created asset.
      var defect = Get("Data/Defect?where=Number='" + result.RecordId + "'").Element("Asset");
      Assert.Equal(_server.BaseUrl + "/Company/assetdetail.v1?oid=" + defect.Attribute("id").Value, result.RecordUrl);
      // Relations are read as their comma-joined idrefs, other attributes as their text.
      string Value(string name)
      {
        var element = defect.Elements().Single(e => (string)e.Attribute("name") == name);
        return element.Name == "Relation" ? string.Join(",", element.Elements("Asset").Select(a => (string)a.Attribute("idref"))) : element.Value;
      }
      Assert.Equal(("Cart total wrong", "Scope:1001", "Member:20", "WorkitemPriority:140", "Firefox"),
        (Value("Name"), Value("Scope"), Value("Owners"), Value("Priority"), Value("Custom_Browser")));
      // The description is HTML, prefixed with HTML:, and the heading marker becomes an H1.
      Assert.Matches("^HTML:<H1>Steps\\s+Add two items", Value("Description"));
      var attachment = Get("Data/Attachment?where=Asset='" + defect.Attribute("id").Value + "'").Element("Asset");
      // attachment.img takes the numeric part of the attachment oid, after the colon.
      Assert.Equal("step 1", Encoding.UTF8.GetString(Client().DownloadData(_server.BaseUrl + "/Company/attachment.img/" + attachment.Attribute("id").Value.Split(':')[1])));

      // A field the defect doesn't have is refused by VersionOne.
      fields.Add(new FieldViewModel { Name = "Nope", SystemName = "Custom_Nope", Value = "x" });
      // Custom_Nope does not exist on the defect, so the whole publish is refused.
      Assert.StartsWith("Could not publish this Issue to VersionOne", Assert.Throws<PublishingException>(() =>
        connector.PublishIssue(record, new List<Attachment>(), WebStore, fields.Select(f => f.ToModel<Field>()).ToList())).Message);
    }

    [Fact]
    public void SavedFieldsAreReadBackForTheSameProjectOnly()
    {
      var connector = new VersionOneConnector(Settings());
      var defaults = FieldViewModelUtils.LoadFieldsFromFile(DefaultFields).ToList();
      var settings = new Dictionary<string, string> { { FieldViewModelUtils.DefaultFieldsSettingsEndpoint, defaults.Select(f => f.ToModel<Field>()).ToList().ToXml() } };
      // Works on the settings dictionary directly; Save writes the edited list back into it for
      // WebStore.
      var manage = new ManageFieldsViewModel(null, connector, WebStore, settings);
      manage.DeleteCommand.Execute(manage.Fields.Single(f => f.Name == "Estimate"));
      manage.Fields.Add(new FieldViewModel { Name = "Browser", SystemName = "Custom_Browser", Type = FieldType.SingleLine, IsDisplayable = true });

      manage.Save();

      // For WebStore the saved list comes back: Estimate gone, Browser added at the end.
      Assert.Equal(new[] { "Owner", "Priority", "Type", "Found In", "Browser" },
        FieldViewModelUtils.BuildFieldViewModels(WebStore, connector.Settings, settings, DefaultFields, true).Select(f => f.Name));
      // Another project still gets the defaults, Estimate included.
      Assert.Contains("Estimate", FieldViewModelUtils.BuildFieldViewModels(new ProjectItem { Id = "Scope:1002" }, connector.Settings, settings, DefaultFields).Select(f => f.Name));

      // The dialog reloads the defaults unless they were loaded from this same server.
      settings[FieldViewModelUtils.LoadedUrlEndpoint] = connector.Settings.Url;
      // The URL comparison ignores case.
      Assert.True(FieldViewModelUtils.IsLoadedForUrl(settings, connector.Settings.Url.ToUpper()));
      Assert.False(FieldViewModelUtils.IsLoadedForUrl(settings, "http://other/"));
      // With the URL recorded but no default fields stored, the defaults count as not loaded.
      Assert.False(FieldViewModelUtils.IsLoadedForUrl(new Dictionary<string, string> { { FieldViewModelUtils.LoadedUrlEndpoint, connector.Settings.Url } }, connector.Settings.Url));
    }

    private WebClient Client()
    {
      var client = new WebClient();
      // The same credentials as the defaults in Settings.
      client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("dana:secret"));
      return client;
    }

    /// <summary>
    /// Parses the XML returned by the rest-1.v1 API under the Company path.
    /// </summary>
    private XElement Get(string path) { return XElement.Parse(Client().DownloadString(_server.BaseUrl + "/Company/rest-1.v1/" + path)); }
  }
}
