using System.Windows;

namespace solreVan.Publishing.Rally.Views {
  /// <summary>
  /// Interaction logic for RallyView.xaml
  /// </summary>
  public partial class RallyView : Window {
    public RallyView() {
      InitializeComponent();
      // Keeps the window below 70% of the virtual screen height, e.g. 1440 gives 1008.
      MaxHeight = SystemParameters.VirtualScreenHeight * 70 / 100;
    }

    // A chosen project loads its detail; a list emptied by a workspace change does not.
    private void OnProjectChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      if (e.AddedItems.Count > 0)
        ((ViewModels.RallyViewModel)DataContext).LoadProjectDetails();
    }
  }
}
