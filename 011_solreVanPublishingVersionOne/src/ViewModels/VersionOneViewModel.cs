/*
 * Drives a dialog that publishes a record as an issue to VersionOne. When the view loads, the
 * GetMetadata coroutine first refreshes the cached default fields if the stored URL differs and
 * fetches the projects, then shows the window, then selects the last used or first project, and
 * the SelectedProject setter rebuilds Fields. SubmitDefectCoroutine sends the record, attachments,
 * project and fields through the adapter. It then stores the project id and closes. The shared
 * Settings dictionary carries the cached field XML and the last project id between these steps and
 * the ManageFields dialog.
 */
using System;
using System.Linq;
using log4net;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Filters;
using solreVan.Publishing.VersionOne.Models;
using PublishingResult = solreVan.Publishing.Contracts.PublishingResult;

namespace solreVan.Publishing.VersionOne.ViewModels
{
    /// <summary>
    /// Errors raised from actions are routed to OnError.
    /// </summary>
    [Rescue("OnError")]
    internal class VersionOneViewModel : PublishingViewModelBase, IDisposable
    {
        /// <summary>
        /// Written after a successful submit and read when binding, so the next dialog preselects
        /// the same project.
        /// </summary>
        private const string VERSIONONE_LASTSELECTEDPROJECTID_KEY = "VersionOne_SelectedProjectId";
        /// <summary>
        /// The default field whose value (a member's token) becomes the defect's owner.
        /// </summary>
        public const string OwnerFieldName = "Owner";
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards Adapter, SelectedProject and Settings; the lock is reentrant, so the
        /// SelectedProject setter can call LoadFields, which reads SelectedProject and Settings
        /// again on the same thread.
        /// </summary>
        private readonly object propertyLock = new object();

        private VersionOneConnector _adapter;
        /// <summary>
        /// The adapter to VersionOne
        /// </summary>
        private VersionOneConnector Adapter
        {
            get { lock (propertyLock) { return _adapter; } }
            set { lock (propertyLock) { _adapter = value; } }
        }

        private Size storedSize;
        /// <summary>
        /// Becomes true only when metadata loading succeeds; until then any error closes the
        /// dialog.
        /// </summary>
        private bool canClose;


        private ObservableCollection<ProjectItem> _projects = new ObservableCollection<ProjectItem>();
        public ObservableCollection<ProjectItem> Projects
        {
            get { return _projects; }
            set
            {
                // Replacing the list also re-raises CanSubmit, which the view binds to the submit
                // action.
                if (_projects != value)
                {
                    _projects = value;
                    NotifyOfPropertyChange(() => Projects);
                    NotifyOfPropertyChange(() => CanSubmit);
                }
            }
        }

        private ObservableCollection<FieldViewModel> _fields;
        public ObservableCollection<FieldViewModel> Fields
        {
            set
            {
                if (_fields != value)
                {
                    _fields = value;
                    NotifyOfPropertyChange(() => Fields);
                }
            }
            get { return _fields; }
        }

        private ProjectItem _selectedProject;
        public ProjectItem SelectedProject
        {
            get { lock (propertyLock) return _selectedProject; }
            set
            {
                lock (propertyLock)
                {
                    // Setting the same project again does nothing, so fields are not reloaded.
                    if (_selectedProject != value)
                    {
                        _selectedProject = value;

                        // Fields are rebuilt for the new project before the selection change is
                        // announced.
                        LoadFields();

                        NotifyOfPropertyChange(() => SelectedProject);
                    }
                }
            }
        }

        public Dictionary<string, string> Settings
        {
            // Reads and writes go straight to the publisher's stored AdditionalSettingsValues, so
            // cached fields and the last project id persist with them.
            get { lock (propertyLock) return PublisherSettings.AdditionalSettingsValues; }
            protected set { lock (propertyLock) PublisherSettings.AdditionalSettingsValues = value; }
        }

        public bool CanSubmit
        {
            get { return SelectedProject != null; }
        }

        public VersionOneViewModel(IPublishingContext context, PublisherInfo publisherInfo, PublisherSettings publisherSettings, PublishingRecord record, AttachmentFunc exportAttachmentsFunc)
            : base(context, publisherInfo, publisherSettings, record, exportAttachmentsFunc)
        {
            DisplayName = "Publisher to VersionOne";
            // One connector per dialog, built from the same publisher settings the fields are
            // keyed by.
            Adapter = new VersionOneConnector(PublisherSettings);
        }

        public override void OnError(Exception exception)
        {
            base.OnError(exception);

            // An error before metadata loads closes the dialog with false; after a successful load
            // the dialog stays open.
            if (!canClose)
            {
                TryClose(false);
            }
        }

        public override IEnumerable<IResult> SubmitDefectCoroutine()
        {
            if (SelectedProject == null)
            {
                throw new PublishingException("At least one project is required, please update your project configuration.");
            }

            Context.ShowProgressIndicator(View, "Preparing your issue...");

            var submitDefect = new ActionResult(CreateSubmitDefectAction(), true);
            // Only on success is the project id saved, the output taken as the PublishingResult
            // and the dialog closed with true; on error none of these run.
            submitDefect.Completed += (sender, e) =>
            {
                if (e.Error == null)
                {
                    // Save settings for the next loading
                    Settings[VERSIONONE_LASTSELECTEDPROJECTID_KEY] = SelectedProject.Id;
                    PublishingResult = (PublishingResult)submitDefect.Output;
                    Context.HideProgressIndicator(View);
                    TryClose(true);
                }
            };

            yield return submitDefect;

        }

        private Func<ResultExecutionContext, object> CreateSubmitDefectAction()
        {
            return context =>
            {
                // Each field view model is turned back into a Field model, so the user's edits are
                // sent with the issue.
                return Adapter.PublishIssue(PublishingRecord, Attachments, SelectedProject, Fields.ToList().Select(f => f.ToModel<Field>()).ToList());

            };
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // Captured before the window is hidden, so ShowAfterHideBehindModal can restore this
            // size later.
            storedSize = new Size(View.Width, View.Height);
            WindowHelper.HideBehindModal(View);
        }

        /// <summary>
        /// Initialization after View has been laid out
        /// </summary>
        /// <param name="view">The loaded view</param>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Runs the loading coroutine with OnError as its error handler.
            Executor.Execute(GetMetadata(), OnError, null, null);
        }

        private void LoadFields()
        {
            try
            {
                // Only fields marked displayable are shown, taken from the project's entry or else
                // the default one.
                var fields = new ObservableCollection<FieldViewModel>
                             (FieldViewModelUtils.BuildFieldViewModels(SelectedProject, PublisherSettings, Settings, FieldViewModelUtils.DefaultConfigPath, true));
                Fields = fields;
                // Lets the window grow or shrink in height to fit the new field list.
                View.SizeToContent = SizeToContent.Height;
            }
            catch (Exception ex)
            {
                throw new PublishingException("Load custom fields failed", ex);
            }
        }

        /// <summary>
        /// Load the field metadata and the available projects
        /// </summary>
        private IEnumerable<IResult> GetMetadata()
        {
            Context.ShowProgressIndicator(View, "Loading available projects...");

            var getMetadata = new ActionResult(CreateGetMetadataAction(), true);
            getMetadata.Completed += AfterGetMetadata;

            // Steps run in order: projects exist before the window is shown and before a project
            // is selected, and the progress indicator hides last.
            yield return getMetadata;

            WindowHelper.ShowAfterHideBehindModal(View, storedSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);

            yield return new ActionResult(CreateDataBindingAction(), false);

            Context.HideProgressIndicator(View);

        }

        private Func<ResultExecutionContext, object> CreateGetMetadataAction()
        {
            return context =>
            {
                // Defaults are reloaded only when the URL changed or the cache is empty;
                // CleanSetting then also blanks every per-project field entry and the last project
                // id, since those keys contain "VersionOne_".
                if (!FieldViewModelUtils.IsLoadedForUrl(Settings, PublisherSettings.Url))
                {
                    FieldViewModelUtils.CleanSetting(Settings);
                    LoadDefaultFields();
                }

                Projects = Adapter.GetVersionOneProjects();

                return null;
            };
        }

        private void LoadDefaultFields()
        {
            // Loads every field without filtering, fills dropdowns with accepted values from the
            // server, then caches the XML with the URL so IsLoadedForUrl succeeds next time.
            var fields = FieldViewModelUtils.LoadFieldsFromFile(FieldViewModelUtils.DefaultConfigPath).ToList();
            foreach (var field in fields)
            {
                if (field.Type == FieldType.Dropdown)
                {
                    field.AcceptedValues = new ObservableCollection<AcceptedValue>(Adapter.GetAcceptedValues(field.ListType));
                }
            }

            Settings[FieldViewModelUtils.DefaultFieldsSettingsEndpoint] = fields.Select(f => f.ToModel<Field>()).ToList().ToXml();
            Settings[FieldViewModelUtils.LoadedUrlEndpoint] = PublisherSettings.Url;
        }

        private Func<ResultExecutionContext, object> CreateDataBindingAction()
        {
            return context =>
            {
                if (Projects.Count > 0)
                {
                    // GetSettingValue gives null for a missing key, so no id matches and the first
                    // project is used; a stored id "12" absent from the list also falls back to
                    // Projects[0].
                    var selectedProject = Projects.FirstOrDefault(project => project.Id == GetSettingValue(VERSIONONE_LASTSELECTEDPROJECTID_KEY)) ?? Projects[0];
                    SelectedProject = selectedProject;
                }

                return null;

            };
        }

        /// <summary>
        /// Avoids a KeyNotFoundException when no project was ever saved.
        /// </summary>
        private string GetSettingValue(string key)
        {
            if (!Settings.ContainsKey(key))
            {
                return null;
            }
            return Settings[key];
        }

        public void ManageFields()
        {
            // The manage dialog works on the same Settings dictionary, so after it returns true
            // LoadFields picks up its saved field definitions.
            var manageFields = new ManageFieldsViewModel(Context, Adapter, SelectedProject, Settings);

            var result = Context.ShowDialog(manageFields);

            if (result ?? false)
            {
                LoadFields();
            }
        }

        private void AfterGetMetadata(object sender, ResultCompletionEventArgs e)
        {
            if (e.Error == null)
            {
                canClose = true;
            }
        }
    }
}
