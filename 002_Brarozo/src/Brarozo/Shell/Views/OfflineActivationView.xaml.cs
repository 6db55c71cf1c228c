/*
 * Only loads the XAML-defined content; the class adds no other behaviour.
 */
using System.Windows;

namespace Brarozo.Shell.Views
{
	public partial class OfflineActivationView : Window
	{
		public OfflineActivationView()
		{
			InitializeComponent();
		}
	}
}
