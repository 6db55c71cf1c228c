using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using A;
using Brarozo.Shell.App;
using Brarozo.Shell.Components.Publisher.Implementation;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Models;
using Brarozo.Shell.Services.Dropbox;
using Brarozo.Shell.ViewModels;
using Caliburn.PresentationFramework.RoutedMessaging;
using DropNet.Exceptions;
using solreVan.Core.Coroutine;
using solreVan.Publishing.Bugzilla;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using Xunit;

namespace Brarozo.Tests
{
  /// <summary>The shell's side of publishing: the connection check, the submit task and Dropbox.</summary>
  [Collection("Caliburn start")] // the start captures the UI thread for the whole run
  public class PublishingHostTests
  {
    /// <summary>
    /// A publisher over the Bugzilla plug-in's adapter whose Verify leaves the context alone (the
    /// plug-ins' own Verify shows progress on the context's Window, which Mono can't load); Publish
    /// keeps the record it is handed.
    /// </summary>
    private class AdapterPublisher : IPublisher
    {
      private readonly IServiceAdapter _adapter = new BugzillaServiceAdapter();
      public PublishingRecord Record;
      public IPublishingContext Context { get; set; }
      public PublisherInfo GetMetadata() { return new PublisherInfo { DisplayName = "Bugzilla" }; }
      public VerificationResult Verify(PublisherSettings settings) { return _adapter.Verify(settings); }
      public PublishingResult Publish(PublisherSettings settings, PublishingRecord record, AttachmentFunc createAttachments) { Record = record; return new PublishingResult { RecordId = "7" }; }
    }

    /// <summary>The settings store, left untouched: other tests read and write the real one.</summary>
    private class UnsavedSettings : IOptionSettingsService
    {
      public event EventHandler ConfigurationSaved;
      public void Initialize() { }
      public void Save() { ConfigurationSaved?.Invoke(this, EventArgs.Empty); }
      public void Reload() { }
      public void Update(IDictionary<string, object> settings) { }
      public IDictionary<string, object> ToSettings(PartialOptionSettings options) { return null; }
    }

    private static ResultCompletionEventArgs Run(IResult task)
    {
      ResultCompletionEventArgs completion = null;
      task.Completed += (s, e) => completion = e;
      task.Execute(new ResultExecutionContext(null, null, null));
      return completion;
    }

    [Fact]
    public void TheConnectionCheckPassesGoodCredentialsAndReportsBadOnes()
    {
      using (var server = TrackerServer.Server.Start())
      {
        var publisher = new AdapterPublisher();
        Func<string, PublisherSettings> settings = password => new PublisherSettings { ConnectionName = "b", Url = server.BaseUrl + "/bugzilla", UserName = "tester@example.com", Password = password, TimeoutInMillis = 20000 };

        var good = new PublishVerifyTask(publisher, settings("s3cret&+#"));
        Assert.Null(Run(good).Error);
        Assert.NotNull(good.Value);

        var bad = new PublishVerifyTask(publisher, settings("wrong"));
        var failed = Run(bad);
        Assert.IsType<PublishingException>(failed.Error);
        Assert.True(failed.WasCancelled);
        Assert.Null(bad.Value);
      }
    }

    /// <summary>A UI thread: runs what is sent to it, one at a time; Send hands back what it threw, as a dispatcher does.</summary>
    private class UiThread : SynchronizationContext
    {
      private readonly BlockingCollection<System.Action> _work = new BlockingCollection<System.Action>();
      public readonly Thread Thread;

      public UiThread()
      {
        Thread = new Thread(() => { SetSynchronizationContext(this); foreach (var work in _work.GetConsumingEnumerable()) work(); }) { IsBackground = true };
        Thread.Start();
      }

      public override void Send(SendOrPostCallback d, object state)
      {
        if (Thread.CurrentThread == Thread) { d(state); return; }
        Exception error = null;
        var done = new ManualResetEventSlim();
        _work.Add(() => { try { d(state); } catch (Exception ex) { error = ex; } done.Set(); });
        done.Wait();
        if (error != null) throw error;
      }

      public override void Post(SendOrPostCallback d, object state) { _work.Add(() => d(state)); }
    }

    [Fact]
    public void TheConnectionCheckCompletesOnceOnTheUIThread()
    {
      using (var server = TrackerServer.Server.Start())
      {
        // The start, on the UI thread, captures it as Caliburn's (ShellApplication → ConfigureWindsor).
        var ui = new UiThread();
        ui.Send(state => Brarozo.Shell.Infrastructure.Startup.Registration.ConfigureWindsor(new Castle.Windsor.WindsorContainer()), null);

        // As the connection view checks a connection; its handler fails once (off the UI thread
        // it would fail at its brushes every time).
        var task = new PublishVerifyTask(new AdapterPublisher(), new PublisherSettings { ConnectionName = "b", Url = server.BaseUrl + "/bugzilla", UserName = "tester@example.com", Password = "s3cret&+#", TimeoutInMillis = 20000 });
        var check = new AsyncResult(task);
        var calls = new List<Thread>();
        var taskDone = new ManualResetEventSlim();
        check.Completed += (s, e) =>
        {
          calls.Add(Thread.CurrentThread);
          task.Completed += (t, a) => taskDone.Set(); // after the check's own handler on the task
          if (calls.Count == 1) throw new InvalidOperationException("status not shown");
        };
        check.Execute(new ResultExecutionContext(null, null, null));

        Assert.True(taskDone.Wait(20000));
        Assert.Equal(new[] { ui.Thread }, calls);
      }
    }

    [Fact]
    public void TheSubmitTaskHandsThePublisherTheDocumentsTitleStepsAndEnvironment()
    {
      var document = new DocumentViewModel { Title = "Crash on save", Description = "It closes.", CaptureMode = CaptureMode.Screen, IncludeTraceStepsInTrackers = true };
      var screen = new ScreenViewModel { Title = "Editor", Parent = document, ScreenWidth = 800, ScreenHeight = 600, IncludeInOutput = true };
      document.Screens.Add(screen);
      screen.Annotations.Add(new ActionViewModel { ActionDescription = "Click Save" });
      document.RenumberTreeSteps();
      document.Environment.OtherInformation.AdditionalInformation = "Build 42";
      Global.AppSettings.PublisherConnections = Global.AppSettings.PublisherConnections ?? new List<PublisherConnectionSetting>();
      Global.SettingService = Global.SettingService ?? new UnsavedSettings();

      var publisher = new AdapterPublisher();
      var task = new PublishSaveAsFileTask(publisher, new PublisherSettings { ConnectionName = "b", AdditionalSettingsValues = new Dictionary<string, string>() }, "b", document, (folder, format, quality) => new string[0]);
      Assert.Null(Run(task).Error);

      Assert.Equal("7", task.Value.RecordId);
      Assert.Equal("Crash on save", publisher.Record.Title);
      Assert.Contains("Click Save", publisher.Record.TraceSteps);
      Assert.Contains("Build 42", publisher.Record.EnvironmentInformation);
      Assert.Contains("It closes.", publisher.Record.Summary);
    }

    [Fact]
    public void TheDropboxAdapterStoresAFileLinksToItAndDeletesIt()
    {
      // Signed in as the settings window does it, then used as the editor's submit does.
      var helper = new solreVan.DropboxHelper();
      helper.AuthorizuUrl();
      var login = helper.GetLogin();
      IDropboxAdapter adapter = new DropboxAdapter(DropboxUtils.AppKey, DropboxUtils.AppSecret, login.Secret, login.Token);

      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
      File.WriteAllText(file, "attachment");
      var folder = Guid.NewGuid().ToString();
      var stored = new Uri(adapter.UploadFile(file, folder)).LocalPath;
      Assert.Equal("attachment", File.ReadAllText(stored));
      Assert.Equal(Path.GetFileName(file), Path.GetFileName(stored));

      adapter.DeleteFile(folder);
      Assert.True(SpinWait.SpinUntil(() => !File.Exists(stored), 10000));

      // A secret the account did not hand out is refused.
      Assert.Throws<DropboxException>(() => new DropboxAdapter(DropboxUtils.AppKey, DropboxUtils.AppSecret, "wrong", login.Token).UploadFile(file, folder));
    }
  }
}
