namespace Brarozo.Shell
{
	using App;

	public partial class ShellApplication
	{
		partial void InitializeSettings()
		{
			Global.SettingService = _container.Resolve<IOptionSettingsService>();
			Global.SettingService.Initialize();
		}
	}
}
