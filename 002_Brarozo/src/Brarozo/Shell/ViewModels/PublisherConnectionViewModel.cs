using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Components.Publisher.Implementation;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Properties;
using Brarozo.Shell.Views;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using log4net;

namespace Brarozo.Shell.ViewModels
{
    using Caliburn.PresentationFramework.Filters;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Exceptions thrown from this view model's Caliburn actions are routed to OnError, which stops
    /// the spinner, shows the message and logs it.
    /// </summary>
    [Rescue("OnError")]
    internal class PublisherConnectionViewModel : BaseWindowViewModel<PublisherConnectionView>
    {
        private readonly A.IPublishingPluginHost publisherPluginHost;

        public PublisherConnectionViewModel(A.IPublishingPluginHost publisherPluginHost)
        {
            this.publisherPluginHost = publisherPluginHost;
        }
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ObservableCollection<PublisherInfoViewModel> publisherInfos;

        private PublisherInfoViewModel selectedPublisherInfo;
        private string connectionName;

        private string url;
        private string userName;
        private string password;
        private Brush messageBrush;

        private string statusImage;
        private string statusMessage;

        private IList<PublisherConnectionSettingViewModel> currentPublisherConnections;

        private EditMode editMode;

        private PublisherConnectionSettingViewModel editingConnection;

        public IList<PublisherConnectionSettingViewModel> CurrentPublisherConnections
        {
            get { return currentPublisherConnections; }
            set { currentPublisherConnections = value; }
        }

        public EditMode EditMode
        {
            get { return editMode; }
            set { editMode = value; }
        }

        public PublisherConnectionSettingViewModel EditingConnection
        {
            get { return editingConnection; }
            set { editingConnection = value; }
        }

        /// <summary>
        /// In Edit mode EditingConnection must be set before the view loads, since both the title
        /// and the initial provider selection read it.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            DisplayName = EditMode == EditMode.Add
                ? Resources.PublisherConnectionView_OnViewLoaded_Add_New_Connection
                : string.Format(Resources.PublisherConnectionView_OnViewLoaded_Edit__0__Connection, EditingConnection.ConnectionName);

            InitializeConnections();
        }

        /// <summary>
        /// The provider list is rebuilt from the installed plugins on every load. In Add mode the
        /// first provider is preselected, or none if no plugins are installed.
        /// </summary>
        private void InitializeConnections()
        {
            var publishers = publisherPluginHost.Publishers;
            var publisherInfoViewModels = publishers.Select(p => p.GetMetadata()).Select(publisherInfo => PublisherInfoViewModel.ToViewModel(publisherInfo));
            PublisherInfos = new ObservableCollection<PublisherInfoViewModel>(publisherInfoViewModels.ToList());

            if (EditMode == EditMode.Add)
            {
                SelectedPublisherInfo = PublisherInfos.Count > 0 ? PublisherInfos[0] : null;
            }
            else
            {
                // Throws ApplicationException when the edited connection names a provider that is
                // not installed.
                SelectConnection(EditingConnection);
            }
        }

        public ObservableCollection<PublisherInfoViewModel> PublisherInfos
        {
            get { return publisherInfos; }
            set
            {
                if (publisherInfos == value) return;
                publisherInfos = value;
                NotifyOfPropertyChange(() => PublisherInfos);
            }
        }

        public PublisherInfoViewModel SelectedPublisherInfo
        {
            get { return selectedPublisherInfo; }
            set
            {
                // Reselecting the same provider returns early, so stored values are not copied
                // over the fields again.
                if (selectedPublisherInfo == value) return;
                selectedPublisherInfo = value;

                if(EditMode == EditMode.Edit)
                {
                    // DisplayName is the truncated form (over 50 characters ends in "..."), so the
                    // edited connection's PublisherName is compared against that form. Stored
                    // values are copied only when the selection returns to the connection's own
                    // provider.
                    if (selectedPublisherInfo.DisplayName == EditingConnection.PublisherName)
                    {
                        foreach (var setting in selectedPublisherInfo.CustomSettingsFields)
                        {
                            // A field with no stored value is reset to an empty string rather than
                            // keeping its default.
                            var value1 = EditingConnection.CustomSettingFields.FirstOrDefault(s => s.Name == setting.Name);
                            setting.Value = value1 != null ? value1.Value : "";
                        }
                    }
                    
                }
                
                NotifyOfPropertyChange(() => SelectedPublisherInfo);
            }
        }

        

        public string ConnectionName
        {
            get { return connectionName; }
            set
            {
                if (connectionName == value) return;
                connectionName = value;
                NotifyOfPropertyChange(() => ConnectionName);
            }
        }

        public string Url
        {
            get { return url; }
            set
            {
                if (url == value) return;
                url = value;
                NotifyOfPropertyChange(() => Url);
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName == value) return;
                userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password == value) return;
                password = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        public AppSettings Settings
        {
            get { return App.Global.AppSettings; }
        }

        public Brush MessageBrush
        {
            get { return messageBrush; }
            set
            {
                if (messageBrush == value) return;
                messageBrush = value;
                NotifyOfPropertyChange(() => MessageBrush);
            }
        }

        public string StatusImage
        {
            get { return statusImage; }
            set
            {
                if (statusImage == value) return;
                statusImage = value;
                NotifyOfPropertyChange(() => StatusImage);
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                if (statusMessage == value) return;
                statusMessage = value;
                NotifyOfPropertyChange(() => StatusMessage);
            }
        }

        /// <summary>
        /// Runs as a Caliburn coroutine. Nothing is sent unless Verify passes, and the status
        /// fields are set only when the asynchronous test completes.
        /// </summary>
        public IEnumerable<IResult> Connect()
        {
            if (!this.Verify())
            {
                yield break;
            }

            var serviceUrl = Url;
            var username = UserName;

            // Url and UserName are trimmed, but Password is sent exactly as typed. Reading
            // CustomSettingValues also writes "False" into any empty checkbox field.
            var settings = new PublisherSettings
            {
                ConnectionName = this.ConnectionName,
                TimeoutInMillis = App.Global.AppSettings.TrackerVerificationTimeout,

                Url = string.IsNullOrEmpty(serviceUrl) ? serviceUrl : serviceUrl.Trim(),
                UserName = string.IsNullOrEmpty(username) ? username : username.Trim(),
                Password = this.Password,
                CustomSettingsFieldsValues = (this.SelectedPublisherInfo.CustomSettingsFields != null)
                                            ? new Dictionary<string, string>(this.SelectedPublisherInfo.CustomSettingValues)
                                            : new Dictionary<string, string>()
            };

            // The plugin host is indexed by the same display name shown in the list.
            var publisher = this.publisherPluginHost[this.SelectedPublisherInfo.DisplayName];
            // The provider gets the dialog's window as its context. If the view is not a Window,
            // the context receives null.
            publisher.Context = new PublishingContext(this.View as Window);
            
            var action = new PublishVerifyTask(publisher, settings);

            var cr = new AsyncResult(action);
            cr.Completed += (sender, args) =>
            {
                // Success needs both no error and a non-null Result. Every other outcome falls
                // through to the red status below.
                if (args.Error == null)
                {
                    if (action.Value != null)
                    {
                        this.StatusImage = Infrastructure.ImageUri.Checked;
                        this.StatusMessage = action.Value.Message ?? Brarozo.Shell.Properties.Resources.PublisherConnectionView_Connection_verified_;
                        // Opaque light blue (A 255, R 25, G 184, B 255) marks a verified
                        // connection.
                        this.MessageBrush = new SolidColorBrush(new Color
                        {
                            A = 255,
                            R = 25,
                            G = 184,
                            B = 255
                        });

                        return;
                    }
                }

                this.StatusImage = Infrastructure.ImageUri.Unchecked;
                this.StatusMessage = "This provider isn't capable of updating/deleting tests.";
                this.MessageBrush = new SolidColorBrush(Colors.Red);
            };
            yield return cr;
        }

        public void HelpConfig()
        {
            var correctUrl = !string.IsNullOrEmpty(SelectedPublisherInfo.HelpUrl) &&
                             !(!Regex.IsMatch(SelectedPublisherInfo.HelpUrl, @"^(?:(?:https?):\/\/)?" +
                                                                           @"(?:[a-z\d](?:[\-\w]*[a-z\d])?\.)*" +
                                                                           @"(?:[a-z](?:[\-\w]*[a-z])?\.?)(?::\d+)?" +
                                                                           @"(?:\/(?:[^?#\s\/]+\/)*" +
                                                                           @"(?:[^?#\s\/]+)?)?(?:\?[^?#\s\/]*)?(?:#\S*)?") &&
                              !Regex.IsMatch(SelectedPublisherInfo.HelpUrl, @"^(?:(?<protocol>file):\/\/\/)(?:[^:@]+(?::[^@]*)?@)?" +
                                                                            @"(?:(?<path>.+\/)*(?<file>.+(?:\.(?:htm|html)))))?"));

            if (!correctUrl)
            {
                WindowUtils.ShowWarning("No help URL specified.");
                return;
            }

            // The URL is handed to the shell to open with its default handler. Any failure is
            // caught and shown together with the URL that was tried.
            try
            {
                Process.Start(new ProcessStartInfo(SelectedPublisherInfo.HelpUrl));
            }
            catch
            {
                WindowUtils.ShowError("Unable to open URL to help. Please verify the provider settings are correct. Attempted to load:\n\n" + SelectedPublisherInfo.HelpUrl + "\n\nfrom local machine.");
            }
        }

        public void Save()
        {
            if (!Verify()) return;

            PublisherConnectionSettingViewModel previousConnection = null;
            // The name is trimmed before the duplicate check, so "A " and "A" collide. The
            // comparison uses string equality, so it is case-sensitive.
            ConnectionName = ConnectionName.Trim();
            if (currentPublisherConnections != null)
            {
                if (EditMode == EditMode.Add)
                {
                    previousConnection =
                        currentPublisherConnections.FirstOrDefault(
                            a => a.ConnectionName == ConnectionName);
                }
                else
                {
                    // When editing, the connection being edited is skipped, so saving it under its
                    // unchanged name is not treated as a duplicate.
                    previousConnection =
                        currentPublisherConnections.FirstOrDefault(a => a != EditingConnection && a.ConnectionName == ConnectionName);
                }
            }

            if (previousConnection != null)
            {
                WindowUtils.ShowError($"Connection '{ConnectionName}' already exist");
                return;
            }

            // Closing with true is the only path that accepts the dialog. Every rejection returns
            // and leaves the dialog open.
            TryClose(true);
        }

        /// <summary>
        /// A whitespace-only name is rejected. Required custom fields are checked with
        /// IsNullOrEmpty, so a value of only spaces passes. SelectedPublisherInfo must not be null.
        /// </summary>
        private bool Verify()
        {
            if (string.IsNullOrWhiteSpace(ConnectionName))
            {
                StatusImage = ImageUri.Unchecked;
                StatusMessage = Brarozo.Shell.Properties.Resources.PublisherConnectionView_VerifyConnectionName;
                MessageBrush = new SolidColorBrush(Colors.Red);
                return false;
            }
           
            var requiredFields = SelectedPublisherInfo.CustomSettingsFields.Where(f => f.IsRequired).ToList();
            foreach (var field in requiredFields)
            {
                if (string.IsNullOrEmpty(field.Value))
                {
                    StatusImage = ImageUri.Unchecked;
                    StatusMessage = Brarozo.Shell.Properties.Resources.PublisherConnectionView_VerifyConnectionName;
                    MessageBrush = new SolidColorBrush(Colors.Red);
                    return false;
                }
            }

            return true;
        }
        
        public void OnError(Exception exception)
        {
            WindowUtils.ResetMouseCursorToDefault(View as Window);
            WindowUtils.ShowError(exception.Message);
            Log.Error(exception.Message, exception);
        }

        /// <summary>
        /// Matches by DisplayName; if no installed provider has that name, an ApplicationException
        /// is thrown.
        /// </summary>
        private void SelectConnection(PublisherConnectionSettingViewModel connection)
        {
            var info = PublisherInfos.FirstOrDefault(a => a.DisplayName == connection.PublisherName);

            if (info != null)
            {
                SelectedPublisherInfo = info;
                return;
            }

            throw new ApplicationException(string.Format(Resources.PublisherConnectionView_SelectConnection_Invalid_provider_name___0_,
                                                         connection.PublisherName));
        }
    }
}
