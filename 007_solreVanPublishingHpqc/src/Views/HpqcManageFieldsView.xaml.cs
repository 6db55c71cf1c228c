using System.Windows;

using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc.Views
{
    /// <summary>
    /// Interaction logic for HpqcManageFieldsView.xaml
    /// </summary>
    public partial class HpqcManageFieldsView : Window
    {
        public HpqcManageFieldsView()
        {
            InitializeComponent();
            // Caps the window at 70% of the height spanning all monitors, e.g. 1080 px gives 756
            // px.
            this.MaxHeight = System.Windows.SystemParameters.VirtualScreenHeight * 70 / 100;
            // A value picked in a field runs the dependence rules it drives.
            Fields.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) =>
            {
                var field = ((FrameworkElement)e.OriginalSource).DataContext as ViewModels.FieldViewModel;
                if (field != null) ((ViewModels.HpqcManageFieldsViewModel)DataContext).RunDependenceRule(field);
            }));
        }
    }
}
