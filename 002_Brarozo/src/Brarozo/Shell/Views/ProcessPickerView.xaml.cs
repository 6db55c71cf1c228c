/*
 * Places the process picker beside the control window on initialization, choosing a side the same
 * way as the note window but with its own offsets. Once loaded, it scrolls the first selected
 * process into view. Pressing Space or Return on a list item toggles that process's selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.ViewModels;

namespace Brarozo.Shell.Views
{
	public partial class ProcessPickerView : Window
	{
		public ProcessPickerView()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);

			var controlView = App.Global.ControlView;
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
					// The left side wins when the distance from LeftToScreen to the control
					// window's Left is smaller than this window's Width.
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
				WpfUtils.SetTopAndHeight(this, CV.Top + 17.0);
				Left = num - CV.VisibleDockingWidth - Width + 33.0;
				return;
			}
			WpfUtils.SetTopAndHeight(this, CV.Top + 2.0);
			Left = num - CV.VisibleDockingWidth - Width + 49.0;
		}

		private void LocateLeft(ControlView CV)
		{
			GridLayout.RenderTransformOrigin = new Point(0.5, 0.5);
			// Mirroring happens only for left placement, because LocateRight never sets a
			// transform.
			GridLayout.RenderTransform = new ScaleTransform(-1.0, 1.0);
			if (CV.DockMode == DockMode.Floating)
			{
				WpfUtils.SetTopAndHeight(this, CV.Top + 17.0);
				Left = CV.Left + 48.0;
				return;
			}
			WpfUtils.SetTopAndHeight(this, CV.Top + 2.0);
			Left = CV.Left + 40.0;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WindowUtils.RemoveFromAltTab(this);
			// Only the first item with Selected true is scrolled to. When no item is selected,
			// nothing scrolls.
			foreach (ProcessViewModel processViewModel in ProcessListBox.Items)
			{
				if (!processViewModel.Selected)
				{
					continue;
				}
				ProcessListBox.ScrollIntoView(processViewModel);
				break;
			}
		}

		private void ItemKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space || e.Key == Key.Return)
			{
				// The sender must be a ListBoxItem whose DataContext is a ProcessViewModel, or the
				// cast throws.
				var ps = (ProcessViewModel)((ListBoxItem)sender).DataContext;
				ps.Selected = !ps.Selected;
			}
		}
	}
}
