using System.Windows;
using System.Windows.Controls;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Properties;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views
{
	public partial class SettingsView : Window
	{
		/// <summary>
		/// No code-behind logic; both tabs are driven by named controls.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}
