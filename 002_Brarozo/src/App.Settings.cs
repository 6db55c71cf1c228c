/*
 * Resolves the option settings service, publishes it in Global.SettingService, then initializes
 * it.
 */
namespace Brarozo.Shell
{
	using App;
	using Infrastructure;

	public partial class ShellApplication
	{
		partial void InitializeSettings()
		{
			Global.SettingService = _container.Resolve<IOptionSettingsService>();
			Global.SettingService.Initialize();
		}
	}
}
