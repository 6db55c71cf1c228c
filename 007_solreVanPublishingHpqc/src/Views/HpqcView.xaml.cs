using System.Windows;

using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc.Views
{
    /// <summary>
    /// Interaction logic for HpqcView.xaml
    /// </summary>
    public partial class HpqcView : Window
    {
        public HpqcView()
        {
            InitializeComponent();
            // Same cap as the manage-fields window: 70% of the virtual screen height.
            this.MaxHeight = System.Windows.SystemParameters.VirtualScreenHeight * 70 / 100;
            // A project picked by the user loads its details; a value picked in a field runs the
            // dependence rules it drives.
            Projects.SelectionChanged += (s, e) => { if (e.AddedItems.Count > 0) ((ViewModels.HpqcViewModel)DataContext).LoadProjectDetails(); };
            Fields.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) =>
            {
                var field = ((FrameworkElement)e.OriginalSource).DataContext as ViewModels.FieldViewModel;
                if (field != null) ((ViewModels.HpqcViewModel)DataContext).RunDependenceRule(field);
            }));
        }
    }
}
