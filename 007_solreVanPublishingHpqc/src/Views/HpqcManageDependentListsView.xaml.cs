using System.Windows;
using System.Windows.Controls;

namespace solreVan.Publishing.Hpqc.Views
{
    /// <summary>
    /// Interaction logic for HpqcManageDependentListsView.xaml
    /// </summary>
    public partial class HpqcManageDependentListsView : Window
    {
        public HpqcManageDependentListsView()
        {
            InitializeComponent();
            // The removal and the matching rules take the rule as their argument. Only a field the
            // user picks rebuilds the matching rules, not one shown when another rule is selected.
            RemoveRule.Click += (s, e) => Model.RemoveDependenceRule(Model.SelectedDependenceRule);
            SelectionChangedEventHandler picked = (s, e) => { if (e.AddedItems.Count > 0 && ((ComboBox)s).IsKeyboardFocusWithin) Model.PopulateMatchingRules(Model.SelectedDependenceRule); };
            PrimaryField.SelectionChanged += picked;
            SecondaryField.SelectionChanged += picked;
        }

        private ViewModels.HpqcManageDependentListsViewModel Model
        {
            get { return (ViewModels.HpqcManageDependentListsViewModel)DataContext; }
        }
    }
}
