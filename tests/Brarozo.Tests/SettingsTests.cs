/*
 * Covers the option settings service and the conversions around it: saving and reloading through
 * the application's settings store, exporting a chosen subset and importing it onto reset
 * settings, turning legacy tracker accounts into publisher connections, upgrading old per-tracker
 * publisher settings to PublisherSettingStorage, and validating proxy and hot-key view models. The
 * tests read and write the shared Global.AppSettings and Settings.Default, so a test that changes
 * the store resets it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using A;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;
using Brarozo.Trackers.FogBugz.Models;
using solreVan;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;
using Xunit;
using Keys = System.Windows.Forms.Keys;

namespace Brarozo.Tests
{
  public class SettingsTests
  {
    private static OptionSettingsService NewService()
    {
      // With no licence file the licence counts as pro.
      return new OptionSettingsService(new ApplicationService(), new YF());
    }

    [Fact]
    public void SavedSettingIsReadBackFromTheStore()
    {
      var service = NewService();
      service.Initialize();
      var folder = "/tmp/" + Guid.NewGuid();
      // Global.AppSettings is the in-memory state that Save writes and Reload replaces.
      Global.AppSettings.DefaultSaveLocation = folder;
      Global.AppSettings.RecordHotKey = new HotKey { ModifierKeys = ModifierKeys.Shift, Key = Keys.F9 };
      service.Save();

      Global.AppSettings.DefaultSaveLocation = "changed";
      // Reload reads the store back, so the unsaved "changed" is lost and the saved folder
      // returns.
      service.Reload();

      Assert.Equal(folder, Global.AppSettings.DefaultSaveLocation);
      // The hot key survives as both its modifier and its key.
      Assert.Equal((ModifierKeys.Shift, Keys.F9), (Global.AppSettings.RecordHotKey.ModifierKeys, Global.AppSettings.RecordHotKey.Key));
    }

    [Fact]
    public void ExportedSubsetImportsOntoFreshSettings()
    {
      var service = NewService();
      service.Initialize();
      Global.AppSettings.DefaultFontType = "Courier";
      Global.AppSettings.DefaultBorderColor = System.Drawing.Color.Green;
      Global.AppSettings.PublisherConnections = new List<PublisherConnectionSetting>
      {
        new PublisherConnectionSetting
        {
          PublisherName = "Rally", ConnectionName = "team", Url = "http://127.0.0.1/rally", UserName = "ann", IsDefault = true,
          AddonSettings = new Dictionary<string, string> { { "PublisherSetting_Project", "r1" } }
        }
      };
      // Only editor settings, trackers and tracker fields are exported; output settings such as
      // the default save location stay out, as the last check shows.
      var exported = service.ToSettings(new PartialOptionSettings { IncludedEditorSettings = true, IncludedTrackers = true, IncludedTrackerFields = true });
      // As the export file holds it.
      exported = exported.ToXml().ToObject<Dictionary<string, object>>();

      // Resets the store to its defaults, and Reload then loads them, so the import lands on fresh
      // settings.
      Brarozo.Shell.Properties.Settings.Default.Reset();
      service.Reload();
      Assert.NotEqual("Courier", Global.AppSettings.DefaultFontType);

      service.Update(exported);

      Assert.Equal("Courier", Global.AppSettings.DefaultFontType);
      // Compared by ARGB value, since Color.Equals also compares the name and known-color state,
      // not only the channels.
      Assert.Equal(System.Drawing.Color.Green.ToArgb(), Global.AppSettings.DefaultBorderColor.ToArgb());
      var connection = Assert.Single(Global.AppSettings.PublisherConnections);
      // Without credentials the user name is left out; the old Rally settings come in upgraded.
      Assert.Equal(("team", "http://127.0.0.1/rally", "", true), (connection.ConnectionName, connection.Url, connection.UserName, Global.AppSettings.DefaultPublisherConnection == connection));
      // The connection's addon settings are upgraded into a storage under the connection name,
      // where PublisherSetting_Project became the foundation field Project.
      Assert.Equal("r1", Storage(new Dictionary<string, string>(connection.AddonSettings), "team").GetLastSelectedFoundationFieldAndValue("Project"));
      Assert.False(exported.ContainsKey(SettingKeys.Output.DefaultSaveLocation));
      // Reset again so later tests don't see the imported values.
      Brarozo.Shell.Properties.Settings.Default.Reset();
    }

    [Fact]
    public void LegacyTrackerAccountsBecomeConnections()
    {
      // The data contract namespace the legacy account list was written with.
      const string ns = "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings";
      var accounts = "<ArrayOfTrackers xmlns=\"" + ns + "\">"
        + "<Trackers><TrackerName>Jira</TrackerName><AccountUrl> http://127.0.0.1/jira </AccountUrl><AccountUsername>ann</AccountUsername><AccountPassword>secret</AccountPassword><IsDefault>true</IsDefault></Trackers>"
        + "<Trackers><TrackerName>Rally</TrackerName><AccountName>team</AccountName><AccountUrl>http://127.0.0.1/rally</AccountUrl><AccountUsername>bob</AccountUsername><AccountPassword>x</AccountPassword></Trackers>"
        + "</ArrayOfTrackers>";
      // Addon settings are keyed by tracker name; only Jira has any.
      var addons = new Dictionary<string, IDictionary<string, string>> { { "Jira", new Dictionary<string, string> { { "PublisherSettings", "old" } } } }.ToXml();

      var connections = LegacyConverter.ToPublisherConnectionSettings(accounts, addons);

      // A Jira account with no AccountName is named "Jira Defaults"; the Rally account keeps its
      // AccountName.
      Assert.Equal(new[] { "Jira Defaults", "team" }, connections.Select(c => c.ConnectionName));
      // The Jira URL's surrounding spaces are trimmed, and IsDefault carries over.
      Assert.Equal(("Jira", "http://127.0.0.1/jira", "ann", true), (connections[0].PublisherName, connections[0].Url, connections[0].UserName, connections[0].IsDefault));
      Assert.Equal("old", connections[0].AddonSettings["PublisherSettings"]);
      // A tracker with no addon entry gets null AddonSettings rather than an empty dictionary.
      Assert.Null(connections[1].AddonSettings);
      // An already-converted connection list gives null.
      Assert.Null(LegacyConverter.ToPublisherConnectionSettings("<ArrayOfPublisherConnectionSetting/>", ""));
    }

    [Fact]
    public void LegacyPublisherSettingsUpgradeToSettingStorage()
    {
      // FogBugz: Project becomes the last value of ixProject, and each project's saved defaults
      // become dependent settings under it.
      var fogBugz = UpgradeFactory.Upgrade("FogBugz", "fb", new Dictionary<string, string>
      {
        { "Project", "p1" },
        { "PublisherSetting_p1_SelectedCustomFields", new List<string> { "ixArea" }.ToXml() },
        { "PublisherSetting_p1_CustomFieldDefaults", new Dictionary<string, string> { { "ixArea", "a1" }, { "ixFixFor", "m1" } }.ToXml() },
        // Defaults of a project whose field choice was never saved.
        { "PublisherSetting_p2_CustomFieldDefaults", new Dictionary<string, string> { { "ixArea", "a2" } }.ToXml() }
      });
      var storage = Storage(fogBugz, "fb");
      Assert.Equal("p1", storage.GetLastSelectedFoundationFieldAndValue("ixProject"));
      // A field listed in SelectedCustomFields is shown on submission; a default with no selection
      // is kept but hidden.
      Assert.Equal(new[] { ("ixArea", "a1", true), ("ixFixFor", "m1", false) },
        storage.GetDependentFieldSettingsForField("ixProject", "p1").Select(f => (f.FieldName, f.DefaultValue, f.ShowInSubmissionScreen)));
      // p2 has defaults but no saved selection, so all its fields are hidden.
      Assert.Equal(("ixArea", "a2", false), storage.GetDependentFieldSettingsForField("ixProject", "p2").Select(f => (f.FieldName, f.DefaultValue, f.ShowInSubmissionScreen)).Single());

      // The old Jira publisher kept its settings as FogBugzSettings, written with their type name.
      var old = new FogBugzSettings { SelectedProjectId = "p2" };
      old.FieldSettings["p2"] = new Dictionary<string, Brarozo.Trackers.FogBugz.Models.FieldSetting> { { "f", new Brarozo.Trackers.FogBugz.Models.FieldSetting { Id = "7", DefaultValue = "d", IsDisplayable = true } } };
      var xml = old.ToXml();
      // Adds the serializer's type attribute inside the first tag, just before its first '>', as
      // the old Jira data carried it.
      xml = xml.Insert(xml.IndexOf('>'), " xmlns:z=\"http://schemas.microsoft.com/2003/10/Serialization/\" z:Type=\"Brarozo.Trackers.FogBugz.Models.FogBugzSettings\"");
      storage = Storage(UpgradeFactory.Upgrade("JIRA", "jira", new Dictionary<string, string> { { "PublisherSettings", xml } }), "jira");
      Assert.Equal("p2", storage.GetLastSelectedFoundationFieldAndValue("ixProject"));
      // The old field's Id, not its key "f", becomes FieldName, and IsDisplayable becomes
      // ShowInSubmissionScreen.
      Assert.Equal(("7", "d", true), storage.GetDependentFieldSettingsForField("ixProject", "p2").Select(f => (f.FieldName, f.DefaultValue, f.ShowInSubmissionScreen)).Single());

      storage = Storage(UpgradeFactory.Upgrade("Rally", "r", new Dictionary<string, string> { { "PublisherSetting_Project", "r1" }, { "PublisherSetting_State", "Open" } }), "r");
      // Rally: each PublisherSetting_ key loses its prefix and becomes a last-selected foundation
      // field.
      Assert.Equal(("r1", "Open"), (storage.GetLastSelectedFoundationFieldAndValue("Project"), storage.GetLastSelectedFoundationFieldAndValue("State")));
      // State is also stored as a dependent default under Project r1.
      Assert.Equal("Open", storage.GetDependentFieldSettingsForField("Project", "r1").Single(f => f.FieldName == "State").DefaultValue);

      // Settings already in the new form pass unchanged.
      var current = new Dictionary<string, string> { { "r", storage.ToXml() } };
      // Same instance: settings already in the new form are returned as given, not copied.
      Assert.Same(current, UpgradeFactory.Upgrade("Rally", "r", current));
    }

    /// <summary>
    /// Checks that an upgrade result holds exactly one entry, named for the connection, and parses
    /// it as PublisherSettingStorage.
    /// </summary>
    private static PublisherSettingStorage Storage(Dictionary<string, string> upgraded, string connectionName)
    {
      Assert.Equal(new[] { connectionName }, upgraded.Keys);
      Assert.True(upgraded[connectionName].TryToObject(out PublisherSettingStorage storage));
      return storage;
    }

    [Fact]
    public void ProxyWithBadPortIsRefused()
    {
      // 70000 is above the highest TCP port, 65535.
      var proxy = new ProxySetting { DetectOption = DetectOption.HTTP, Address = "127.0.0.1", Port = "70000" }.ToViewModel<ProxyViewModel>();
      Assert.NotNull(proxy.Validate());
      proxy.Port = "port";
      Assert.NotNull(proxy.Validate());
      proxy.Port = "3128";
      Assert.Null(proxy.Validate());
      // With Auto detection the port is not checked, so an empty one passes.
      proxy.DetectOption = DetectOption.Auto;
      proxy.Port = "";
      Assert.Null(proxy.Validate());
    }

    [Fact]
    public void EqualHotKeysClash()
    {
      var record = new HotKey { ModifierKeys = ModifierKeys.Control | ModifierKeys.Alt, Key = Keys.R }.ToViewModel<HotKeyViewModel>();
      var open = new HotKey { ModifierKeys = ModifierKeys.Control | ModifierKeys.Alt, Key = Keys.O }.ToViewModel<HotKeyViewModel>();
      // Same modifiers with different keys do not clash; making the keys equal does.
      Assert.False(record.HasSameUnderlyingKeys(open));
      open.Key = Keys.R;
      Assert.True(record.HasSameUnderlyingKeys(open));
    }
  }
}
