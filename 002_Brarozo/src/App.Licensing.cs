namespace Brarozo.Shell
{
	using A;
	using App;

	public partial class ShellApplication
	{
		partial void ValidateLicense()
		{
			Global.LicensingAgent = _container.Resolve<LicenseValidator>();
			Global.LicensingAgent.Validate();
		}
	}
}
