using Brarozo.Shell.Infrastructure;

namespace Brarozo.Shell.App
{
    internal static partial class Global
    {
        public static IOptionSettingsService SettingService { get; set; }
    }
}
