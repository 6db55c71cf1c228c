using A;

namespace Brarozo.Shell.Components.Publisher.Implementation
{
	internal partial class PublishingContext
	{
		/// <summary>
		/// A tracker asked for proxy credentials: the settings window opens on its proxy tab.
		/// </summary>
		private void ShowProxyAuthenticationDialog()
		{
			App.Global.ShowSettings(4, SettingsSections.Proxy);
		}
	}
}
