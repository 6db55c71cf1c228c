/*
 * Builds the window from its XAML and limits its height to 70% of the virtual screen, so 1000
 * gives 700.
 */
using System.Windows;

namespace solreVan.Publishing.Rally.Views {
  /// <summary>
  /// Interaction logic for RallyManageFieldsView.xaml
  /// </summary>
  public partial class RallyManageFieldsView : Window {
    public RallyManageFieldsView() {
      InitializeComponent();
      MaxHeight = SystemParameters.VirtualScreenHeight * 70 / 100;
    }
  }
}
