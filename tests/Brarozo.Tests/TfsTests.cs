/*
 * Drives the TFS adapter, found through MEF in the plug-in assembly, against a local tracker
 * server: verifying credentials, listing collections and a project's bug fields, publishing a work
 * item with a file, and failing on a missing required field. Chosen reproduces the form's picks,
 * and the published item is read back over HTTP from the RecordUrl the adapter returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using Xunit;

namespace Brarozo.Tests
{
  /// <summary>The TFS plug-in's adapter, taken from the plug-in assembly as MEF exports it, against the tracker stand-in.</summary>
  public class TfsTests : IDisposable
  {
    private readonly TrackerServer.Server _server = TrackerServer.Server.Start();
    /// <summary>
    /// GetExportedValue throws unless the assembly exports exactly one IServiceAdapter.
    /// </summary>
    private readonly IServiceAdapter _adapter = new CompositionContainer(
      new AssemblyCatalog(typeof(solreVan.Publishing.Tfs.BaseTfsServiceAdapter).Assembly)).GetExportedValue<IServiceAdapter>();
    /// <summary>
    /// One record used by every test; each test gets its own instance, since xUnit creates the
    /// class anew per test.
    /// </summary>
    private readonly PublishingRecord _record = new PublishingRecord { Title = "Crash on save", Description = "It crashes", TraceSteps = "Open\nSave", EnvironmentInformation = "Windows 10" };

    public void Dispose() { _server.Dispose(); }

    private PublisherSettings Settings(string password = "tfs-secret")
    {
      return new PublisherSettings { Url = _server.BaseUrl + "/tfs", UserName = "tfsuser", Password = password };
    }

    /// <summary>The form's choice: the first collection and its project Phoenix.</summary>
    private Dictionary<string, string[]> Chosen()
    {
      // The first independent field is the collection; its dependent fields hold one Project field
      // whose accepted values include Phoenix, and Phoenix's Id is the value sent.
      var fields = _adapter.GetIndependentFields(Settings());
      var project = _adapter.GetDependentFields(Settings(), "ProjectCollection", fields[0].Value).Single();
      return new Dictionary<string, string[]> {
        ["ProjectCollection"] = new[] { fields[0].Value },
        ["Project"] = new[] { project.AcceptedValues.Single(v => v.Value == "Phoenix").Id } };
    }

    [Fact]
    public void VerifyAcceptsGoodCredentialsAndRefusesBadOnes()
    {
      Assert.NotNull(_adapter.Verify(Settings()));
      Assert.Throws<PublishingException>(() => _adapter.Verify(Settings("wrong")));
    }

    [Fact]
    public void FieldsOfTheChosenProjectAreItsBugFieldsLessTheExcludedOnes()
    {
      var collections = _adapter.GetIndependentFields(Settings())[0];
      Assert.Equal(new[] { "DefaultCollection" }, collections.AcceptedValues.Select(v => v.Value)); // the offline one is skipped

      // Asking for the fields dependent on Project returns that project's bug fields.
      var fields = _adapter.GetDependentFields(Settings(), "Project", Chosen()["Project"][0]);

      Assert.Equal(new[] { "Severity", "Assigned To", "Found In" }, fields.Select(f => f.Name));
      // Severity is a mandatory drop-down, shown on submission, with four accepted values.
      Assert.Equal((FieldType.DropDownWithMandatoryValue, true, 4), (fields[0].FieldType, fields[0].ShowInSubmissionScreen, fields[0].AcceptedValues.Count));
      Assert.Equal(FieldType.TextField, fields[2].FieldType);
      // Mapped as the dialog maps it: its saved pick-list default is put back only where editable.
      Assert.True(fields[0].ToViewModel<solreVan.Publishing.Generic.FieldViewModel>().IsDefaultValueEditable);
    }

    [Fact]
    public void PublishSavesTheWorkItemWithItsFileAtTheRecordUrl()
    {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
      File.WriteAllText(file, "log line");
      var values = Chosen();
      // Severity is required; without it Publish fails, as the last test shows.
      values["Severity"] = new[] { "2 - High" };

      var result = _adapter.Publish(Settings(), _record, values, new List<Attachment> { new Attachment(file) });

      var client = new WebClient();
      // The RecordUrl is read with the same credentials, sent as a Basic authorization header.
      client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("tfsuser:tfs-secret"));
      var item = JObject.Parse(client.DownloadString(result.RecordUrl));
      Assert.Equal(result.RecordId, (string)item["id"]);
      // EnvironmentInformation lands in System Info wrapped in a div.
      Assert.Equal(("Crash on save", "2 - High", "<div>Windows 10</div>"), ((string)item["fields"]["Title"], (string)item["fields"]["Severity"], (string)item["fields"]["System Info"]));
      Assert.Equal(Path.GetFileName(file), (string)item["attachments"][0]["name"]);
      Assert.Equal("log line", Encoding.UTF8.GetString(Convert.FromBase64String((string)item["attachments"][0]["content"])));
    }

    [Fact]
    public void AMissingRequiredFieldIsNamedByValidate()
    {
      var error = Assert.Throws<PublishingException>(() => _adapter.Publish(Settings(), _record, Chosen(), new List<Attachment>()));

      // The message names exactly the field that is missing.
      Assert.Equal("Field Severity cannot be null.", error.Message);
    }
  }
}
