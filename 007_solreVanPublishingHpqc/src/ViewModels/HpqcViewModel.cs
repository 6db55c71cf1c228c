/*
 * A Caliburn view model for a dialog that picks an HPQC domain and project and publishes a defect
 * record there. Once the view loads, a coroutine fetches the domains, loads details for the
 * preselected project, and then builds the domain and project view models and restores the hidden
 * window. The stored domain and project ids in the settings pick the initial selection, and
 * submitting writes the chosen ids back. Field management and per-project detail reloads change
 * the selected project's defect fields and rerun the dependence rules on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;
using solreVan.Publishing.Hpqc.Models;
using System.Windows;
using solreVan.Publishing.Contracts;
using log4net;
using System.Reflection;
using System.Windows.Controls;
using A;

namespace solreVan.Publishing.Hpqc.ViewModels
{
    /// <summary>
    /// The Rescue filter sends exceptions from routed actions to OnError, the same handler the
    /// coroutines use.
    /// </summary>
    [Rescue("OnError")]
    class HpqcViewModel : PublishingViewModelBase
    {
        #region fields and properties

        private static readonly ILog log = 
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The window size captured at attach time, reapplied when the window is shown again after
        /// the first data binding.
        /// </summary>
        private Size _originalSize;

        /// <summary>
        /// Set only at the end of the first binding step. Until then, project reloads are ignored
        /// and any error closes the dialog.
        /// </summary>
        private bool _firstInit;

        #region Hpqc API

        private A.HpqcAgent _hpqcAgent;

        protected A.HpqcAgent HpqcAgent
        {
            get { return _hpqcAgent; }
            private set { _hpqcAgent = value; }
        }

        #endregion

        #region recall setting

        /// <summary>
        /// Publisher settings that hold the last used domain and project ids, which drive the
        /// default selection and are updated after a successful submit.
        /// </summary>
        private solreVan.Publishing.Hpqc.GlobalSettings _hpqcSetting;

        private solreVan.Publishing.Hpqc.GlobalSettings HpqcSetting
        {
            get { return _hpqcSetting; }
            set { _hpqcSetting = value; }
        }
        #endregion

        #region property of HPQC

        private ObservableCollection<DomainViewModel> _domains;

        public ObservableCollection<DomainViewModel> Domains
        {
            get { return _domains; }
            set
            {
                if (_domains != value)
                {
                    _domains = value;
                    NotifyOfPropertyChange(() => Domains);
                    NotifyOfPropertyChange(() => CanSubmit);
                }
            }
        }

        /// <summary>
        /// Guards only the two selection properties below. Domains and Fields are not locked.
        /// </summary>
        private readonly Object _lock = new Object();

        private DomainViewModel _selectedDomain;

        /// <summary>
        /// A change also raises CanSubmit, because submitting needs both a domain and a project.
        /// </summary>
        public DomainViewModel SelectedDomain
        {
            get { lock (_lock) return _selectedDomain; }
            set
            {
                lock (_lock)
                {
                    if (_selectedDomain != value)
                    {
                        _selectedDomain = value;

                        NotifyOfPropertyChange(() => SelectedDomain);
                        NotifyOfPropertyChange(() => CanSubmit);
                    }
                }
            }
        }

        private ProjectViewModel _selectedProject;

        public ProjectViewModel SelectedProject
        {
            get { lock (_lock) return _selectedProject; }
            set
            {
                lock (_lock)
                {
                    if (_selectedProject != value)
                    {
                        _selectedProject = value;

                        NotifyOfPropertyChange(() => SelectedProject);
                        NotifyOfPropertyChange(() => CanSubmit);
                    }
                }
            }
        }

        private ObservableCollection<FieldViewModel> _fields;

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




        #endregion

        #endregion

        #region ctors

        public HpqcViewModel(IPublishingContext context, PublisherInfo publisherInfo,
            PublisherSettings publisherSettings, PublishingRecord record, AttachmentFunc exportAttachmentsFunc)
            : base(context, publisherInfo, publisherSettings, record, exportAttachmentsFunc)
        {
            DisplayName = A.TN.A(3749);

            // The settings are built from the publisher's additional values, and their cached
            // value is normalized before anything reads it.
            HpqcSetting = new solreVan.Publishing.Hpqc.GlobalSettings(publisherSettings.AdditionalSettingsValues);
            HpqcSetting.NormalizeComplexCacheValue();

            HpqcAgent = new A.HpqcAgent(publisherSettings);
        }

        #endregion

        #region view event handler

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Captured before the window is hidden, so the size can be restored later.
            _originalSize = new Size(View.Width, View.Height);

            // View must be a Window here, or the cast throws.
            WindowHelper.HideBehindModal((Window)View);
        }

        #endregion

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Runs the loading coroutine and routes any failure to OnError, which closes the
            // dialog while _firstInit is still false.
            Executor.Execute(GetMetadata(),
                OnError,
                null, null);
        }

        /// <summary>
        /// The steps run in order: load domains, then load project details, then bind on the view
        /// model. The progress indicator is hidden only if every step succeeds.
        /// </summary>
        IEnumerable<IResult> GetMetadata()
        {
            Context.ShowProgressIndicator(View, A.TN.A(4305));

            // Get Infos
            ActionResult action =
                new ActionResult(CreateGetMetadataAction(), true);
            // Once the coroutine resumes here, this action has finished, so the action.Output
            // passed to the next two steps is the loaded domain collection.
            yield return action;


            // Get Project Details
            yield return new ActionResult(
                CreateGetProjectDetailAction((Collection<Domain>)action.Output), true);

            // Bind Data
            yield return new ActionResult(
                CreateDataBindingAction((Collection<Domain>)action.Output), false);

            Context.HideProgressIndicator(View);
        }

        private Func<ResultExecutionContext, object> CreateGetMetadataAction()
        {
            return context =>
            {
                return HpqcAgent.LoadDomains(HpqcSetting);
            };
        }

        /// <summary>
        /// Uses the same fallback as the binding step. With stored DomainId 7 and domains 3 and 5,
        /// domain 3 is used, and the same rule picks the project within it.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateGetProjectDetailAction(Collection<Domain> domains)
        {
            return context =>
            {
                if (domains != null && domains.Count > 0)
                {
                    // find domain
                    var domain = domains.FirstOrDefault(e => e.Id == HpqcSetting.DomainId) ?? domains[0];
                    if (domain != null)
                    {
                        if (domain.Projects != null)
                        {
                            if (domain.Projects.Count > 0)
                            {
                                // find project
                                var project = domain.Projects.FirstOrDefault(e => e.Id == HpqcSetting.ProjectId) ?? domain.Projects[0];
                                if (project != null)
                                {
                                    var projectDetail = HpqcAgent.LoadProjectDetails(domain.Name, project.Name, HpqcSetting);

                                    // Copies the loaded details into the project object inside the
                                    // domain collection, so the binding step sees them without a
                                    // second fetch.
                                    MappingUtils.Copy(project, projectDetail);
                                }
                            }
                        }
                    }
                }

                return domains;
            };
        }

        private Func<ResultExecutionContext, object> CreateDataBindingAction(Collection<Domain> domains)
        {
            return context =>
            {
                // Every domain model becomes a DomainViewModel, and each of its projects becomes a
                // ProjectViewModel filled through CopyFromModel.
                Domains = new ObservableCollection<DomainViewModel>(
                    domains.Select(d =>
                                    {
                                        var domain = MappingUtils.ToViewModel<DomainViewModel>(d);
                                        domain.Projects = new ObservableCollection<ProjectViewModel>(
                                            d.Projects.Select(p =>
                                                {
                                                    var project = new ProjectViewModel();
                                                    project.CopyFromModel(p);
                                                    return project;
                                                })
                                            );
                                        return domain;
                                    })
                    );


                // domain
                if (Domains.Count > 0)
                {
                    // Setting the selections through the properties raises CanSubmit and selection
                    // change notifications.
                    SelectedDomain = Domains.FirstOrDefault(e => e.Id == HpqcSetting.DomainId) ?? Domains[0];

                    if (SelectedDomain.Projects.Count > 0)
                    {
                        SelectedProject =
                            SelectedDomain.Projects.FirstOrDefault(p => p.Id == HpqcSetting.ProjectId) ?? SelectedDomain.Projects[0];

                        // Only the selected project had its details loaded earlier, so its defect
                        // fields are the ones shown.
                        Fields = SelectedProject.DefectFields;
                    }
                }



                NotifyOfPropertyChange(() => this.CanSubmit);

                // Undoes the earlier HideBehindModal, restoring the saved size, with the height
                // fitted to content.
                WindowHelper.ShowAfterHideBehindModal((Window)View, _originalSize,
                    WindowStyle.SingleBorderWindow, SizeToContent.Height);

                // From here on, a project change reloads details and errors no longer close the
                // dialog.
                _firstInit = true;

                return null;
            };
        }

        /// <summary>
        /// True only when both a domain and a project are selected.
        /// </summary>
        public bool CanSubmit
        {
            get { return (SelectedDomain != null && SelectedProject != null); }
        }

        /// <summary>
        /// Opens the field manager for the selected project. Changes are applied only when the
        /// dialog returns true.
        /// </summary>
        public void ManageFields()
        {
            var manager = new HpqcManageFieldsViewModel(
                Context, HpqcSetting, SelectedProject.ToModel());
            var result = Context.ShowDialog(manager);

            if (result != null && result == true)
            {
                // copy the project detail to selected project
                SelectedProject.DefectFields =
                    new ObservableCollection<FieldViewModel>(
                        manager.ProjectSetting.DefectFields.Select(
                            f => FieldViewModel.CopyFromModel(f)));

                // and dependence rules
                SelectedProject.DependenceRules = manager.ProjectSetting.DependenceRules;


                // Fields is reassigned so the bound list picks up the new collection.
                Fields = SelectedProject.DefectFields;

                // Only lookup-list fields are reworked, and the dependence rule runs once for each
                // of them.
                foreach (var f in SelectedProject.DefectFields.Where(f => f.Type == FieldType.LookupList))
                {
                    // A field whose list id differs from its original id gets its accepted values
                    // rebuilt from the project's available lists.
                    if (f.OriginalID != f.ListID)
                    {
                        // SingleOrDefault throws if two available lists share the id. If no list
                        // matches, the accepted values become null.
                        LookupList list = SelectedProject.AvailableLists.SingleOrDefault(l => l.ListId == f.ListID);

                        f.AcceptedValues = list != null ? new ObservableCollection<NameIDValue>(LookupListExtension.ToNameIDValueCollection(list)) : null;
                    }

                    RunDependenceRule(f);
                }
            }


        }

        /// <summary>
        /// Applies the selected project's dependence rules to the given field, using the project's
        /// current defect fields and the fields stored in the settings for that project id.
        /// </summary>
        public void RunDependenceRule(FieldViewModel dataContext)
        {
            FieldModel.SetRuleFields(dataContext, SelectedProject.DependenceRules, SelectedProject.DefectFields, HpqcSetting.GetDefectFieldsOfProject(SelectedProject.Id));
        }

        /// <summary>
        /// Ignored until the first binding has finished.
        /// </summary>
        public void LoadProjectDetails()
        {
            if (_firstInit)
                Executor.Execute(CreateLoadingProjectDetailActions(),
                    OnError,
                    null, null);
        }

        IEnumerable<IResult> CreateLoadingProjectDetailActions()
        {
            // Clears any indicator already showing, then shows one with the selected project's
            // name formatted into the text.
            Context.HideProgressIndicator(View);
            Context.ShowProgressIndicator(View, string.Format(A.TN.A(4374), SelectedProject.Name));

            // Reads SelectedDomain and SelectedProject when the action runs, not when the
            // coroutine is created.
            var action = new ActionResult(
                new Func<ResultExecutionContext, object>(ctx =>
                {
                    return HpqcAgent.LoadProjectDetails(SelectedDomain.Name, SelectedProject.Name, HpqcSetting);
                }), true);

            yield return action;

            // route to Binding
            yield return new ActionResult(
                CreateBindingProjectDetailAction(action.Output as Project), false);

            Context.HideProgressIndicator(View);

        }

        /// <summary>
        /// If the loaded output is not a Project, null is passed here and handed to CopyFromModel.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateBindingProjectDetailAction(Project project)
        {
            return ctx =>
                {
                    SelectedProject.CopyFromModel(project);
                    Fields = SelectedProject.DefectFields;
                    return null;
                };
        }

        /// <summary>
        /// The dialog closes with true only after a successful publish. On error the handler does
        /// nothing, and the dialog stays open.
        /// </summary>
        public override IEnumerable<IResult> SubmitDefectCoroutine()
        {
            Context.ShowProgressIndicator(View, A.TN.A(4419));

            var action = new ActionResult(CreateSubmitAction(), true);

            action.Completed +=
                (sender, e) =>
                    {
                        if (e.Error == null)
                        {
                            // Saving the ids makes the next dialog preselect this domain and
                            // project.
                            HpqcSetting.ProjectId = SelectedProject.Id;
                            HpqcSetting.DomainId = SelectedDomain.Id;

                            // The agent's output is expected to be a PublishingResult, or this
                            // cast throws.
                            PublishingResult = (PublishingResult)action.Output;

                            Context.HideProgressIndicator(View);

                            TryClose(true);
                        }
                    };

            yield return action;
        }

        /// <summary>
        /// Publishes the record and attachments to the selected domain id, using the project model
        /// built from the current view model.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateSubmitAction()
        {
            return context =>
                {
                    return HpqcAgent.Publish(
                        PublishingRecord, SelectedDomain.Id, SelectedProject.ToModel(), Attachments);
                };
        }

        public override void OnError(Exception exception)
        {
            base.OnError(exception);

            // Before the first binding finishes, a failure leaves nothing usable, so the dialog
            // closes with false.
            if (!_firstInit)
                TryClose(false);
        }
    }
}
