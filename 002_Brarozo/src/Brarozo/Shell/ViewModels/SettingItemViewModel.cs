namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// An entry of the editor's settings menu (export or import the settings); SettingsCommand
    /// tells them apart by Name.
    /// </summary>
    internal class SettingItemViewModel
    {
        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string IconUri { get; set; }
    }
}
