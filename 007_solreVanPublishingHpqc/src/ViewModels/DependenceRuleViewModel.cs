/*
 * View model for one dependence rule, exposing as bindable properties the rule ID, a primary and a
 * secondary field, the fields offered for selection, and the matching rules. Each setter raises a
 * property-change notification through the Caliburn base class only when the new value differs.
 * ToModel converts the edited state back into a DependenceRule by asking each child view model for
 * its own model.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
using solreVan.Publishing.Hpqc.Models;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    class DependenceRuleViewModel : PropertyChangedBase
    {
        int _id;
        FieldViewModel _primary;
        FieldViewModel _secondary;
        /// <summary>
        /// Both collections start empty rather than null, so bindings and ToModel can enumerate
        /// them before anything is assigned.
        /// </summary>
        ObservableCollection<FieldViewModel> _avfl = new ObservableCollection<FieldViewModel>();
        ObservableCollection<MatchingRuleViewModel> _mrs = new ObservableCollection<MatchingRuleViewModel>();

        public DependenceRuleViewModel() : base()
        { }

        public int RuleID
        {
            get { return _id; }
            set
            {
                // Notifying only on a real change keeps bound views from refreshing on a repeated
                // assignment.
                if (_id != value)
                {
                    _id = value;
                    NotifyOfPropertyChange(() => RuleID);
                }
            }
        }

        public FieldViewModel PrimaryField
        {
            get { return _primary; }
            set
            {
                if (_primary != value)
                {
                    _primary = value;
                    NotifyOfPropertyChange(() => PrimaryField);
                }
            }
        }

        public FieldViewModel SecondaryField
        {
            get { return _secondary; }
            set
            {
                if (_secondary != value)
                {
                    _secondary = value;
                    NotifyOfPropertyChange(() => SecondaryField);
                }
            }
        }

        public ObservableCollection<FieldViewModel> AvailableFieldList
        {
            get { return _avfl; }
            set
            {
                // Replacing the collection raises this notification; adding or removing items is
                // reported by the ObservableCollection's own events instead.
                if (_avfl != value)
                {
                    _avfl = value;
                    NotifyOfPropertyChange(() => AvailableFieldList);
                }
            }
        }

        public ObservableCollection<MatchingRuleViewModel> MatchingRules
        {
            get { return _mrs; }
            set
            {
                if (_mrs != value)
                {
                    _mrs = value;
                    NotifyOfPropertyChange(() => MatchingRules);
                }
            }
        }

        /// <summary>
        /// Builds a new model from the primary and secondary fields and from each matching rule in
        /// collection order. PrimaryField and SecondaryField must be set, because ToModel is called
        /// on each directly. RuleID and AvailableFieldList are not carried into the model.
        /// </summary>
        public DependenceRule ToModel()
        {
            DependenceRule model = new DependenceRule();
            model.PrimaryField = PrimaryField.ToModel();
            model.SecondaryField = SecondaryField.ToModel();
            model.MatchingRules = new Collection<MatchingRule>(
                (from mr in MatchingRules
                 select mr.ToModel()).ToList()
            );
            return model;
        }
    }
}
