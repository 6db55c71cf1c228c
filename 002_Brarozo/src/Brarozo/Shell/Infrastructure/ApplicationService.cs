namespace Brarozo.Shell.Infrastructure
{
    internal class ApplicationService : IApplicationService
    {
        public bool IsSettingsModified { get; set; }

        /// <summary>
        /// Applies the proxy settings to the program's web requests.
        /// </summary>
        public void LoadOptionSettings(AppSettings settings)
        {
            global::A.O.A(settings.ProxySetting);
        }
    }
}
