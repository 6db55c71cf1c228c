/*
 * The view model behind an about window shows license state, registered email, version text and
 * update status, and lets the user activate or deactivate a license or start an update. License
 * data is read when the view attaches if the shared licensing agent's validation status already
 * equals A.UF.B. Otherwise it arrives through that agent's LicenseValidated event, and the
 * LicenseInfo setter then notifies every property derived from it. Update status is filled at
 * once, or by a three-second poll until the update agent reports A.UF.B. Deactivation runs as a
 * coroutine that confirms, shows a wait cursor, calls the licensing service and reacts to the
 * result code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Licensing;
using Brarozo.Shell.Views;
using log4net;
using solreVan.Core;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Generic;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using System.Windows;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// Names OnError as the handler the framework's rescue filter calls for exceptions thrown by
    /// actions of this view model.
    /// </summary>
    [Rescue("OnError")]
    internal class AboutViewModel : BaseWindowViewModel<AboutView>
    {
        #region Events
        /// <summary>
        /// Both events start with an empty delegate so they can be raised without a null check; the
        /// activated one fires after a successful activation, the deactivated one after a
        /// successful server deactivation.
        /// </summary>
        public event EventHandler OnLicenseActivated = delegate { };
        public event EventHandler OnLicenseDeactivated = delegate { };
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IViewModelFactory viewModelFactory;
        private readonly ILicensingService licensingService;
        private readonly global::A.LicenseValidator licensingAgent;
        /// <summary>
        /// Backing field for LicenseInfo; null means no linked license, which makes
        /// LicenseActivated, CanActivate and CanDeactivate false and RegisteredEmail empty.
        /// </summary>
        private global::A.AccountLicense linkedLicenseInfo;

        private bool finishedValidatingLicense;
        private readonly object lockObject = new object();

        private string updateStatus;
        bool hasNewVersion;

        #region Constructor
        public AboutViewModel(
            IViewModelFactory viewModelFactory,
            ILicensingService licensingService,
            global::A.LicenseValidator licensingAgent)
        {
            this.viewModelFactory = viewModelFactory;
            this.licensingService = licensingService;
            this.licensingAgent = licensingAgent;

            // Display texts are looked up from the localized string table by numeric id.
            DisplayName = MultiLanguageString.GetString(8805);

            HasNewVersion = false;
            UpdateStatus = MultiLanguageString.GetString(8858);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The handler is subscribed here and removed in OnClosing; when validation has already
        /// finished, the license is read straight from the service instead of waiting for the
        /// event.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            App.Global.LicensingAgent.LicenseValidated += LicensingAgent_OnLicenseValidationCompleted;

            FinishedValidatingLicense = App.Global.LicensingAgent.ValidationStatus ==
                                        global::A.UF.B;

            if (FinishedValidatingLicense)
                LicenseInfo = licensingService.GetCurrentLicense();
        }

        private void LicensingAgent_OnLicenseValidationCompleted(global::A.AccountLicense licenseInfo)
        {
            // Assignments run through Executor.OnUIThread so the property-change notifications
            // reach bound controls on the UI thread.
            Executor.OnUIThread(() =>
            {
                FinishedValidatingLicense = true;

                LicenseInfo = licenseInfo;
            });
        }
        #endregion

        #region Properties
        public string RegisteredEmail
        {
            get { return linkedLicenseInfo != null ? linkedLicenseInfo.Email : string.Empty; }
        }

        #region UpdateStatus
        public string UpdateStatus
        {
            get { return updateStatus; }
            set
            {
                // Unchanged values return early without notifying; a real change also notifies
                // HasNewVersion.
                if (updateStatus == value)
                    return;

                updateStatus = value;

                NotifyOfPropertyChange(() => UpdateStatus);
                NotifyOfPropertyChange(() => HasNewVersion);
            }
        }
        #endregion

        #region HasNewVersion
        public bool HasNewVersion
        {
            get { return hasNewVersion; }
            set
            {
                if (hasNewVersion == value)
                    return;

                hasNewVersion = value;

                NotifyOfPropertyChange(() => HasNewVersion);
            }
        }
        #endregion
        #endregion

        #region Overrides
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Chooses between filling the update text now and polling until the update agent's
            // status reaches A.UF.B.
            if (App.Global.UpdateAgent.Status != global::A.UF.B)
            {
                WaitForUpdateCheck();
            }
            else
            {
                PopulateUpdateInfo();
            }
        }

        private void WaitForUpdateCheck()
        {
            // A DispatcherTimer ticks on the UI thread, so PopulateUpdateInfo can set bound
            // properties directly. Each three-second tick checks the status and stops the timer
            // once it matches; for example, if the check completes after 7 seconds, the tick at 9
            // seconds fills the text.
            var timer = new DispatcherTimer();
            timer.Tick += (sender, args) =>
            {
                var updateChecked = App.Global.UpdateAgent.Status == global::A.UF.B;
                if (updateChecked)
                {
                    PopulateUpdateInfo();
                    timer.Stop();
                }
            };
            timer.Interval = new TimeSpan(0, 0, 0, 3, 0);
            timer.Start();
        }

        public void UpdateNow()
        {
            // The window is closed before the update starts; only when NowUpdate reports success
            // are all windows closed for installation.
            TryClose(true);
            var isSuccess = App.Global.UpdateAgent.NowUpdate();
            if (isSuccess == true)
            {
                // Close all windows and install
                App.Global.ControlViewModel.CloseAndInstall();
            }
        }

        private void PopulateUpdateInfo()
        {
            // HasNewVersion is assigned first because the branch below reads it to pick the
            // message.
            HasNewVersion = App.Global.UpdateAgent.CheckHasNewVersion();

            if (!HasNewVersion)
            {
                UpdateStatus = MultiLanguageString.GetString(8419);
            }
            else
            {
                // The agent's NewVersion is inserted into the localized template.
                UpdateStatus = string.Format(MultiLanguageString.GetString(8506), 
                    App.Global.UpdateAgent.NewVersion);
            }
        }
        #endregion

        #region Properties
        public bool FinishedValidatingLicense
        {
            get { return finishedValidatingLicense; }
            set
            {
                // No equality check, so every assignment raises a notification.
                finishedValidatingLicense = value;
                NotifyOfPropertyChange(() => FinishedValidatingLicense);
            }
        }

        public global::A.AccountLicense LicenseInfo
        {
            get { return linkedLicenseInfo; }
            // Setting this, including to null after deactivation, refreshes every property derived
            // from the license, plus DisplayName.
            private set
            {
                linkedLicenseInfo = value;

                NotifyOfPropertyChange(() => LicenseInfo);
                NotifyOfPropertyChange(() => LicenseActivated);
                NotifyOfPropertyChange(() => CanActivate);
                NotifyOfPropertyChange(() => CanDeactivate);
                NotifyOfPropertyChange(() => DisplayName);
                NotifyOfPropertyChange(() => RegisteredEmail);
            }
        }

        public bool LicenseActivated
        {
            get { return linkedLicenseInfo != null; }
        }

        public bool CanActivate
        {
            // True only when a license exists and its License value equals A.JF.C; CanDeactivate
            // requires A.JF.B instead, so with no license both are false.
            get { return linkedLicenseInfo != null && linkedLicenseInfo.License == global::A.JF.C; }
        }

        public bool CanDeactivate
        {
            get { return linkedLicenseInfo != null && linkedLicenseInfo.License == global::A.JF.B; }
        }
        #endregion

        #region Methods
        public void NavigateToHome()
        {
            WindowUtils.ShowOnBrowser(AppConstant.HOME_URL);
        }

        public string Version
        {
            get
            {
                // Concatenates a localized prefix with the assembly version.
                return MultiLanguageString.GetString(8601) + AssemblyUtils.Version;
            }
        }

        public void ActivateLicense()
        {
            // ShowActivation returns a nullable result. Null does nothing. True reloads the
            // license from the service and raises OnLicenseActivated. False shuts the application
            // down only when ForceActivation is set.
            var activateResult = App.Global.LicensingAgent.ShowActivation(true, View);
            if (activateResult != null)
            {
                if (activateResult.Value)
                {
                    LicenseInfo = licensingService.GetCurrentLicense();

                    OnLicenseActivated(this, null);
                }
                else
                {
                    if (App.Global.LicensingAgent.ForceActivation)
                    {
                        TryClose(true);

                        App.Global.Shutdown();
                    }
                }
            }
        }

        public void DeactivateLicense()
        {
            // LicenseInfo must be non-null here, since its activation code and expiration date are
            // copied into the confirmation dialog along with machine details.
            var deactivateConfirmViewModel = viewModelFactory.Resolve<DeactivateConfirmationViewModel>();
            deactivateConfirmViewModel.ActivationCode = LicenseInfo.ActivationCode;

            deactivateConfirmViewModel.ComputerID = licensingService.ComputerId;
            deactivateConfirmViewModel.ComputerName = Environment.MachineName;
            deactivateConfirmViewModel.OSVersion = Environment.OSVersion.ToString();
            deactivateConfirmViewModel.ExpirationDate = LicenseInfo.ExpirationDate;

            var result = WindowUtils.ShowDialog(deactivateConfirmViewModel);

            if (result == true)
            {
                // The coroutine runs only when the dialog returns true, with OnError as its error
                // callback.
                Executor.Execute(DeactivateLicenseCoroutine(), OnError);
            }
        }

        public IEnumerable<IResult> DeactivateLicenseCoroutine()
        {
            // The wait-cursor result is yielded first so the cursor changes before the server
            // request starts.
            var waitResult = WindowUtils.WaitCursorResult(View, MultiLanguageString.GetString(8597));

            yield return waitResult;

            yield return new ActionResult(context =>
            {
                try
                {
                    // Send deactivate request to licensing server
                    var computerId = licensingService.ComputerId;
                    var activationCode = LicenseInfo.ActivationCode;
                    // Every UI access inside this action goes through Executor.OnUIThread.
                    var activationResult = licensingService.DeactivateLicense(computerId, activationCode);

                    // The cursor is reset as soon as the request returns, before branching, so
                    // each handled result code leaves the default cursor; the catch block resets
                    // it as well.
                    Executor.OnUIThread(() => WindowUtils.ResetMouseCursorToDefault(View));

                    switch (activationResult.Code)
                    {
                        case ResultCode.Success:
                            Executor.OnUIThread(() =>
                            {
                                // The old license is handed to the licensing agent before
                                // LicenseInfo is cleared, because afterwards it is no longer
                                // reachable through the property.
                                licensingAgent.DeactivatedLicenseInfo = LicenseInfo;
                                LicenseInfo = null;

                                WindowUtils.ShowMessage(View, MultiLanguageString.GetString(8616));
                            });

                            // Fire event
                            OnLicenseDeactivated(this, null);

                            break;

                        case ResultCode.ProductActivationNotFound:
                            // The message reports the computer id and activation code that were
                            // captured before the request.
                            Executor.OnUIThread(() =>
                            {
                                WindowUtils.ShowMessage(String.Format(MultiLanguageString.GetString(8641),
                                    computerId, activationCode));
                            });
                            break;

                        case ResultCode.CannotConnectToLicensingServer:
                            Executor.OnUIThread(() =>
                            {
                                var viewModel = viewModelFactory.Resolve<ProductDeactivationFailViewModel>();
                                var dialogResult = WindowUtils.ShowDialog(viewModel);
                                // ChooseToDeactivateOffline is read before the view model is
                                // released. A true dialog result reruns the whole coroutine as a
                                // retry; the offline choice just closes the window.
                                var chooseToDeactivateOffline = viewModel.ChooseToDeactivateOffline;
                                viewModelFactory.Release(viewModel);

                                if (dialogResult == true)
                                {
                                    Executor.Execute(DeactivateLicenseCoroutine());
                                }
                                else if (chooseToDeactivateOffline)
                                {
                                    TryClose(true);
                                }
                            });
                            break;

                        case ResultCode.ServerError:
                            // The server's own message is placed between two localized fragments.
                            // Result codes without a case get no message beyond the cursor reset.
                            Executor.OnUIThread(() =>
                            {
                                WindowUtils.ShowMessage(MultiLanguageString.GetString(8528)
                                    + activationResult.Message + MultiLanguageString.GetString(8737));
                            });
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any exception from the request or result handling resets the cursor and
                    // shows a generic localized message instead of propagating.
                    Executor.OnUIThread(() =>
                    {
                        WindowUtils.ResetMouseCursorToDefault(View);
                        WindowUtils.ShowMessage(MultiLanguageString.GetString(8711));
                    });
                }

                // The action returns null in every path.
                return null;
            }, true);
        }

        /// <summary>
        /// Restores the cursor, shows the exception message to the user and logs the full
        /// exception.
        /// </summary>
        public void OnError(Exception exception)
        {
            WindowUtils.ResetMouseCursorToDefault(View);
            var result = WindowUtils.ShowMessage(exception.Message);

            log.Error(exception.Message, exception);
        }
        #endregion

        #region Protected Methods
        protected override void OnClosing(object sender, CancelEventArgs e)
        {
            // During application shutdown this returns before unsubscribing and before the base
            // handler runs.
            if (App.Global.ShouldShutdown)
                return;

            // Closing is cancelled while the view is disabled.
            if (!View.IsEnabled)
            {
                e.Cancel = true;
                return;
            }
            
            // The validation handler is removed before the base close logic so a later validation
            // cannot update this closed view model.
            App.Global.LicensingAgent.LicenseValidated -= LicensingAgent_OnLicenseValidationCompleted;

            base.OnClosing(sender, e);
        }
        #endregion
    }
}
