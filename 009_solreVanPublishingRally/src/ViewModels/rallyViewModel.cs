/*
 * Drives the "Submit to Rally" dialog: when the view loads, a coroutine fetches the workspaces,
 * loads details for the remembered project (or the first one), then builds the workspace and
 * project view models and selects them. The remembered IDs and per-project field settings live in
 * RallySettings. Later actions can reload a project, edit its field set, pick linked Requirement
 * and TestCase values, and submit the defect through RallyServiceAdapter. A successful submit
 * saves the chosen workspace and project IDs and closes the dialog. The _loadSuccess flag
 * separates the startup phase from normal use: it gates project reloads and decides whether an
 * error closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using log4net;
using solreVan.Core.Command;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Rally.Models;

namespace solreVan.Publishing.Rally.ViewModels {
    /// <summary>
    /// Caliburn's Rescue filter sends exceptions raised by actions on this view model to OnError.
    /// </summary>
    [Rescue("OnError")]
    internal class RallyViewModel : PublishingViewModelBase {
        #region Properties

        /// <summary>
        /// Holds the view size captured before the window is hidden during loading; the
        /// data-binding action passes it back when the window is shown again.
        /// </summary>
        private Size _originalSize;

        /// <summary>
        /// Built from the publisher's additional setting values; supplies the saved WorkspaceID and
        /// ProjectID and the stored field setup for each project.
        /// </summary>
        private RallySetting RallySettings { get; set; }
        protected RallyServiceAdapter RallyServiceAdapter { get; private set; }
        public ICommand RemoveFieldValueCommand { get; set; }
        public ICommand ChooseFieldValueCommand { get; set; }

        /// <summary>
        /// Becomes true only as the last step of the initial data binding; until then errors close
        /// the dialog and LoadProjectDetails does nothing.
        /// </summary>
        private bool _loadSuccess;

        private ObservableCollection<WorkspaceViewModel> _workspaces;
        public ObservableCollection<WorkspaceViewModel> Workspaces {
            get { return _workspaces; }
            set {
                if (_workspaces != value) {
                    _workspaces = value;
                    NotifyOfPropertyChange(() => Workspaces);
                }
            }
        }

        private WorkspaceViewModel _selectedWorkspace;
        public WorkspaceViewModel SelectedWorkspace {
            get { return _selectedWorkspace; }
            set {
                if (_selectedWorkspace != value) {
                    _selectedWorkspace = value;
                    NotifyOfPropertyChange(() => SelectedWorkspace);
                }
            }
        }

        private ProjectViewModel _selectedProject;
        public ProjectViewModel SelectedProject {
            get { return _selectedProject; }
            set {
                if (_selectedProject != value) {
                    _selectedProject = value;
                    NotifyOfPropertyChange(() => SelectedProject);
                }
            }
        }

        /// <summary>
        /// fields
        /// </summary>
        private ObservableCollection<FieldViewModel> _fields;
        public ObservableCollection<FieldViewModel> Fields {
            get { return _fields; }
            set {
                if (_fields != value) {
                    _fields = value;
                    NotifyOfPropertyChange(() => Fields);
                }
            }
        }
        private readonly object _fieldsLock = new object();

        #endregion

        public RallyViewModel(IPublishingContext context, PublisherInfo publisherInfo, PublisherSettings settings, PublishingRecord record, AttachmentFunc exportAttachmentsFunc)
            : base(
                  context, 
                  publisherInfo, 
                  settings, 
                  record,
                  exportAttachmentsFunc) {
            // Commands are created before anything else so they exist whenever the view binds to
            // them.
            InitializeCommands();
            DisplayName = "Submit to Rally";
            RallySettings = new RallySetting(settings.AdditionalSettingsValues);
            // Migration runs straight after the settings object is built, before any code reads
            // its IDs or fields.
            RallySettings.MigrateSetting();
            RallyServiceAdapter = new RallyServiceAdapter(settings);
        }

        #region Handler
        protected override void OnViewAttached(object view, object context) {
            base.OnViewAttached(view, context);
            // The size is read before WindowHelper.HideBehindModal runs, so
            // ShowAfterHideBehindModal can later restore the same dimensions.
            _originalSize = new Size(View.Width, View.Height);
            WindowHelper.HideBehindModal(View);
        }

        protected override void OnViewLoaded(object view) {
            base.OnViewLoaded(view);
            // Startup loading begins only once the view has loaded, because the coroutine shows
            // its progress indicator on View.
            Executor.Execute(GetMetadata(), OnError);
        }
        #endregion

        #region Internal properties
        private void InitializeCommands() {
            //remove/choose field value commands
            RemoveFieldValueCommand = new RelayCommand(arg => RemoveFieldValue(arg));
            ChooseFieldValueCommand = new RelayCommand(arg => ChooseFieldValue(arg));
        }
        #endregion

        #region External properties
        /// <summary>
        /// The SelectedProject setter does not raise a change for this property, so the
        /// data-binding action raises it explicitly after load.
        /// </summary>
        public bool CanSubmit => SelectedProject != null;
        #endregion

        #region Coroutines
        /// <summary>
        /// Three steps run in sequence, and each uses the Output of the one before it, which is
        /// only read after the executor resumes the iterator.
        /// </summary>
        private IEnumerable<IResult> GetMetadata() {
            Context.ShowProgressIndicator(View, "Connecting to Rally...");
            var getMetadataAction = new ActionResult(CreateGetMetadataAction(), true);
            yield return getMetadataAction;
            var getProjectDetailAction = new ActionResult(CreateGetProjectDetailAction((Collection<Workspace>)getMetadataAction.Output), true);
            yield return getProjectDetailAction;
            yield return new ActionResult(CreateDataBindingAction((Collection<Workspace>)getProjectDetailAction.Output), false);
            Context.HideProgressIndicator(View);
        }
        #endregion

        #region Action creators
        private Func<ResultExecutionContext, object> CreateGetMetadataAction() {
            return context => RallyServiceAdapter.GetWorkspaces();
        }

        private Func<ResultExecutionContext, object> CreateGetProjectDetailAction(Collection<Workspace> workspaces) {
            return context => {
                // With no workspaces, no detail request is made and the empty collection passes
                // through, so no project gets selected and CanSubmit stays false.
                if (workspaces.Count > 0) {
                    // Chooses the workspace whose ID matches the saved WorkspaceID, otherwise the
                    // first one; e.g. a saved ID missing from the list falls back to
                    // workspaces[0]. Only the chosen project gets its detail fetched.
                    var workspace = workspaces.FirstOrDefault(ws => ws.ID == RallySettings.WorkspaceID) ?? workspaces[0];
                    if (workspace != null && workspace.Projects != null && workspace.Projects.Count > 0) {
                        var project = workspace.Projects.FirstOrDefault(p => p.ID == RallySettings.ProjectID) ?? workspace.Projects[0];
                        var detail = RallyServiceAdapter.GetProjectDetail(workspace.Ref, project.Ref);
                        MappingUtils.Copy(project, detail);
                    }                    
                }
                // The same collection is returned so the binding step works on the project entry
                // that was passed to MappingUtils.Copy.
                return workspaces;
            };
        }

        private Func<ResultExecutionContext, object> CreateDataBindingAction(Collection<Workspace> workspaces) {
            return context => {
                // Each workspace model is mapped to a view model, and its projects are copied into
                // ProjectViewModel instances.
                Workspaces = new ObservableCollection<WorkspaceViewModel>(workspaces
                    .Select(w => {
                        var viewmodel = MappingUtils.ToViewModel<WorkspaceViewModel>(w);
                        viewmodel.Projects = new ObservableCollection<ProjectViewModel>(w.Projects
                            .Select(p => {
                                var m = new ProjectViewModel();
                                m.CopyFromModel(p);
                                return m;
                            }));
                        return viewmodel;
                    }));
                if (Workspaces.Count > 0) {
                    // Uses the same saved-ID-or-first rule as the detail step, so the selected
                    // project is the one whose detail was fetched.
                    this.SelectedWorkspace = Workspaces.FirstOrDefault(ws => ws.ID == RallySettings.WorkspaceID) ?? Workspaces[0];
                    if (this.SelectedWorkspace != null && this.SelectedWorkspace.Projects != null && this.SelectedWorkspace.Projects.Count > 0) {
                        var project = this.SelectedWorkspace.Projects.FirstOrDefault(p => p.ID == RallySettings.ProjectID)
                                ?? this.SelectedWorkspace.Projects[0];
                        var fields = RallySettings.GetFields(project.ID);
                        // Saved fields for this project are merged into the project's field list
                        // before it is exposed through Fields, which shares SelectedProject's
                        // collection.
                        project.MergeFields(fields);
                        this.SelectedProject = project;
                        Fields = SelectedProject.Fields;
                    }
                }
                NotifyOfPropertyChange(() => CanSubmit);
                // The window becomes visible again only after all bindings are in place.
                WindowHelper.ShowAfterHideBehindModal(View, _originalSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
                // Set last, so a failure anywhere above still counts as a failed load.
                _loadSuccess = true;
                return null;
            };
        }
        #endregion

        #region Event handlers

        public override void OnError(Exception exception) {
            base.OnError(exception);
            // Before the initial load completes, any error closes the dialog with a false result;
            // after that, errors are only reported by the base class and the dialog stays open.
            if (!_loadSuccess) {
                TryClose(false);
            }
        }

        #endregion

        public void ManageFields() {
            // The dialog works on a model copy of the selected project; SelectedProject changes
            // only if the dialog returns true.
            var vm = new RallyManageFieldsViewModel(Context, RallySettings, SelectedProject.ToModel());
            if (Context.ShowDialog(vm) == true) {
                var fields = vm.ProjectSetting.Fields;
                SelectedProject.Fields = new ObservableCollection<FieldViewModel>(
                    fields.Select(f => new FieldViewModel().CopyFromModel(f))
                );
                // Fields is reassigned to the new collection so its setter raises a change
                // notification.
                Fields = SelectedProject.Fields;
            }
        }

        public void LoadProjectDetails() {
            // Calls made before the initial load completes do nothing.
            if (_loadSuccess) {
                Executor.Execute(CreateLoadingProjectDetailActions(), OnError);
            }
        }

        private IEnumerable<IResult> CreateLoadingProjectDetailActions() {
            // Any indicator still showing is hidden first, then replaced with the project-specific
            // message.
            Context.HideProgressIndicator(View);
            Context.ShowProgressIndicator(View, string.Format("Loading project {0}...", SelectedProject.Name));
            var loadingProjectAction = new ActionResult(
                ctx => RallyServiceAdapter.GetProjectDetail(SelectedWorkspace.Ref, SelectedProject.Ref), true);
            yield return loadingProjectAction;
            yield return new ActionResult(CreateBindingProjectDetailAction(loadingProjectAction.Output as Project), false);
            Context.HideProgressIndicator(View);
        }

        private Func<ResultExecutionContext, object> CreateBindingProjectDetailAction(Project project) {
            return ctx => {
                // The fetched detail is copied into the existing SelectedProject, and the saved
                // field setup for that project is merged on top.
                SelectedProject.CopyFromModel(project);
                var fields = RallySettings.GetFields(project.ID);
                SelectedProject.MergeFields(fields);
                Fields = SelectedProject.Fields;
                return null;
            };
        }

        public void RemoveFieldValue(object context) {
            var field = context as FieldViewModel;
            // Only chooser fields can be cleared; other field types are left untouched.
            if (field != null && field.Type == FieldType.Chooser) {
                field.Value = null;
                // Clearing the requirement also clears the test case, since the test case list is
                // filtered by requirement.
                if (field.FieldName == "Requirement") {
                    //reset testcase field
                    var testcaseField = SelectedProject.TestCaseField;
                    if (testcaseField != null) {
                        testcaseField.Value = null;
                    }
                }
            }
        }

        public void ChooseFieldValue(object context) {
            var field = context as FieldViewModel;
            if (field != null && field.Type == FieldType.Chooser) {
                Func<Collection<RefValue>> valueGetter = null;
                // Defaults to Requirement and switches only for the TestCase field; any other
                // chooser field name leaves valueGetter null and no dialog opens.
                var valueType = ValueType.Requirement;
                if (field.FieldName == "TestCase") {
                    valueType = ValueType.TestCase;
                    var requirementField = SelectedProject.RequirementField;
                    // The fetch is deferred until the dialog calls it. Test cases are filtered by
                    // the current requirement's Ref, or by null when no requirement is set.
                    valueGetter = () => RallyServiceAdapter.GetTestCases(
                        SelectedWorkspace.Ref, 
                        SelectedProject.Ref, 
                        (requirementField != null && requirementField.Value != null) ? requirementField.Value.Ref : null);
                }
                else if (field.FieldName == "Requirement") {
                    valueGetter = () => RallyServiceAdapter.GetRequirements(SelectedWorkspace.Ref, SelectedProject.Ref);
                }
                if (valueGetter != null) {
                    var dlgvm = new RallyChooseValueViewModel(Context, valueType, valueGetter);
                    if (Context.ShowDialog(dlgvm) == true) {
                        // The chosen item becomes the field's value, and the linked field is then
                        // adjusted.
                        field.Value = dlgvm.SelectedRefValue.Item;
                        if (dlgvm.ValueType == ValueType.TestCase) {
                            //if testcase is selected, also try to set requirement if requirement field still empty
                            var requirementField = SelectedProject.RequirementField;
                            // A requirement is filled from the chosen test case only when the
                            // requirement is still empty; an existing requirement is kept.
                            if (requirementField != null && requirementField.Value == null) {
                                requirementField.Value = RallyServiceAdapter.GetRequirementOfTestCase(dlgvm.SelectedRefValue.Item.Ref);
                            }
                        }
                        else {
                            //if requirement is selected, also try to clear the testcase field
                            var testcaseField = SelectedProject.TestCaseField;
                            // Choosing a requirement clears any test case already set, keeping the
                            // pair consistent.
                            if (testcaseField != null && testcaseField.Value != null) {
                                testcaseField.Value = null;
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<IResult> SubmitDefectCoroutine() {
            this.Context.ShowProgressIndicator(this.View, "Submitting defect...");
            //update selected tags
            var tagsField = SelectedProject.Fields.FirstOrDefault(f => f.FieldName == "Tags");
            // Refs of the selected tag values are joined with commas before publishing; e.g.
            // selected refs "a" and "b" give "a,b", and no selection gives an empty string.
            if (tagsField != null) {
                tagsField.Value = string.Join(",", tagsField.AcceptedValues
                    .Where(v => v.IsSelected).Select(v => v.Ref).ToArray());
            }

            var submitAction = new ActionResult(CreateSubmitAction(), true);
            // Only on success are the workspace and project IDs saved, so the next dialog
            // preselects them through the saved-ID lookups; the result is stored and the dialog
            // closes with true.
            submitAction.Completed += (sender, e) => {
                if (e.Error == null) {
                    RallySettings.WorkspaceID = SelectedWorkspace.ID;
                    RallySettings.ProjectID = SelectedProject.ID;
                    this.PublishingResult = (PublishingResult)submitAction.Output;
                    this.Context.HideProgressIndicator(this.View);
                    this.TryClose(true);
                }
            };
            yield return submitAction;
        }

        private Func<ResultExecutionContext, object> CreateSubmitAction() {            
            // Reads the current selection and attachments when the action runs, not when it is
            // created.
            return context => RallyServiceAdapter.Publish(PublishingRecord, SelectedWorkspace.Ref, SelectedProject.ToModel(), this.Attachments);
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
