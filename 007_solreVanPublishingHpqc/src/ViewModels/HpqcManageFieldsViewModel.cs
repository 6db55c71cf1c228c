/*
 * Lets the user edit the defect fields of one project as a dialog. When the view attaches, the
 * window is hidden behind a modal. Once loaded, a coroutine clones the project's fields, overlays
 * the settings saved for that project and shows the window again. Save builds a new Project from
 * the edited fields and dependence rules, stores it in the settings and closes with true. Errors
 * from the load coroutine and from actions go to OnError, which re-shows the window, reports the
 * error and closes with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using log4net;
using solreVan.Core;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Hpqc.Models;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    /// <summary>
    /// Caliburn's Rescue filter sends exceptions thrown by this screen's actions to OnError.
    /// </summary>
    [Rescue("OnError")]
    internal class HpqcManageFieldsViewModel : Screen
    {
        private Window _window;
        /// <summary>
        /// Taken before the window is hidden, so ShowAfterHideBehindModal can restore the original
        /// size.
        /// </summary>
        private Size _windowSize;
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ObservableCollection<FieldViewModel> _fields;
        private Project _project;
        private solreVan.Publishing.Hpqc.GlobalSettings _settings;
        private Collection<DependenceRule> _dependenceRules;
        private IPublishingContext _context;
        /// <summary>
        /// Stays null until Save assigns the project that was built and stored in the settings.
        /// </summary>
        private Project _projectSetting;

        public HpqcManageFieldsViewModel(IPublishingContext context, solreVan.Publishing.Hpqc.GlobalSettings settings, Project project)
        {
            DisplayName = "Manage Fields";
            _settings = settings;
            _project = project;
            _context = context;
        }

        #region Properties

        private Project Project
        {
            get { return _project; }
            set { _project = value; }
        }

        private solreVan.Publishing.Hpqc.GlobalSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        private Collection<DependenceRule> DependenceRules
        {
            get { return _dependenceRules; }
            set { _dependenceRules = value; }
        }

        private IPublishingContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get { return _fields; }

            set
            {
                if (_fields != value)
                {
                    _fields = value;
                    NotifyOfPropertyChange(() => Fields);
                }
            }
        }

        public Project ProjectSetting
        {
            get { return _projectSetting; }
            set { _projectSetting = value; }
        }

        #endregion Properties

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // The view must be a Window; any other view type throws InvalidCastException here.
            _window = (Window)view;
            _windowSize = new Size(_window.Width, _window.Height);
            WindowHelper.HideBehindModal(_window);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // OnError is passed as the error handler, so a failure while loading fields closes the
            // dialog.
            Executor.Execute(this.CreateLoadingFieldSettingActions(), OnError, null, null);
        }

        private IEnumerable<IResult> CreateLoadingFieldSettingActions()
        {
            var loadFieldSettingsAction = new ActionResult(ctx => PopulateFields(Project.Id, Project.DefectFields, Settings), true);
            loadFieldSettingsAction.Completed += (sender, e) =>
            {
                if (e.Error == null)
                {
                    // If the output is not an ObservableCollection<FieldViewModel>, the as cast
                    // leaves Fields null.
                    Fields = loadFieldSettingsAction.Output as ObservableCollection<FieldViewModel>;
                    // The rules are copied, so later edits replace this collection and leave
                    // Project.DependenceRules alone.
                    DependenceRules = Project.DependenceRules == null ? new Collection<DependenceRule>() : new Collection<DependenceRule>(Project.DependenceRules);
                }

                // Runs whether or not loading failed, so the window never stays hidden.
                WindowHelper.ShowAfterHideBehindModal(_window, _windowSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
            };

            yield return loadFieldSettingsAction;
        }

        private ObservableCollection<FieldViewModel> PopulateFields(string projectID, Collection<Field> fields, solreVan.Publishing.Hpqc.GlobalSettings setting)
        {
            // This may be null when nothing is saved for the project; the check below then treats
            // every field as having no saved setting.
            var fieldSettings = setting.GetDefectFieldsOfProject(projectID);
            var result = new Collection<Field>();
            foreach (var field in fields)
            {
                var currentField = field;
                // Editing a clone keeps Project.DefectFields unchanged until Save builds a
                // separate project.
                var copyField = MappingUtils.Clone(currentField) as Field;

                Field fieldSetting = null;
                if (fieldSettings != null)
                {
                    // Matches on both name and type. If the saved settings contain duplicates, the
                    // first match wins.
                    fieldSetting = fieldSettings.FirstOrDefault(f => f.Name == currentField.Name && f.Type == currentField.Type);
                }


                // With no saved setting, Value is cleared and IsShowed keeps the project's
                // default. With a saved setting, both come from it.
                copyField.Value = fieldSetting != null ? fieldSetting.Value : null;
                copyField.IsShowed = fieldSetting != null ? fieldSetting.IsShowed : copyField.IsShowed;

                // The saved list replaces the field's list only when the field has a list, the
                // saved list id differs from it and that list still exists in AvailableLists.
                // Otherwise the project's list is kept. SingleOrDefault throws if two lists share
                // the id.
                if (copyField.ListID != null && fieldSetting != null)
                {
                    // If list has been changed
                    if (fieldSetting.ListID != null)
                    {
                        if (copyField.ListID != fieldSetting.ListID)
                        {
                            // Set the new list
                            var targetList = Project.AvailableLists.SingleOrDefault(l => l.ListId == fieldSetting.ListID.Value);
                            if (targetList != null)
                            {
                                copyField.ListID = fieldSetting.ListID;
                                // Each list value serves as both ID and Name, so value "High"
                                // becomes { ID = "High", Name = "High" }.
                                copyField.AcceptedValues = new Collection<NameIDValue>(targetList.Values.Select(v => new NameIDValue() { ID = v, Name = v }).ToList());
                            }
                        }
                    }
                }

                result.Add(copyField);
            }

            return new ObservableCollection<FieldViewModel>(result.Select(f => FieldViewModel.CopyFromModel(f)));
        }

        #region Actions

        public bool CanSave
        {
            get { return true; }
        }
        public void Save()
        {
            // AvailableLists is shared with Project by reference, while rules and fields go into
            // new collections.
            ProjectSetting = new Project()
            {
                Id = Project.Id,
                Name = Project.Name,
                AvailableLists = Project.AvailableLists,
                DependenceRules = new Collection<DependenceRule>(DependenceRules),
                DefectFields = new Collection<Field>(this.Fields.Select(fvm => fvm.ToModel()).ToList())
            };

            Settings.SetProject(ProjectSetting);
            // Closes with true only after the settings have been updated.
            TryClose(true);
        }

        public void RunDependenceRule(FieldViewModel dataContext)
        {
            // Reapplies the current rules to the given field, using every field and the saved
            // field settings of the project.
            FieldModel.SetRuleFields(dataContext, this.DependenceRules, this.Fields, Settings.GetDefectFieldsOfProject(Project.Id));
        }

        public void ShowManageDependencyRules()
        {
            var viewModel = new HpqcManageDependentListsViewModel(Context, Project, DependenceRules);
            var result = Context.ShowDialog(viewModel);
            // The dialog result is a nullable bool; null and false both leave the rules unchanged.
            if (result != null && result == true)
            {
                this.DependenceRules = new Collection<DependenceRule>(viewModel.DependenceRules.Select(r => r.ToModel()).ToList());

                // Reset dependented list field
                foreach (var listField in this.Fields.Where(f => f.Type == FieldType.LookupList))
                {
                    // A field that is no longer a dependent field, and whose list was switched
                    // away from its original, goes back to the original list. AcceptedValues
                    // becomes null when that list is no longer available.
                    if (!FieldModel.IsDependentField(listField, this.DependenceRules))
                    {
                        if (listField.OriginalID != listField.ListID)
                        {
                            var List = Project.AvailableLists.SingleOrDefault(l => l.ListId == listField.OriginalID);
                            listField.ListID = listField.OriginalID;
                            listField.AcceptedValues = List == null ? null : new ObservableCollection<NameIDValue>(List.ToNameIDValueCollection());
                        }
                    }

                    // Every lookup list field, dependent or not, is run through the new rules.
                    RunDependenceRule(listField);
                }
            }
        }
                
        public void OnError(Exception exception)
        {
            // The window is restored first, so the dialog is visible again before the error is
            // reported and it closes.
            WindowHelper.ShowAfterHideBehindModal(_window, _windowSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
            Context.HideProgressIndicator(null);
            Context.Error(exception.Message);
            _logger.Error(exception);
            TryClose(false);
        }

        public void Cancel()
        {
            // Closes with false and writes nothing to the settings, so ProjectSetting keeps its
            // earlier value.
            TryClose(false);
        }
        #endregion Action
    }
}
