using System.Windows;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views
{
	public partial class PublisherConnectionView : Window
	{
		/// <summary>
		/// A PasswordBox does not bind, so the password is copied to and from the model here.
		/// </summary>
		public PublisherConnectionView()
		{
			InitializeComponent();
			DataContextChanged += delegate
			{
				var model = DataContext as PublisherConnectionViewModel;
				if (model != null) PasswordBox.Password = model.Password ?? "";
			};
			PasswordBox.PasswordChanged += delegate
			{
				var model = DataContext as PublisherConnectionViewModel;
				if (model != null) model.Password = PasswordBox.Password;
			};
		}
	}
}
