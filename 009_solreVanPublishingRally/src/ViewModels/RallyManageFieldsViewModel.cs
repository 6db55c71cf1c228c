/*
 * Lets the user edit a project's Rally field settings in a window that stays hidden behind a modal
 * until its fields have loaded. When the view is attached, the window's size is recorded and the
 * window is hidden. When the view loads, a coroutine runs PopulateFields, which merges the
 * project's field definitions with the values saved in RallySetting and wraps each one in a
 * FieldViewModel. Either the completion handler or OnError shows the window again at its recorded
 * size. Save turns the edited view models back into a Project, stores it through the settings and
 * closes with true, while Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.RoutedMessaging;

using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;

using solreVan.Publishing.Rally.Models;

using log4net;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;

namespace solreVan.Publishing.Rally.ViewModels
{
    /// <summary>
    /// Exceptions raised by this screen's actions are routed to OnError.
    /// </summary>
    [Rescue("OnError")]
    internal class RallyManageFieldsViewModel : Screen
    {
        #region Static
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Fields
        private Window _view;
        private Size _originalSize;

        private ObservableCollection<FieldViewModel> _fields;
        #endregion

        #region Constructor
        public RallyManageFieldsViewModel(IPublishingContext context, RallySetting settings, Project project)
        {
            Context = context;

            DisplayName = "Rally - Fields";
            Settings = settings;
            Project = project;
        }
        #endregion 

        #region Overrides
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            _view = (Window)view;
            // The size is captured before hiding so that ShowAfterHideBehindModal can restore it
            // later, whether loading succeeds or fails.
            _originalSize = new Size(_view.Width, _view.Height);

            WindowHelper.HideBehindModal(_view);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Passing OnError as the error callback means a failure inside the load coroutine also
            // restores the window, reports the error and closes the screen.
            Executor.Execute(CreateLoadingFieldSettingActions(), OnError, null, null);
        }
        #endregion 

        #region Private Methods
        private IEnumerable<IResult> CreateLoadingFieldSettingActions()
        {
            // PopulateFields runs inside an ActionResult, and its return value is read back from
            // Output in the Completed handler.
            var loadActionResult = new ActionResult((ctx) => PopulateFields(Project.ID, Project.Fields, Settings), true);
            loadActionResult.Completed += (sender, e) => 
            {
                if (e.Error == null)
                {
                    // Fields is set only when loading succeeded, but the window is shown again
                    // either way.
                    Fields = loadActionResult.Output as ObservableCollection<FieldViewModel>;
                }
                WindowHelper.ShowAfterHideBehindModal(_view, _originalSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
            };

            yield return loadActionResult;
        }

        private ObservableCollection<FieldViewModel> PopulateFields(long projectID, Collection<Field> fields, RallySetting setting)
        {
            var projectFields = setting.GetFields(projectID);

            var populatedFields = new Collection<Field>();

            foreach (var field in fields)
            {
                // Saved settings are matched to definitions by FieldName. If GetFields returns
                // null, no field has a match, so each Value becomes null and IsShowed keeps its
                // default.
                var projectField = projectFields != null ? projectFields.FirstOrDefault(f => f.FieldName == field.FieldName) : null;
                // Each definition is cloned so that clearing selections and editing values never
                // touch the Project's own Field objects.
                var clonedField = MappingUtils.Clone(field) as Field;
                clonedField.Value = projectField != null ? projectField.Value : null;

                if (clonedField.Value == null && clonedField.Type == FieldType.WebLink)
                {
                    // A WebLink field with no saved value gets an empty WebLink instead of null.
                    clonedField.Value = new WebLink();
                }
                // Existing selections are cleared first so that defaults copied from the
                // definition do not stay selected alongside the saved ones.
                if ((field.Type == FieldType.List) && (projectField != null) && (projectField.Value != null))
                {
                    //reset
                    foreach (var value in clonedField.AcceptedValues.Where(v => v.IsSelected))
                    {
                        value.IsSelected = false;
                    }

                    // A saved list value is a comma-separated string of Refs. For example, "a,b"
                    // selects the accepted values whose Ref is "a" or "b", and any Ref with no
                    // matching accepted value is skipped.
                    var selectedValues = ((string)projectField.Value).Split(',');
                    foreach (var selected in selectedValues)
                    {
                        var selectedField = clonedField.AcceptedValues.FirstOrDefault(v => v.Ref == selected);
                        if (selectedField != null)
                        {
                            selectedField.IsSelected = true;
                        }
                    }
                }

                // IsShowed takes the saved setting when one exists and otherwise keeps the
                // definition's value.
                clonedField.IsShowed = projectField != null ? projectField.IsShowed : clonedField.IsShowed;

                populatedFields.Add(clonedField);
            }

            return new ObservableCollection<FieldViewModel>(populatedFields.Select(f => new FieldViewModel().CopyFromModel(f)));
        }
        #endregion 

        #region Events
        public void OnError(Exception exception)
        {
            // The window is shown before the error is reported, because a load failure would
            // otherwise leave it hidden.
            WindowHelper.ShowAfterHideBehindModal(_view, _originalSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
            Context.HideProgressIndicator(null);
            Context.Error(exception.Message);

            Logger.Error(exception);

            TryClose(false);
        }
        #endregion

        #region Properties
        private RallySetting Settings { get; set; }
        private Project Project { get; set; }

        protected IPublishingContext Context { get; private set; }
        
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

        public Project ProjectSetting { get; private set; }
        #endregion 

        #region Commands
        public bool CanSave
        {
            get
            {
                return true;
            }
        }

        public void Save()
        {
            // Only the field named "Tags" has its selections written back to Value, as a
            // comma-joined list of Refs in the format PopulateFields splits. For example, selected
            // Refs "x" and "z" give "x,z".
            var tags = Fields.FirstOrDefault(f => f.FieldName == "Tags");

            if (tags != null)
            {
                tags.Value = string.Join(",", tags.AcceptedValues
                                                .Where(v => v.IsSelected)
                                                .Select(v => v.Ref)
                                                .ToArray()); 
            }

            // The new Project copies its identity from the original and takes its fields from the
            // edited view models. It is kept in ProjectSetting, which stays readable after the
            // screen closes.
            ProjectSetting = new Project()
            {
                ID = this.Project.ID,
                Ref = this.Project.Ref,
                Name = this.Project.Name,
                Fields = new Collection<Field>(Fields.Select(f => f.ToModel()).ToList())
            };

            Settings.SaveFieldSettings(ProjectSetting);

            // Closing with true follows the save, while Cancel and OnError close with false.
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
        #endregion 
    }
}
