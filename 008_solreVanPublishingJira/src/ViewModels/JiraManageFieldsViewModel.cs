/*
 * Screen for reviewing and editing the field list of one issue type in a project. When the view
 * loads, a coroutine merges the issue type's fields with the values and visibility saved in the
 * ProjectDataAdapter and shows them as FieldViewModel rows. Custom fields can be added, edited or
 * removed through a JiraCustomFieldViewModel dialog. Save builds a new Project snapshot and adds
 * it to the adapter. Loading and saving both run through Executor, and OnError is their shared
 * failure path: it shows the window again, reports and logs the error, and closes with false.
 */
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using solreVan.Core;
using solreVan.Core.Command;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Jira.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace solreVan.Publishing.Jira.ViewModels
{
    /// <summary>
    /// Exceptions from routed actions on this screen are passed to the OnError method.
    /// </summary>
    [Rescue("OnError")]
    internal class JiraManageFieldsViewModel : Screen, IDisposable
    {
        #region Ctor

        public JiraManageFieldsViewModel(
            IPublishingContext context,
            JiraAgent agent,
            ProjectDataAdapter setting,
            Project project,
            IssueType issueType)
        {
            // Commands are created first so bindings find them set; the lambdas only reach Fields,
            // Context and the other state when a command is invoked.
            this.InitializeCommands();
            this.DisplayName = Strings.ManageFields;
            this.Agent = agent;
            this.Setting = setting;
            this.Project = project;
            this.IssueType = issueType;
            this.Context = context;
        }

        #endregion

        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by the Project, IssueType, Agent and Fields accessors; it guards only the
        /// reference reads and writes, not the contents of the Fields collection.
        /// </summary>
        private readonly object syncObj = new object();
        private Window wndHeader;
        /// <summary>
        /// Captured on attach and passed back to ShowAfterHideBehindModal when the hidden window is
        /// shown again.
        /// </summary>
        private Size originalWndHeaderSize;
        private Project project;
        private IssueType issueType;
        private JiraAgent agent;
        private ObservableCollection<FieldViewModel> fields;
        private ProjectDataAdapter setting;
        private IPublishingContext context;
        /// <summary>
        /// Rebuilt from scratch by each save action; it is not read back when the screen loads.
        /// </summary>
        private Project projectSetting;
        private ICommand editFieldCommand;
        private ICommand deleteFieldCommand;

        #endregion

        #region Properties

        private ProjectDataAdapter Setting
        {
            get { return this.setting; }
            set { this.setting = value; }
        }

        private IPublishingContext Context
        {
            get { return this.context; }
            set { this.context = value; }
        }

        private Project Project
        {
            get
            {
                lock (this.syncObj)
                {
                    return this.project;
                }
            }

            set
            {
                lock (this.syncObj)
                {
                    this.project = value;
                }
            }
        }

        private IssueType IssueType
        {
            get
            {
                lock (this.syncObj)
                {
                    return this.issueType;
                }
            }

            set
            {
                lock (this.syncObj)
                {
                    this.issueType = value;
                }
            }
        }

        private JiraAgent Agent
        {
            get
            {
                lock (this.syncObj)
                {
                    return this.agent;
                }
            }

            set
            {
                lock (this.syncObj)
                {
                    this.agent = value;
                }
            }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get
            {
                lock (this.syncObj)
                {
                    return this.fields;
                }
            }

            set
            {
                lock (this.syncObj)
                {
                    // Reference comparison, so assigning the same collection again raises no
                    // notifications; HideActionColumn is raised too because it is derived from
                    // Fields.
                    if (this.fields != value)
                    {
                        this.fields = value;
                        this.NotifyOfPropertyChange(() => Fields);
                        this.NotifyOfPropertyChange(() => HideActionColumn);
                    }
                }
            }
        }

        /// <summary>
        /// True when Fields is null or holds no custom field: three built-in rows give true, and
        /// adding one custom row gives false. It does not watch collection changes, so callers that
        /// add or remove rows must raise its notification themselves.
        /// </summary>
        public bool HideActionColumn
        {
            get
            {
                if (this.Fields != null)
                {
                    return !this.Fields.Any(f => f.IsCustomField);
                }

                return true;
            }
        }

        public Project ProjectSetting
        {
            get { return this.projectSetting; }
            set { this.projectSetting = value; }
        }

        public ICommand EditFieldCommand
        {
            get { return this.editFieldCommand; }
            set { this.editFieldCommand = value; }
        }

        public ICommand DeleteFieldCommand
        {
            get { return this.deleteFieldCommand; }
            set { this.deleteFieldCommand = value; }
        }
        #endregion

        #region Methods

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The view must be a Window or this cast throws; the window stays hidden behind the
            // modal until loading finishes or fails.
            this.wndHeader = (Window)view;
            this.originalWndHeaderSize = new Size(this.wndHeader.Width, this.wndHeader.Height);
            WindowHelper.HideBehindModal(this.wndHeader);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Loading starts only once the view is loaded, so wndHeader and its original size are
            // already captured for the completion handler.
            Executor.Execute(

                    this.CreateLoadingFieldSettingActions(),
                    OnError);
        }

        private IEnumerable<IResult> CreateLoadingFieldSettingActions()
        {
            var loadSettingAction = new ActionResult(ctx =>
            {
                // Project, IssueType and Setting are read when the action runs, not when the
                // coroutine is created.
                return PopulateFields(this.Project.ID, this.IssueType.Fields, this.Setting);
            }, true);
            loadSettingAction.Completed += (sender, e) =>
            {
                if (e.Error == null)
                {
                    // Fields is replaced only on success; the window is shown again in either case
                    // so it never stays hidden.
                    this.Fields = loadSettingAction.Output as ObservableCollection<FieldViewModel>;
                }

                WindowHelper.ShowAfterHideBehindModal(this.wndHeader, this.originalWndHeaderSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
            };

            yield return loadSettingAction;
        }

        /// <summary>
        /// Each field of the issue type is cloned, then its saved entry (matched by FieldName)
        /// supplies Value and IsShowed. The result keeps the order of fields, and saved entries
        /// with no matching FieldName are not carried over. Fields without a saved entry get a null
        /// Value and keep the clone's IsShowed.
        /// </summary>
        private ObservableCollection<FieldViewModel> PopulateFields(string projectID, Collection<Field> fields, ProjectDataAdapter setting)
        {
            var project = setting.GetProject(projectID);
            IssueType issueTypeSetting = null;
            if (project != null && project.IssueTypes != null)
            {
                // The saved issue type is matched by the ID of this screen's IssueType.
                issueTypeSetting = project.IssueTypes.FirstOrDefault(i => i.ID == this.IssueType.ID);
            }

            var fieldsSetting = issueTypeSetting != null ? issueTypeSetting.Fields : null;
            var filteredFields = new Collection<Field>();
            foreach (var f in fields)
            {
                var fSetting = fieldsSetting == null ? null : fieldsSetting.FirstOrDefault(fS => fS.FieldName == f.FieldName);
                // Working on a clone keeps edits off the Field objects held by the issue type.
                var field = MappingUtils.Clone(f) as Field;

                if (field.AcceptedValues != null)
                {
                    // For list fields, the saved value is cast to NameIDValue and replaced by the
                    // accepted value with the same ID. For example, a saved ID "2" picks the
                    // clone's accepted value "2", or null if no longer offered.
                    field.Value = fSetting != null && fSetting.Value != null ? field.AcceptedValues.FirstOrDefault(v => v.ID == ((NameIDValue)fSetting.Value).ID) : null;
                }
                else
                {
                    field.Value = fSetting != null ? fSetting.Value : null;
                }

                field.IsShowed = fSetting != null ? fSetting.IsShowed : field.IsShowed;
                filteredFields.Add(field);
            }

            return new ObservableCollection<FieldViewModel>(filteredFields.Select(f => FieldViewModel.CopyFromModel(f)));
        }

        private void InitializeCommands()
        {
            this.EditFieldCommand = new RelayCommand(arg => this.EditField(arg));
            this.DeleteFieldCommand = new RelayCommand(arg => this.DeleteField(arg));
        }

        private void EditField(object arg)
        {
            FieldViewModel field = arg as FieldViewModel;
            // The dialog is prefilled from the row's model; a null row opens it in "new field"
            // mode.
            JiraCustomFieldViewModel jiraCustomField = this.NewJiraCustomFieldViewModel(field == null ? null : field.ToModel());
            bool? result = this.Context.ShowDialog(jiraCustomField);
            if (result.HasValue && result.Value)
            {
                // With the same type, only the id and name change, in place. A changed type
                // replaces the row with a new custom row at the same index, keeping its
                // visibility. For example, the row at index 4 is removed and the new one is
                // inserted at 4.
                if (field.Type == jiraCustomField.SelectedType)
                {
                    field.FieldId = jiraCustomField.FieldId;
                    field.FieldName = jiraCustomField.FieldName;
                }
                else
                {
                    var insertIndex = this.Fields.IndexOf(field);
                    var fieldViewModel = new FieldViewModel() { FieldId = jiraCustomField.FieldId, FieldName = jiraCustomField.FieldName, Type = jiraCustomField.SelectedType, IsCustomField = true, IsShowed = field.IsShowed };
                    this.Fields.Remove(field);
                    this.Fields.Insert(insertIndex, fieldViewModel);
                }
            }
        }

        private void DeleteField(object arg)
        {
            FieldViewModel fieldToDelete = arg as FieldViewModel;
            Fields.Remove(fieldToDelete);
            // Raised explicitly because HideActionColumn does not track collection changes.
            this.NotifyOfPropertyChange(() => HideActionColumn);
        }

        public void AddCustomField()
        {
            JiraCustomFieldViewModel jiraCustomField = this.NewJiraCustomFieldViewModel(null);
            bool? result = this.Context.ShowDialog(jiraCustomField);
            if (result.HasValue && result.Value)
            {
                // New custom fields are appended at the end and start hidden.
                this.Fields.Add(new FieldViewModel() { FieldId = jiraCustomField.FieldId, FieldName = jiraCustomField.FieldName, Type = jiraCustomField.SelectedType, IsCustomField = true, IsShowed = false });
                this.NotifyOfPropertyChange(() => HideActionColumn);
            }

        }

        private JiraCustomFieldViewModel NewJiraCustomFieldViewModel(Field field = null)
        {
            // Maps every current row's FieldId to FieldName, including the row being edited, so
            // the dialog can check ids already in use; Dictionary.Add throws on a duplicate or
            // null FieldId.
            Dictionary<string, string> usedFiledIDs = new Dictionary<string, string>();
            foreach (var f in this.Fields)
            {
                usedFiledIDs.Add(f.FieldId, f.FieldName);
            }

            // The third argument is true only when no field is given, marking the dialog as adding
            // rather than editing.
            var jCFieldVM = new JiraCustomFieldViewModel(this.Context, this.Agent, field == null, this.Project.ProjectKey, this.IssueType.ID, usedFiledIDs);

            if (field != null)
            {
                jCFieldVM.FieldId = field.FieldId;
                jCFieldVM.FieldName = field.FieldName;
                jCFieldVM.SelectedType = field.Type;
            }

            return jCFieldVM;
        }

        public void OnError(Exception exception)
        {
            // Order matters: the window hidden on attach is shown first so the error message has a
            // visible owner, then the progress indicator is cleared before reporting.
            WindowHelper.ShowAfterHideBehindModal(this.wndHeader, originalWndHeaderSize, WindowStyle.SingleBorderWindow, SizeToContent.Height); 
            Context.HideProgressIndicator();
            var result = this.Context.Error(exception.Message);
            log.Error(exception);
            // Closing with false signals that nothing was saved.
            this.TryClose(false);
        }

        public void Save()
        {
            Executor.Execute(

                    this.SaveFieldConfiguration(),
                    OnError);
        }
        public IEnumerable<IResult> SaveFieldConfiguration()
        {
            var writeSettingAction = new ActionResult(this.CreateSerializeAction(), true);
            // On success, the snapshot is added to Setting and the screen closes with true; on
            // error this handler does nothing itself.
            writeSettingAction.Completed += (sender, e) =>
            {
                if (e.Error == null)
                {
                    this.Setting.AddProject((Project)writeSettingAction.Output);
                    this.TryClose(true);
                }
            };
            yield return writeSettingAction;
        }

        /// <summary>
        /// Returns a closure that runs inside the action. It copies only the project's ID, Name and
        /// ProjectKey, plus each issue type's ID and Name. Only the edited issue type takes its
        /// fields from the current rows via ToModel; the others reuse their existing Fields
        /// collections. With issue types Bug and Task, editing Task leaves Bug's fields as loaded.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateSerializeAction()
        {
            return ctx =>
            {
                this.ProjectSetting = new Project() { ID = this.Project.ID, Name = this.Project.Name, ProjectKey = this.Project.ProjectKey };
                this.ProjectSetting.IssueTypes = new Collection<IssueType>();
                foreach (var issueType in this.Project.IssueTypes)
                {
                    var issueTypeSetting = new IssueType()
                    {
                        ID = issueType.ID,
                        Name = issueType.Name,
                        Fields = issueType.ID == this.IssueType.ID ?
                        new Collection<Field>(this.Fields.Select(fvm => fvm.ToModel()).ToList()) :
                        issueType.Fields
                    };
                    this.ProjectSetting.IssueTypes.Add(issueTypeSetting);
                }

                return ProjectSetting;
            };
        }

        public void Cancel()
        {
            // Closes with false without touching Setting, so row edits are discarded.
            this.TryClose(false);
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
