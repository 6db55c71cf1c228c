/*
 * Builds the window from its XAML and caps its height at 70% of the virtual screen, so 1080 gives
 * 756.
 */
using System.Windows;

namespace solreVan.Publishing.Rally.Views {
  /// <summary>
  /// Interaction logic for RallyChooseValueView.xaml
  /// </summary>
  public partial class RallyChooseValueView : Window {
    public RallyChooseValueView() {
      InitializeComponent();
      MaxHeight = SystemParameters.VirtualScreenHeight * 70 / 100;
    }
  }
}
