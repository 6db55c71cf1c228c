using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using solreVan.Publishing.Bugzilla;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.FogBugz;
using Xunit;

namespace Brarozo.Tests
{
  /// <summary>The Bugzilla and FogBugz plug-ins' adapters, called as the publishing dialog calls them, against the tracker stand-in.</summary>
  public class BugzillaFogBugzTests : IDisposable
  {
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();

    public void Dispose() { _server.Dispose(); }

    private PublisherSettings Settings(string tracker, string password)
    {
      return new PublisherSettings { ConnectionName = tracker, Url = _server.BaseUrl + "/" + tracker, UserName = "tester@example.com", Password = password, TimeoutInMillis = 20000 };
    }

    /// <summary>Two files to upload and one to link into the text.</summary>
    private static List<Attachment> Attachments(out string linked)
    {
      // A GUID-named folder keeps each call's files apart from those of other tests.
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
      // "1. Save" is 7 ASCII bytes, which matches the "7 bytes" the pages are expected to show.
      File.WriteAllText(Path.Combine(folder, "steps.txt"), "1. Save");
      // Five bytes, reported on the Bugzilla page as image/jpeg, 5 bytes.
      File.WriteAllBytes(Path.Combine(folder, "shot.jpg"), new byte[] { 0xFF, 0xD8, 0x00, 0x80, 0xD9 });
      File.WriteAllText(linked = Path.Combine(folder, "log.txt"), "big log");
      var attachments = new[] { "steps.txt", "shot.jpg", "log.txt" }.Select(name => new Attachment(Path.Combine(folder, name))).ToList();
      // Only log.txt is linked: its path must appear in the text, and it must not be listed as an
      // upload ("log.txt (" is absent).
      attachments[2].AttachAsLink = true;
      return attachments;
    }

    [Theory]
    [InlineData("bugzilla", "s3cret&+#")]
    [InlineData("fogbugz", "s3cret&+")]
    public void VerifyAcceptsGoodCredentialsAndRefusesBadOnes(string tracker, string password)
    {
      IServiceAdapter adapter = tracker == "bugzilla" ? new BugzillaServiceAdapter() : (IServiceAdapter)new FogBugzServiceAdapter();

      Assert.NotNull(adapter.Verify(Settings(tracker, password)));
      // A refused login surfaces as a PublishingException, not as a null result.
      Assert.Throws<PublishingException>(() => adapter.Verify(Settings(tracker, "wrong")));
    }

    [Fact]
    public void BugzillaOffersProductFieldsAndPublishesBugWithFiles()
    {
      var adapter = new BugzillaServiceAdapter();
      var settings = Settings("bugzilla", "s3cret&+#");

      var product = adapter.GetIndependentFields(settings).Single();
      // Fields that depend on the product, here for product id "1".
      var fields = adapter.GetDependentFields(settings, "product", "1").ToDictionary(f => f.Name);

      Assert.Equal(new[] { "Brarozo", "Licensing" }, product.AcceptedValues.Select(v => v.Value));
      // Inactive custom fields and those the adapter builds itself are not offered again.
      Assert.Equal(new[] { "component", "version", "cf_found_in", "cf_found_in_build_number", "cf_environment", "cf_browsers" }, fields.Keys);
      Assert.Equal(new[] { "11:Shell", "12:Publishing" }, fields["component"].AcceptedValues.Select(v => v.Id + ":" + v.Value));
      Assert.Equal(new[] { "1.0", "2.0" }, fields["version"].AcceptedValues.Select(v => v.Value));
      Assert.Equal("Firefox", fields["cf_browsers"].Value);

      var values = new Dictionary<string, string[]>
      {
        { "product", new[] { "1" } }, { "component", new[] { "12" } }, { "version", new[] { "2.0" } },
        { "cf_found_in", new[] { "QA" } }, { "cf_browsers", new[] { "Chrome", "Edge" } }
      };
      string linked;
      // The page is expected to hold "Press save\r\nSee log", so Markers.NewLine becomes CRLF on
      // its way to the tracker.
      var result = adapter.Publish(settings, new PublishingRecord { Title = "Crash on save", Summary = "Press save" + Markers.NewLine + "See log" }, values, Attachments(out linked));
      // A fresh adapter fetches the fields itself to map the chosen ids.
      var second = new BugzillaServiceAdapter().Publish(settings, new PublishingRecord { Title = "Again", Summary = "" }, values, new List<Attachment>());

      Assert.Equal(("1", "2"), (result.RecordId, second.RecordId));
      var page = new WebClient().DownloadString(_server.BaseUrl + "/bugzilla/show_bug.cgi?id=" + result.RecordId);
      Assert.Contains("<title>Bug 1 - Crash on save</title>", page);
      foreach (var text in new[] { "<td>Brarozo</td>", "<td>Publishing</td>", "<td>Chrome, Edge</td>", "Press save\r\nSee log", linked, "steps.txt (application/octet-stream, 7 bytes)", "shot.jpg (image/jpeg, 5 bytes)" })
        Assert.Contains(text, page);
      Assert.DoesNotContain("log.txt (", page);
    }

    [Fact]
    public void FogBugzOffersProjectFieldsWithWorkflowAssigneeAndPublishesCaseWithFiles()
    {
      var adapter = new FogBugzServiceAdapter();
      var settings = Settings("fogbugz", "s3cret&+");

      var project = adapter.GetIndependentFields(settings).Single();
      var category = adapter.GetDependentFields(settings, "ixProject", "1").Single();
      var fields = adapter.GetDependentFields(settings, "ixCategory", "1").ToDictionary(f => f.Name);
      // The project's workflow forces new bugs onto its triage person.
      var bugAssignee = (fields["ixAssignedTo"].Value, fields["ixAssignedTo"].IsEditable);
      // Category "2" is Feature, whose assignee is checked against the Bug case.
      var featureAssignee = adapter.GetDependentFields(settings, "ixCategory", "2").Single(f => f.Name == "ixAssignedTo");

      Assert.Equal(new[] { "Brarozo", "Licensing" }, project.AcceptedValues.Select(v => v.Value));
      Assert.Equal(new[] { "Bug", "Feature" }, category.AcceptedValues.Select(v => v.Value));
      Assert.Equal(new[] { "Shell", "Publishing" }, fields["ixArea"].AcceptedValues.Select(v => v.Value));
      Assert.Equal(new[] { "1.0", "2.0" }, fields["ixFixFor"].AcceptedValues.Select(v => v.Value));
      Assert.Equal("3", fields["ixPriority"].Value);
      Assert.Equal(("3", false), bugAssignee);
      // No rule for a feature's status: the project owner, and the user may change it.
      Assert.Equal(("2", true), (featureAssignee.Value, featureAssignee.IsEditable));

      // The values are sent under the offered fields' names, as the dialog sends them.
      fields["ixArea"].Value = "11";
      fields["ixAssignedTo"].Value = "3";
      fields["dt"].Value = "2030-05-01";
      // The due time is sent as ticks of a time of day: 15 hours is 540000000000 ticks.
      fields["dtDueTime"].Value = TimeSpan.FromHours(15).Ticks.ToString();
      // Only fields that hold a value are sent. Project and category are added by hand because
      // they are chosen from the independent field and the category field, not from this set.
      var values = fields.Values.Where(f => !string.IsNullOrEmpty(f.Value)).ToDictionary(f => f.Name, f => new[] { f.Value });
      values["ixProject"] = new[] { "1" };
      values["ixCategory"] = new[] { "1" };
      string linked;
      var result = adapter.Publish(settings, new PublishingRecord { Title = "Crash on save", Summary = "Press save" }, values, Attachments(out linked));

      // The case's URL is the connection URL plus "/default.asp?" and the case id, here 1.
      Assert.Equal(settings.Url + "/default.asp?1", result.RecordUrl);
      var page = new WebClient().DownloadString(result.RecordUrl);
      Assert.Contains("<title>Case " + result.RecordId + ": Crash on save</title>", page);
      // The date and time of day are read as local time and shown in UTC. For 2030-05-01 15:00 at
      // UTC+2, the expected text is 2030-05-01T13:00:00Z.
      var due = new DateTime(2030, 5, 1, 15, 0, 0).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
      foreach (var text in new[] { "<th>ixArea</th><td>11</td>", "<th>ixAssignedTo</th><td>3</td>", "<th>dtDue</th><td>" + due + "</td>", "Press save", linked, "steps.txt (7 bytes)", "shot.jpg (5 bytes)" })
        Assert.Contains(text, page);
      Assert.DoesNotContain("log.txt (", page);
    }
  }
}
