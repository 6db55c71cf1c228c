using A;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using log4net;
using solreVan.Core;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Jira.Models;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace solreVan.Publishing.Jira.ViewModels
{
	/// <summary>
	/// The Jira ViewModel.
	/// ViewModel for Jira, which allows user to create Issue in Jira.
	/// 
	/// The ViewModel looks quite long, but most of the member functions are for functions or properties binding and error handling. 
	/// </summary>
	[Rescue("OnError")]
    class JiraViewModel : PublishingViewModelBase, IDisposable
    {
        /// <summary>
        /// Kept as a named setting key; the MRU selection below is read through JiraSetting
        /// properties instead.
        /// </summary>
        const string preferredProjectKey = "SelectedProjectId";

        #region Private fields
        Size m_Size;
        bool m_OnViewLoadedAttached;
        readonly object m_MutextLock;
        ObservableCollection<ProjectViewModel> m_projects;
        ProjectViewModel m_selectedProject;
        ObservableCollection<IssueTypeViewModel> m_issueTypes;
        IssueTypeViewModel m_selectedIssueType;
        ObservableCollection<FieldViewModel> m_fields;
        #endregion

        #region Private properties
        ProjectDataAdapter JiraSetting { get; set; }
        JiraAgent Agent { get; set; }
        #endregion

        #region mandatory constructor
        public JiraViewModel(IPublishingContext context, 
            PublisherInfo publisherInfo,
            PublisherSettings publisherSettings, 
            PublishingRecord record,
            AttachmentFunc exportAttachmentsFunc)
            : base(context, publisherInfo, publisherSettings, record, exportAttachmentsFunc)
        {
            m_MutextLock = new object();            
            DisplayName = A.HO.A(1811);
                        
            // Settings are built from the additional publisher values; EnsureDefaults fills in any
            // missing entries before the MRU IDs are read.
            JiraSetting = new ProjectDataAdapter(publisherSettings.AdditionalSettingsValues);
            JiraSetting.LoadProjects();

            Agent = new JiraAgent(publisherSettings);
        }
		static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region ObservableCollection to be bound on user interface
		/// <summary>
		/// Collection for the list of JIRA projects
		/// 
		/// The "Projects" property would be binded to the projects combobox.
		/// </summary>
		public ObservableCollection<ProjectViewModel> Projects
        {
            get 
            {
                // The lock only guards the reference swap of the collection, not changes to the
                // collection's contents.
                lock (m_MutextLock)
                    return m_projects; 
            }
            set
            {
                lock (m_MutextLock)
                {
                    // Change notifications are raised only for a different instance, so assigning
                    // the same collection again does not refresh the binding.
                    if (m_projects != value)
                    {
                        m_projects = value;
                        NotifyOfPropertyChange(() => Projects);
                        NotifyOfPropertyChange(() => CanSubmit);
                    }
                } // lock
            }
        }

        /// <summary>
        /// Property of project currently selected on UI. This will be set when user change selection in the Projects Comboboxes. 
        /// 
        /// The propery is also used for binding project detail information
        /// </summary>
        public ProjectViewModel SelectedProject
        {
            get { return m_selectedProject; }
            set
            {
                if (m_selectedProject != value)
                {
                    m_selectedProject = value;
                    NotifyOfPropertyChange(() => SelectedProject);
                    NotifyOfPropertyChange(() => CanSubmit);
                }
            }
        }

        /// <summary>
        /// This Collection is the list for issue types of getting selected project 
        /// 
        /// Populate for IssueTypes comboboxes
        /// </summary>
        public ObservableCollection<IssueTypeViewModel> IssueTypes
        {
            get { return m_issueTypes; }
            set
            {
                if (m_issueTypes != value)
                {
                    m_issueTypes = value;
                    NotifyOfPropertyChange(() => IssueTypes);
                    NotifyOfPropertyChange(() => CanSubmit);
                }
            }
        }

        /// <summary>
        /// Propery of issue type that is being selected on UI (IssueType ComboBox)
        /// </summary>
        public IssueTypeViewModel SelectedIssueType
        {
            get 
            {
                return m_selectedIssueType; 
            }
            set
            {
                if (m_selectedIssueType != value)
                {
                    m_selectedIssueType = value;
                    NotifyOfPropertyChange(() => SelectedIssueType);
                    NotifyOfPropertyChange(() => CanSubmit);
                }
            }
        }

        /// <summary>
        /// This Property is the collection of field view model that contains the list of information about displayed field names under the main form.
        /// </summary>
        public ObservableCollection<FieldViewModel> Fields
        {
            get 
            {
                return m_fields; 
            }
            set
            {
                if (m_fields != value)
                {
                    m_fields = value;
                    NotifyOfPropertyChange(() => Fields);
                }
            }
        }
        #endregion

        #region overridden functions
        /// <summary>
        /// Save the View width and height 
        /// </summary>
        /// <param name="view"></param>
        /// <param name="context"></param>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Save it as publishing default.
            m_Size = new Size(this.View.Width, this.View.Height);

            // The window stays hidden until the metadata is bound; ShowAfterHideBehindModal
            // restores it with the size saved here.
            WindowHelper.HideBehindModal(this.View);
        }

        /// <summary>
        /// Windows Load event
        /// 
        /// 1. Parse Description and Environment information. 
        /// 2. Trigger Downloading initial metadata.
        /// </summary>
        /// <param name="view"></param>
        protected override void OnViewLoaded(Object view)
        {
            base.OnViewLoaded(view);
            // Errors from the metadata coroutine go to OnError, which closes the dialog while the
            // initial load has not completed.
            Executor.Execute(DownloadMetadata(), OnError, null, null); 
        }

        /// <summary>
        /// The coroutine that trigger downloading initial metadata.
        /// </summary>
        IEnumerable<IResult> DownloadMetadata()
        {
            this.Context.ShowProgressIndicator(this.View, A.HO.A(7128));
            var enumerateAction = new ActionResult(EnumerateProject, true);
            yield return enumerateAction;

            // Runs only after the enumerate action has completed, so its Output already holds the
            // project list; the cast assumes the agent returned a Collection<Project>, otherwise
            // an InvalidCastException reaches OnError and the dialog closes.
            yield return new ActionResult(CreateDataBindingAction((Collection<solreVan.Publishing.Jira.Models.Project>)enumerateAction.Output), false);
            Context.HideProgressIndicator(View);
        }

        /// <summary>
        /// Create an action result that executes the callback action upon completion
        /// </summary>
        /// <param name="projects"></param>
        /// <returns></returns>
        Func<ResultExecutionContext, object> CreateDataBindingAction(Collection<solreVan.Publishing.Jira.Models.Project> projects)
        {
            return ctx =>
            {
                // Populate available Jira projects on the user interface 
                Projects = new ObservableCollection<ProjectViewModel>(projects.Select(p => 
                {
                    var projectModel = new ProjectViewModel();
                    projectModel.ID = p.ID;
                    projectModel.Name = p.Name;
                    projectModel.ProjectKey = p.ProjectKey;
                    projectModel.EnvironmentInfo = Format(PublishingRecord.EnvironmentInformation);
                    return projectModel;
                }));

                // An empty project list leaves SelectedProject null, so CanSubmit stays false and
                // the window is still shown.
                if (Projects.Count > 0)
                {
                    //Select project based on MRU.
                    var project = Projects.FirstOrDefault(t => { return t.ID == JiraSetting.SelectedProjectID; }) ??
                        Projects.First();

                    ProjectViewModel projectModel = project;
                    // Only the preselected project gets its issue types and fields loaded here;
                    // projects picked later are loaded through LoadProjectDetails once
                    // m_OnViewLoadedAttached is set.
                    var projectDetails = Agent.LoadProjectDetails(projectModel.ID, projectModel.ProjectKey, projectModel.Name, JiraSetting);
                    projectModel.CopyFromModel(projectDetails);

                    // Setup User Interface
                    IssueTypeViewModel selectedIssueType = null;
                    if (projectModel.IssueTypes.Count > 0)
                    {
                        //Select issue type based on MRU.
                        selectedIssueType = projectModel.IssueTypes.FirstOrDefault(i => { return i.ID == JiraSetting.SelectedIssueTypeID; }) ??
                            projectModel.IssueTypes.First();                        
                    }

                    // binding data source                    
                    SelectedProject = projectModel;
                    IssueTypes = projectModel.IssueTypes;
                    SelectedIssueType = selectedIssueType;
                    // Assumes the preselected project has at least one issue type; with none,
                    // selectedIssueType stays null and this throws a NullReferenceException before
                    // m_OnViewLoadedAttached is set, so OnError closes the dialog.
                    Fields = selectedIssueType.Fields;
                   
                }
                NotifyOfPropertyChange(() => CanSubmit);
                WindowHelper.ShowAfterHideBehindModal(View, m_Size, WindowStyle.SingleBorderWindow, SizeToContent.Height);
                // Set last, after the initial binding, so that SelectedProject changes raised
                // during the first load do not start a second project detail download through
                // LoadProjectDetails.
                m_OnViewLoadedAttached = true;

                // No result to be bound on the user interface here.
                return null;
            };
        }

        /// <summary>
        /// Since the validation is quite simple, we use binding inside the command as a way to check whether to enable submit.
        /// </summary>
        public bool CanSubmit
        {
            // Only the project is checked; SubmitDefectCoroutine also reads SelectedIssueType.ID,
            // which assumes an issue type is selected.
            get { return SelectedProject != null; }
        }

        /// <summary>
        /// This function is the main submit command call back that invoke when user clicked Submit button. 
        /// 
        /// User is prompted with a login windows for either first time submit or when the password cache is expired.
        /// </summary>
        public override IEnumerable<IResult> SubmitDefectCoroutine()
        {
            this.Context.ShowProgressIndicator(this.View, A.HO.A(7171));
            var submitDefectAction = new ActionResult(CreateSubmitAction(), true);
            submitDefectAction.Completed += (sender, e) => 
            {               
                // The remembered project and issue type are stored and the dialog closed only on
                // success; on failure the dialog stays open with the current selection.
                if (e.Error == null)
				{
					// These IDs drive the MRU preselection the next time the dialog opens.
					JiraSetting.SelectedProjectID = SelectedProject.ID;
					JiraSetting.SelectedIssueTypeID = SelectedIssueType.ID;
					// Output holds the value returned by CreateDefect, cast here to
					// PublishingResult.
					PublishingResult = (PublishingResult)submitDefectAction.Output;
					Context.HideProgressIndicator(View);
					TryClose(true);
				}
            };
            yield return submitDefectAction;
        }

        /// <summary>
        /// Create a Submit Action result using the current user selections to create a defect in JIRA.
        /// </summary>
        Func<ResultExecutionContext, object> CreateSubmitAction()
        {
            return CreateDefect;
        }

        /// <summary>
        /// Manage the fields that appear on user interface.  This is the function for right click field label and invoke the manage field windows. 
        /// </summary>
        public void ManageFields()
        {
            var vm = new JiraManageFieldsViewModel(
                Context, 
                this.Agent,
                this.JiraSetting,
                this.SelectedProject.ToModel(), 
                this.SelectedIssueType.ToModel());

            var result = Context.ShowDialog(vm);
            // ShowDialog may return null as well as false; only an explicit true applies the new
            // field settings.
            if (true == result)
            {
                SelectedProject.CopyFromModel(vm.ProjectSetting);
				IssueTypeViewModel issueType = null;
				if (SelectedProject.IssueTypes.Count > 0)
                {
                    //Select issue type based on MRU.
                    issueType = SelectedProject.IssueTypes.FirstOrDefault(i => { return i.ID == SelectedIssueType.ID; }) ??
                        SelectedProject.IssueTypes.First();
                    
                }

                IssueTypes = SelectedProject.IssueTypes;
                SelectedIssueType = issueType;
                // Assumes the refreshed project still has at least one issue type; with none,
                // issueType is null and this throws.
                Fields = issueType.Fields;
            }
        }

        /// <summary>
        /// Load project detail when the project is selected by user.
        /// </summary>
        public void LoadProjectDetails()
        {
            // Only loads fields and issue types if you select a project in the UI after first initializing.
            if (m_OnViewLoadedAttached)
            {
                Executor.Execute(CreateLoadingProjectDetailActions(), OnError, null, null);
            }
        }

        public void LoadIssueTypeDetails()
        {
            // Clearing the issue type combobox leaves the previous fields visible rather than
            // emptying them.
            if (SelectedIssueType != null)
            {
                Fields = SelectedIssueType.Fields;
            }
        }

        /// <summary>
        /// The coroutine for project detail loading.  This is the main coroutine for retrieving and binding detail information to user interface. 
        /// </summary>
        IEnumerable<IResult> CreateLoadingProjectDetailActions()
        {
            //Hide progress indicator while selecting new project.
            Context.HideProgressIndicator(View);
            Context.ShowProgressIndicator(View, string.Format(A.HO.A(7212), SelectedProject.Name));
            var searchAction = new ActionResult(EnumerateModel, true);
            yield return searchAction;

            // The "as" cast yields null when the agent returns something else, and CopyFromModel
            // then receives null.
            yield return new ActionResult(CreateBindingProjectDetailAction(searchAction.Output as solreVan.Publishing.Jira.Models.Project), false);
            Context.HideProgressIndicator(View);
        }

        /// <summary>
        /// This function handles the binding of project detail information to user interface
        /// </summary>
        /// <param name="projectModel">The selected project Model</param>
        Func<ResultExecutionContext, object> CreateBindingProjectDetailAction(Models.Project projectModel)
        {
            return ctx =>
            {
                SelectedProject.CopyFromModel(projectModel);
                IssueTypeViewModel issueType = null;
                if (SelectedProject.IssueTypes.Count > 0)
                {
                    //Select the first issue type.
                    issueType = SelectedProject.IssueTypes[0];
                }

                IssueTypes = SelectedProject.IssueTypes;
                SelectedIssueType = issueType;
                // Throws when the project has no issue types, because issueType stays null.
                Fields = issueType.Fields;
                return null;
            };
        }
        #endregion

        #region Helper functions
        private string Format(string description)
        {
            // Null, empty or whitespace-only text is passed through unchanged, so the Replace
            // calls never run on null.
            if (string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            return description.Replace(Markers.Heading1, A.HO.A(293)).Replace(Markers.Heading2, A.HO.A(18248)).Replace(Markers.Heading3, A.HO.A(300)).Replace(Markers.Note, A.HO.A(307));
        }
        
        public override void OnError(Exception exception)
        {
            base.OnError(exception);
            // Before the initial load completes, any error leaves the dialog with nothing to work
            // with, so it is closed with a false result.
            if (!this.m_OnViewLoadedAttached)
            {
                // If the metadata cannot load, close the dialogue.
                TryClose(false);
            }
        }

        /// <summary>
        /// Dispose the Users SOAP Service.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Agent is set in the constructor; the null check covers a JiraAgent constructor that
            // threw.
            if (Agent != null)
            {
                Agent.Dispose();
            }
        }
        #endregion

        #region IResult
        private object EnumerateProject(ResultExecutionContext ctx)
        {
            // Step 1: Get Projects
            Agent.Login();
            return Agent.LoadProjects();
        }

        /// <summary>
        /// This function is for Submit Defect coroutine result handler.  
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns>Returns JIRA Issue Key</returns>
        private object CreateDefect(ResultExecutionContext ctx)
        {
            // Create a Defect
            return Agent.Publish(PublishingRecord,
                SelectedProject.ToModel(),
                SelectedIssueType.ToModel(),
                Fields.Select(vm => vm.ToModel()).ToList(),
                Attachments);
        }
        #endregion

        #region IResult
        /// <summary>
        /// This function is the coroutine function for retrieving metadata of the selected Project. 
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private object EnumerateModel(ResultExecutionContext ctx)
        {
            return Agent.LoadProjectDetails(SelectedProject.ID, SelectedProject.ProjectKey, SelectedProject.Name, JiraSetting);
        }
        #endregion
    }
}
