/*
 * Resolves the license validator into Global.LicensingAgent and validates at once, then creates
 * the update agent and runs its update check off the UI thread.
 */
namespace Brarozo.Shell
{
	using A;
	using App;
	using Services.Licensing;
	using solreVan.Core.Coroutine;

	public partial class ShellApplication
	{
		partial void ValidateLicense()
		{
			Global.LicensingAgent = _container.Resolve<LicenseValidator>();
			Global.LicensingAgent.Validate();

			// The About window waits for this answer.
			Global.UpdateAgent = new UpdateAgent();
			Executor.OnBackgroundThread(Global.UpdateAgent.CheckForUpdate);
		}
	}
}
