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
		/// The tabs are driven by named controls and bindings; the code here hands a connection
		/// row's buttons and the proxy password box to the model.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
			Loaded += (sender, e) => ProxyPassword.Password = Model.ProxySetting.RawPassword ?? string.Empty;
		}

		private SettingsViewModel Model
		{
			get { return (SettingsViewModel)DataContext; }
		}

		private static PublisherConnectionSettingViewModel Row(object sender)
		{
			return (PublisherConnectionSettingViewModel)((FrameworkElement)sender).DataContext;
		}

		private void SetDefaultConnection_Click(object sender, RoutedEventArgs e)
		{
			Model.SetDefaultConnection(Row(sender));
		}

		private void EditConnection_Click(object sender, RoutedEventArgs e)
		{
			Model.EditConnection(Row(sender));
		}

		private void DeleteConnection_Click(object sender, RoutedEventArgs e)
		{
			Model.DeleteConnection(Row(sender));
		}

		private void ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			Model.ProxySetting.RawPassword = ProxyPassword.Password;
		}
	}
}
