/*
 * Places the note window beside the control window when it initializes. Right or Left dock mode
 * picks that side directly. Any other mode picks the left only when less room than this window's
 * Width lies between the control window's Left and LeftToScreen. Floating and docked modes use
 * different offsets.
 */
using System.Windows;
using System.Windows.Media;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views
{
	public partial class NoteView : Window
	{
		public NoteView()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);

			var controlView = App.Global.ControlView;
			Left = controlView.Left - Width + 40;
			switch (controlView.DockMode)
			{
				case DockMode.Right:
					LocateRight(controlView);
					return;
				case DockMode.Left:
					LocateLeft(controlView);
					return;
				default:
					double leftToScreen = controlView.LeftToScreen;
					// Example: Left 150, LeftToScreen 0 and Width 200 give 150 < 200, so the note
					// goes on the left.
					if (controlView.Left - leftToScreen < Width)
					{
						LocateLeft(controlView);
					}
					else
					{
						LocateRight(controlView);
					}
					return;
			}
		}

		private void LocateRight(ControlView CV)
		{
			double num = CV.Left + CV.Width;
			if (CV.DockMode == DockMode.Floating)
			{
				WpfUtils.SetTopAndHeight(this, CV.Top + 51.0);
				Left = num - CV.VisibleDockingWidth - Width + 48.0;
				return;
			}
			WpfUtils.SetTopAndHeight(this, CV.Top + 35.0);
			// Docked example: CV Left 1000, Width 300, VisibleDockingWidth 60 and note Width 200
			// give 1300 - 60 - 200 + 64 = 1104.
			Left = num - CV.VisibleDockingWidth - Width + 64.0;
		}

		private void LocateLeft(ControlView CV)
		{
			GridLayout.RenderTransformOrigin = new Point(0.5, 0.5);
			// Scaling X by -1 around the grid's centre mirrors its content horizontally in place.
			GridLayout.RenderTransform = new ScaleTransform(-1.0, 1.0);
			if (CV.DockMode == DockMode.Floating)
			{
				WpfUtils.SetTopAndHeight(this, CV.Top + 51.0);
				Left = CV.Left + 54.0;
				return;
			}
			WpfUtils.SetTopAndHeight(this, CV.Top + 35.0);
			Left = CV.Left + 46.0;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WindowUtils.RemoveFromAltTab(this);
		}
	}
}
