using System.Windows;

namespace Brarozo.Shell.Views
{
	/// <summary>
	/// Interaction logic for ProductDeactivationFailView.xaml
	/// </summary>
	public partial class ProductDeactivationFailView : Window
	{
		/// <summary>
		/// Offers Retry, OfflineDeactivation and Close, each bound by x:Name.
		/// </summary>
		public ProductDeactivationFailView()
		{
			InitializeComponent();
		}
	}
}
