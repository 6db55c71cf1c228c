/*
 * Runs the dialog that adds a Jira custom field or edits one already included. The user types a
 * name and picks Text or Date. Save first checks the name locally against the included fields and
 * the agent's reserved names. If those checks pass, it asks the agent for the field id that
 * matches the name in the given project and issue type. A found id is stored in FieldId and the
 * dialog closes with true; an empty result leaves it open with an error, and an exception goes to
 * OnError, which closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using log4net;
using solreVan.Core;
using solreVan.Core.Coroutine;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Jira.Models;

namespace solreVan.Publishing.Jira.ViewModels
{
    /// <summary>
    /// Exceptions thrown by the view's actions are routed to OnError.
    /// </summary>
    [Rescue("OnError")]
    internal class JiraCustomFieldViewModel : Screen, IDisposable
    {
        /// <summary>
        /// Window captured in OnViewAttached; it is the owner passed to the progress indicator
        /// calls, so it is null until the view is attached.
        /// </summary>
        private Window w;
        private JiraAgent agent;
        /// <summary>
        /// Guards every read and write of agent made through the Agent property.
        /// </summary>
        private readonly object agentLock = new object();
        private bool hasError;
        private string errorMessage;
        private string fieldId;
        private string fieldName;
        private FieldType selectedType;
        private FieldType[] availableTypes;
        private string projectKey;
        private string issueTypeId;
        /// <summary>
        /// Maps field id to display name for the fields already included. Validate compares names
        /// against these values ignoring case, and in edit mode it also looks up FieldId as a key.
        /// </summary>
        private Dictionary<string, string> includedFieldIdNames;
        private IPublishingContext context;
        private bool isNew;

        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private string ProjectKey
        {
            get { return projectKey; }
            set { projectKey = value; }
        }

        private string IssueTypeId
        {
            get { return issueTypeId; }
            set { issueTypeId = value; }
        }

        private Dictionary<string, string> IncludedFieldIdNames
        {
            get { return includedFieldIdNames; }
            set { includedFieldIdNames = value; }
        }

        private IPublishingContext Context
        {
            get { return context; }
            set { context = value; }
        }

        public JiraCustomFieldViewModel(IPublishingContext context, JiraAgent agent, 
            bool isNew, string projectKey, string issuTypeId, Dictionary<string, string> includedFieldIdNames)
        {
            // The title is chosen by mode: edit when isNew is false, new otherwise.
            DisplayName = !isNew ? Properties.Resources.FIELD_EDIT_DLG_TITLE : Properties.Resources.FIELD_NEW_DLG_TITLE;
            IsNew = isNew;
            Agent = agent;
            IncludedFieldIdNames = includedFieldIdNames;
            IssueTypeId = issuTypeId;
            ProjectKey = projectKey;
            Context = context;
            SelectedType = FieldType.Text;

            // A new field gets a fresh GUID as a placeholder id. In edit mode FieldId starts null
            // and must be set to a key of IncludedFieldIdNames before Validate, which indexes the
            // dictionary with it.
            FieldId = IsNew ? Guid.NewGuid().ToString() : null;
        }

        private JiraAgent Agent
        {
            get
            {
                lock (agentLock)
                {
                    return agent;
                }
            }
            set
            {
                lock (agentLock)
                {
                    agent = value;
                }
            }
        }

        public bool IsNew
        {
            get { return isNew; }
            private set { isNew = value; }
        }

        public bool HasError
        {
            get { return hasError; }
            set
            {
                if (hasError != value)
                {
                    hasError = value;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    NotifyOfPropertyChange(() => ErrorMessage);
                }
            }
        }

        public string FieldId
        {
            get { return fieldId; }
            set
            {
                if (fieldId != value)
                {
                    fieldId = value;
                    NotifyOfPropertyChange(() => FieldId);
                    NotifyOfPropertyChange(() => CanSave);
                }
            }
        }

        public string FieldName
        {
            // The setter keeps the raw text and the getter trims it. A name of "  " therefore
            // reads as "", which disables CanSave, and Validate and the lookup always see the
            // trimmed name.
            get { return fieldName == null ? fieldName : fieldName.Trim(); }
            set
            {
                if (fieldName != value)
                {
                    fieldName = value;
                    NotifyOfPropertyChange(() => FieldName);
                    NotifyOfPropertyChange(() => CanSave);
                }
            }
        }

        public FieldType SelectedType
        {
            get { return selectedType; }
            set
            {
                if (selectedType != value)
                {
                    selectedType = value;
                    NotifyOfPropertyChange(() => SelectedType);
                }
            }
        }

        public FieldType[] AvailableTypes
        {
            get
            {
                // Built on first access and reused afterwards; only Text and Date are offered.
                availableTypes = availableTypes ?? new[]
                { FieldType.Text, FieldType.Date };
                return availableTypes;
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            w = (Window)view;
        }

        public bool CanSave
        {
            // Guard for Save under Caliburn's Can-prefix convention, so a blank or whitespace-only
            // name keeps Save disabled.
            get { return !string.IsNullOrEmpty(FieldName); }
        }

        public void Save()
        {
            // The local checks run first, so the Jira lookup and progress indicator happen only
            // when no duplicate or reserved name was found.
            Validate();
            if (!HasError)
            {
                Executor.Execute(SaveCustomField(), OnError, null, null);
            }
        }

        private IEnumerable<IResult> SaveCustomField()
        {
            // Shown before the lookup and hidden either in the completion handler or in OnError.
            Context.ShowProgressIndicator(w, Properties.Resources.VALIDATE_CUSTOMFIELD_PROGRESS);
            var saveCustomFieldResult = new ActionResult(ctx => VerifyCustomField(), true);

            saveCustomFieldResult.Completed += (sender, e) =>
            {
                // This handler acts only on a completion without an error.
                if (e.Error == null)
                {
                    Context.HideProgressIndicator(w);
                    var id = (string)saveCustomFieldResult.Output;
                    // A null or empty id is treated as no matching field, so the dialog stays open
                    // with a message naming the field.
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Replaces the current id, including a new field's GUID placeholder, with
                        // the id returned by the agent.
                        FieldId = id;
                        TryClose(true);
                    }
                    else
                    {
                        HasError = true;
                        ErrorMessage = string.Format(Properties.Resources.VALIDATE_CUSTOMFIELD_FAILED,
                            FieldName);
                    }
                }
            };

            yield return saveCustomFieldResult;
        }

        private string VerifyCustomField()
        {
            return Agent.GetFieldIdByName(FieldName, ProjectKey, IssueTypeId);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public void Validate()
        {
            if (!IsNew)
            {
                // In edit mode the error needs two things: the name must differ from this field's
                // own stored name, and it must match another included name. For example, with this
                // field stored as "Severity", renaming it to "severity" passes, but renaming it to
                // "Priority" fails when "Priority" is already included.
                HasError = !string.Equals(IncludedFieldIdNames[FieldId], FieldName, StringComparison.InvariantCultureIgnoreCase)
                    && IncludedFieldIdNames.Values.Any(f => string.Equals(f, FieldName, StringComparison.InvariantCultureIgnoreCase));    
            }
            else
            {
                // A new field may not reuse any included name, whatever its case.
                HasError = IncludedFieldIdNames.Values
                    .Any(f => string.Equals(f, FieldName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (HasError)
            {
                ErrorMessage = Properties.Resources.FIELD_EXISTS_ERROR;
                // Returns early so the duplicate message is not overwritten by the reserved-name
                // check.
                return;
            }

            // Names listed in JiraAgent.DefaultValues are reserved, compared ignoring case.
            if (JiraAgent.DefaultValues.Any(n => string.Equals(n, FieldName, StringComparison.InvariantCultureIgnoreCase)))
            {
                HasError = true;
                ErrorMessage = string.Format(Properties.Resources.FIELD_RESERVED_ERROR, FieldName);
            }
        }

        /// <summary>
        /// On any failure this hides the indicator, reports the message through the context, logs
        /// the exception and closes the dialog with false, so the user cannot retry from the same
        /// dialog.
        /// </summary>
        public void OnError(Exception exception)
        {
            Context.HideProgressIndicator(w);
            Context.Error(exception.Message);
            log.Error(exception);
            TryClose(false);
        }

        public void Dispose()
        {
        }
    }
}
