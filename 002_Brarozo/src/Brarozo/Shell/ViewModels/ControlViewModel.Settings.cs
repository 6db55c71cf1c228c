using System.Collections.Generic;
using System.IO;
using A;
using Brarozo.Shell.App;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Properties;
using solreVan.Core.Utilities;

namespace Brarozo.Shell.ViewModels
{
    internal partial class ControlViewModel
    {
        public void ShowSettings()
        {
            Global.ShowSettings(0, SettingsSections.All);
        }

        /// <summary>
        /// Imports a settings file written by the export (the file asked for when no path is
        /// given) and saves the settings; the hot keys are registered again. False when cancelled,
        /// or when the file holds no settings, which is reported.
        /// </summary>
        public bool ShowImportSettingsForm(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                var dialog = _viewModelFactory.Resolve<IOpenFileDialogViewModel>();
                try
                {
                    dialog.Title = Resources.ImportName;
                    dialog.Filter = Resources.SettingsFileFilter;
                    dialog.CheckFileExists = true;
                    if (WindowUtils.ShowDialog(dialog) != true) return false;
                    filePath = dialog.FileName;
                }
                finally
                {
                    _viewModelFactory.Release(dialog);
                }
            }

            Dictionary<string, object> settings;
            if (!File.ReadAllText(filePath).TryToObject(out settings) || settings == null)
            {
                WindowUtils.ShowError(Resources.UnsupportedFileFormat);
                return false;
            }
            Global.SettingService.Update(settings);
            ResetHotKeys();
            return true;
        }
    }
}
