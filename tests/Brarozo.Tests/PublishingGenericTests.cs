/*
 * Exercises publishing helpers on their own: PublisherSettingStorage kept as XML per connection,
 * the embedded-links text built from attachments, and Executor, which walks a sequence of IResult
 * steps, resumes the iterator after each step ends and then calls an error or a completion
 * callback. The executor tests wait on an event that either callback sets, so a stalled run fails
 * on timeout instead of hanging the test run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Caliburn.PresentationFramework.RoutedMessaging;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;
using Xunit;

namespace Brarozo.Tests
{
  public class PublishingGenericTests
  {
    [Fact]
    public void SettingStorageRoundTripsLastValuesAndDependentDefaults()
    {
      var storage = new PublisherSettingStorage();
      storage.StoreLastSelectedFoundationFieldAndValue("project", "P1");
      storage.StoreLastSelectedFoundationFieldAndValue("project", "P2");
      storage.StoreDependentFieldSettingForField("project", "P2", new DependentFieldSetting { FieldName = "severity", DefaultValue = "minor" });
      // A second setting for the same field under the same parent value replaces the first, so
      // only "major" with ShowInSubmissionScreen comes back.
      storage.StoreDependentFieldSettingForField("project", "P2", new DependentFieldSetting { FieldName = "severity", DefaultValue = "major", ShowInSubmissionScreen = true });

      // Stored and read back the way the publishing dialog keeps it per connection.
      var settings = new PublisherSettings { ConnectionName = "c", AdditionalSettingsValues = new Dictionary<string, string>() };
      settings.AdditionalSettingsValues[settings.ConnectionName] = storage.ToXml();
      Assert.True(settings.AdditionalSettingsValues["c"].TryToObject(out PublisherSettingStorage back));

      Assert.Equal("P2", back.GetLastSelectedFoundationFieldAndValue("project"));
      var severity = Assert.Single(back.GetDependentFieldSettingsForField("project", "P2"));
      Assert.Equal(("severity", "major", true, "project", "P2"),
        (severity.FieldName, severity.DefaultValue, severity.ShowInSubmissionScreen, severity.ParentFieldName, severity.ParentFieldValue));
      // Settings are kept per parent value: P1 never had dependent settings stored, so null comes
      // back rather than an empty list.
      Assert.Null(back.GetDependentFieldSettingsForField("project", "P1"));
      Assert.Null(back.GetLastSelectedFoundationFieldAndValue("area"));
      // A setting with no FieldName is refused with ArgumentException.
      Assert.Throws<ArgumentException>(() => back.StoreDependentFieldSettingForField("project", "P2", new DependentFieldSetting()));
    }

    [Fact]
    public void EmbeddedLinksListOnlyLinkAttachmentsAsTextOrHtml()
    {
      var attachments = new List<Attachment>
      {
        new Attachment("/srv/out/a.docx") { AttachAsLink = true },
        new Attachment("/srv/out/b.pdf") { AttachAsLink = false },
        new Attachment("/tmp/c.jpg") { AttachAsLink = true, Location = "/share/c.jpg" }
      };

      // Only AttachAsLink entries are listed, each after an [[H2]] marker; c.jpg shows its
      // Location instead of its file path.
      Assert.Equal("[[BR]][[BR]][[H1]] Embedded links:[[BR]][[H2]]/srv/out/a.docx[[BR]][[H2]]/share/c.jpg", attachments.ToEmbeddedLinks());
      Assert.Equal("[[BR]][[BR]][[H1]] Embedded links:"
                   + "%26nbsp%3b%3ca+href%3d%22file%3a%2f%2f%2f%2fsrv%2fout%2fa.docx%22%3ea.docx%3c%2fa%3e"
                   + "%26nbsp%3b%3ca+href%3d%22file%3a%2f%2f%2f%2fshare%2fc.jpg%22%3ec.jpg%3c%2fa%3e",
                   attachments.ToEmbeddedLinks(true));
      // With no link attachments the result is empty, heading included.
      Assert.Equal("", attachments.GetRange(1, 1).ToEmbeddedLinks());
    }

    [Fact]
    public void ExecutorRunsBackgroundStepAndHandsItsOutputToTheNextStep()
    {
      var done = new ManualResetEventSlim();
      int caller = Thread.CurrentThread.ManagedThreadId, worker = caller;
      object handedOn = null;
      var fetch = new ActionResult(ctx => { worker = Thread.CurrentThread.ManagedThreadId; return 42; }, true);
      IEnumerable<IResult> Steps()
      {
        yield return fetch;
        // Runs only once the executor resumes the iterator after fetch completes, so Output
        // already holds the step's result, 42.
        handedOn = fetch.Output;
      }

      Executor.Execute(Steps(), e => done.Set(), () => done.Set());

      Assert.True(done.Wait(5000));
      Assert.Equal(42, handedOn);
      // The step built with true ran on a thread other than the test's.
      Assert.NotEqual(caller, worker);
    }

    [Fact]
    public void ExecutorStopsAtAFailingStepAndReportsItsError()
    {
      var done = new ManualResetEventSlim();
      Exception reported = null;
      var laterStepRan = false;
      IEnumerable<IResult> Steps()
      {
        yield return new ActionResult(ctx => throw new PublishingException("down"), true);
        laterStepRan = true;
      }

      Executor.Execute(Steps(), e => { reported = e; done.Set(); }, () => done.Set());

      Assert.True(done.Wait(5000));
      Assert.Equal("down", reported.Message);
      // After a failing step the iterator is not resumed, so code after that yield never runs.
      Assert.False(laterStepRan);
    }
  }
}
