namespace Brarozo.Shell.Infrastructure
{
    /// <summary>
    /// Puts the settings into effect in the running program.
    /// </summary>
    internal interface IApplicationService
    {
        /// <summary>
        /// Set when the settings were changed, so that their next save tells the listeners.
        /// </summary>
        bool IsSettingsModified { get; set; }

        void LoadOptionSettings(AppSettings settings);
    }
}
