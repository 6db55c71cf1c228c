/*
 * A dialog screen for editing a project's dependence rules between lookup-list defect fields. The
 * constructor copies the incoming rules into a private model collection. When the view loads,
 * BindRules builds one row view model per model rule and selects the first. Add and remove keep
 * each RuleID equal to the row's 1-based position. Choosing fields repopulates a row's matching
 * rules, or reloads the saved ones when a model rule has the same field-name pair. Save closes
 * with true only after ValidateRules passes; exceptions from actions are routed by the Rescue
 * filter to OnError, which reports, logs and closes with false.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.Screens;
using solreVan.Publishing.Hpqc.Models;
using solreVan.Publishing.Contracts;
using log4net;
using System.Reflection;
using System.Linq;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    [Rescue("OnError")]
    internal class HpqcManageDependentListsViewModel : Screen
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Window _view;
        private IPublishingContext _context;
        /// <summary>
        /// Model rules, looked up by primary and secondary field names when restoring or removing a
        /// row.
        /// </summary>
        private Collection<DependenceRule> _dependenceRules;
        public Project Project;
        /// <summary>
        /// Rows bound to the view; RuleID holds each row's 1-based position.
        /// </summary>
        private ObservableCollection<DependenceRuleViewModel> _dependenceRuleViewModels;
        private DependenceRuleViewModel _selectedDependenceRule;
        #region Constructors

        public HpqcManageDependentListsViewModel(IPublishingContext context, Project project, Collection<DependenceRule> rules)
        {
            this.DisplayName = string.Format(Resources.Resources.ManageDependentListsVM_TitleFormat, project.Name);
            Context = context;
            Project = project;
            // ToList gives a separate list, so removing rules here leaves the caller's collection
            // untouched; null input becomes an empty collection.
            _dependenceRules = (rules != null) ? new Collection<DependenceRule>(rules.ToList()) : new ObservableCollection<DependenceRule>();
        }

        #endregion Constructors

        private IPublishingContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        #region Bindable Properties for binding

        public ObservableCollection<DependenceRuleViewModel> DependenceRules
        {
            get
            {
                return _dependenceRuleViewModels;
            }
            set
            {
                if (_dependenceRuleViewModels != value)
                {
                    _dependenceRuleViewModels = value;
                    NotifyOfPropertyChange(() => DependenceRules);
                    // Caliburn re-reads the CanRemoveDependenceRule guard only on notification, so
                    // this setter and SelectedDependenceRule both raise it.
                    NotifyOfPropertyChange(() => CanRemoveDependenceRule);
                }
            }
        }

        public DependenceRuleViewModel SelectedDependenceRule
        {
            get
            {
                return _selectedDependenceRule;
            }
            set
            {
                if (_selectedDependenceRule != value)
                {
                    _selectedDependenceRule = value;
                    NotifyOfPropertyChange(() => SelectedDependenceRule);
                    NotifyOfPropertyChange(() => CanRemoveDependenceRule);
                }
            }
        }

        #endregion Bindable Properties for binding

        #region Methods

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The attached view must be a Window, or this cast throws.
            _view = (Window)view;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Rows are built only once the view has loaded.
            BindRules();
        }

        private void BindRules()
        {
            // The counter is captured by the lambda; the ObservableCollection constructor
            // enumerates Select once, so rows are numbered 1, 2, 3 in model order.
            var newRuleID = 1;
            DependenceRules = new ObservableCollection<DependenceRuleViewModel>(_dependenceRules.Select(r =>
            {
                // Each rule gets its own field list, built from lookup-list fields only. A saved
                // field name missing from it binds as null, and SingleOrDefault throws if two
                // fields share a name.
                var availableFields = new ObservableCollection<FieldViewModel>(Project.DefectFields.Where(f => f.Type == FieldType.LookupList).Select(f => FieldViewModel.CopyFromModel(f)));
                return new DependenceRuleViewModel
                {
                    RuleID = newRuleID++,
                    PrimaryField = availableFields.SingleOrDefault(f => f.Name == r.PrimaryField.Name),
                    SecondaryField = availableFields.SingleOrDefault(f => f.Name == r.SecondaryField.Name),
                    AvailableFieldList = availableFields,
                    MatchingRules = new ObservableCollection<MatchingRuleViewModel>(r.MatchingRules.Select(mr =>
                    {
                        var matchingRule = new MatchingRuleViewModel
                        {
                            PrimaryValue = mr.PrimaryValue,
                            AvailableList = new ObservableCollection<LookupList>(Project.AvailableLists),
                        };
                        // Matched by ListId against the project's lists; a list no longer
                        // available leaves SecondaryList null, which ValidateRules reports.
                        matchingRule.SecondaryList = matchingRule.AvailableList.FirstOrDefault(l => l.ListId == mr.SecondaryList.ListId);
                        return matchingRule;
                    }))
                };
            }));
            SelectedDependenceRule = DependenceRules.FirstOrDefault();
        }

        public void OnError(Exception exception)
        {
            // Clears any progress indicator before showing the error, logging it and closing the
            // dialog unsaved.
            Context.HideProgressIndicator(null);
            var dialogResult = Context.Error(exception.Message);
            Logger.Error(exception);
            TryClose(false);
        }

        public void AddDependenceRule()
        {
            DependenceRuleViewModel newDependenceRule;
            newDependenceRule = new DependenceRuleViewModel
            {
                RuleID = DependenceRules.Count + 1,
                AvailableFieldList = new ObservableCollection<FieldViewModel>(Project.DefectFields.Where(f => f.Type == FieldType.LookupList).Select(f => FieldViewModel.CopyFromModel(f))),
            };

            DependenceRules.Add(newDependenceRule);
            SelectedDependenceRule = newDependenceRule;
        }

        public bool CanRemoveDependenceRule
        {
            get
            {
                return SelectedDependenceRule != null ? true : false;
            }
        }

        public void RemoveDependenceRule(DependenceRuleViewModel dataContext)
        {
            // Matches a model rule only when both fields are set; otherwise rule stays null and
            // the later Remove(null) changes nothing.
            var rule = _dependenceRules.SingleOrDefault(r => (dataContext.PrimaryField != null && dataContext.SecondaryField != null) && (r.PrimaryField.Name == dataContext.PrimaryField.Name && r.SecondaryField.Name == dataContext.SecondaryField.Name));
            var index = DependenceRules.IndexOf(dataContext);
            // Selection moves to the previous row: removing the row at index 2 selects index 1,
            // and removing the first row clears the selection.
            if (index > 0)
            {
                SelectedDependenceRule = DependenceRules[index - 1];
            }
            else
            {
                SelectedDependenceRule = null;
            }
            dataContext.PrimaryField = null;
            dataContext.SecondaryField = null;
            DependenceRules.Remove(dataContext);
            _dependenceRules.Remove(rule);
            // Renumbering keeps RuleID equal to position: removing rule 2 of 1, 2, 3 leaves 1, 3,
            // which become 1, 2.
            for (int i = 0; i < DependenceRules.Count; i++)
            {
                DependenceRules[i].RuleID = i + 1;
            }
            NotifyOfPropertyChange(() => DependenceRules);
        }

        public void PopulateMatchingRules(DependenceRuleViewModel dependenceRule)
        {
            if (dependenceRule != null)
            {
                // RestoreDependenceRule runs for its side effect. If a model rule has the same
                // field pair, its saved matching rules are loaded. Otherwise, including while the
                // secondary field is unset, one blank matching rule is made per accepted primary
                // value.
                if (dependenceRule.PrimaryField != null && this.RestoreDependenceRule(dependenceRule) == null)
                {
                    dependenceRule.MatchingRules.Clear();
                    foreach (var value in dependenceRule.PrimaryField.AcceptedValues)
                    {
                        var matchingRule = new MatchingRuleViewModel
                        {
                            PrimaryValue = value.ID,
                            AvailableList = new ObservableCollection<LookupList>(Project.AvailableLists),
                        };
                        // SecondaryList stays null until the user picks one; the third check in
                        // ValidateRules rejects it.
                        dependenceRule.MatchingRules.Add(matchingRule);
                    }
                }
            }

        }

        public DependenceRule RestoreDependenceRule(DependenceRuleViewModel dependenceRule)
        {
            // The same name-pair lookup as in RemoveDependenceRule; returns null when either field
            // is unset or no model rule matches.
            var ruleModel = _dependenceRules.SingleOrDefault(r => (dependenceRule.PrimaryField != null && dependenceRule.SecondaryField != null) && (r.PrimaryField.Name == dependenceRule.PrimaryField.Name && r.SecondaryField.Name == dependenceRule.SecondaryField.Name));
            if (ruleModel != null)
            {

                dependenceRule.MatchingRules = new ObservableCollection<MatchingRuleViewModel>(ruleModel.MatchingRules.Select(mr =>
                {
                    // Each restored matching rule gets its own list copy, and its SecondaryList is
                    // picked from that copy by ListId.
                    var availableLists = new ObservableCollection<LookupList>(Project.AvailableLists);
                    var matchingRule = new MatchingRuleViewModel
                    {
                        PrimaryValue = mr.PrimaryValue,
                        AvailableList = availableLists,
                        SecondaryList = availableLists.SingleOrDefault(l => l.ListId == mr.SecondaryList.ListId),
                    };
                    return matchingRule;
                }));
            }
            return ruleModel;
        }

        public void Save()
        {
            string errorMessage;
            // On failure the dialog stays open, and ValidateRules has already selected the
            // offending row.
            if (!ValidateRules(out errorMessage))
            {
                var dialogResult = Context.Error(errorMessage);
            }
            else
            {
                TryClose(true);
            }
        }

        private bool ValidateRules(out string errorMessage)
        {
            // The empty-field check runs first so the later checks can read PrimaryField.Name and
            // SecondaryField.Name without null checks.
            var rule = DependenceRules.FirstOrDefault(r => r.PrimaryField == null || r.SecondaryField == null);
            if (rule != null)
            {
                SelectedDependenceRule = rule;
                errorMessage = string.Format(Resources.Resources.ManageDependentListsVM_EmptyFields, rule.RuleID);
                return false;
            }
            // A reference comparison; both fields of a row come from the same AvailableFieldList,
            // so choosing the same entry twice gives the same instance.
            var duplicateFieldRule = DependenceRules.FirstOrDefault(r => r.PrimaryField == r.SecondaryField);
            if (duplicateFieldRule != null)
            {
                SelectedDependenceRule = duplicateFieldRule;
                errorMessage = string.Format(Resources.Resources.ManageDependentListsVM_DuplicateFields, duplicateFieldRule.RuleID);
                return false;
            }
            // Reports the first row in which any primary value has no secondary list chosen.
            var emptyMatchingRules = DependenceRules.FirstOrDefault(r => r.MatchingRules.Any(mr => mr.SecondaryList == null));
            if (emptyMatchingRules != null)
            {
                SelectedDependenceRule = emptyMatchingRules;
                errorMessage = string.Format(Resources.Resources.ManageDependentListsVM_EmptyMatchingRule, emptyMatchingRules.RuleID);
                return false;
            }

            foreach (var r in DependenceRules)
            {
                // Finds later-numbered rows with the same field-name pair. For example, if rules 1
                // and 3 both pair A with B, the message names 1 and 3 and selects rule 3.
                var dependenceRulesWithTheSamePair = DependenceRules.Where(dr => r.PrimaryField.Name == dr.PrimaryField.Name && r.SecondaryField.Name == dr.SecondaryField.Name && r.RuleID < dr.RuleID);
                if (dependenceRulesWithTheSamePair.Count() > 0)
                {
                    SelectedDependenceRule = dependenceRulesWithTheSamePair.FirstOrDefault();
                    errorMessage = string.Format(Resources.Resources.AddDependentListsVM_InvalidRule, r.RuleID, SelectedDependenceRule.RuleID);
                    return false;
                }
            }

            // Reached only when every row passes all four checks, in order.
            errorMessage = string.Empty;
            return true;
        }

        public void Cancel()
        {
            // Closes with false without running any validation.
            TryClose(false);
        }
        #endregion Methods
    }
}
