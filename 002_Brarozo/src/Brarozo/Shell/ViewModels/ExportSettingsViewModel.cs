/*
 * Lets the user pick which groups of settings to export, then writes the settings service's XML
 * for that selection to a file chosen in a save dialog.
 */
using System.IO;
using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Properties;
using solreVan.Core.Utilities;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Exports the chosen parts of the settings to a file, which ShowImportSettingsForm reads back.
    /// Credentials and the trackers' field settings are left out unless asked for.
    /// </summary>
    internal class ExportSettingsViewModel : Screen
    {
        private readonly IOptionSettingsService _settingService;

        public ExportSettingsViewModel(IOptionSettingsService settingService)
        {
            _settingService = settingService;
            DisplayName = Resources.ExportName;
            // The six groups set here all start selected, so exporting without changes includes
            // each of them.
            Options = new PartialOptionSettings
            {
                IncludedEditorSettings = true,
                IncludedOutputSettings = true,
                IncludedHotkeys = true,
                IncludedSystemInfo = true,
                IncludedTrackers = true,
                IncludedProxy = true
            };
        }

        public PartialOptionSettings Options { get; private set; }

        public void Export()
        {
            var result = WindowUtils.ShowSaveAsDialog(Resources.SettingsFileName, Resources.SettingsFileFilter, Resources.ExportName);
            // A cancelled dialog returns null, so nothing is written and the window stays open.
            if (result == null) return;

            // WriteAllText replaces any file already at that path; if the write throws, TryClose
            // is not reached and the window stays open.
            File.WriteAllText(result.FileName, _settingService.ToSettings(Options).ToXml());
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
