/*
 * Runs the license check against the licensing service and reacts to the returned status on the
 * UI: a reminder dialog, a forced activation dialog, a message followed by shutdown, or nothing.
 * Once the switch completes it sets ValidationStatus to UF.B and notifies LicenseValidated
 * subscribers with the service's current license. ShowActivation shows the activation window
 * directly and records that it did, which stops Validate from opening its own activation dialog
 * afterwards.
 */
namespace A
{
    using System;
    using System.Windows;
    using Brarozo.Shell.Infrastructure.CaliburnExtensions;
    using Brarozo.Shell.ViewModels;
    using solreVan.Core.Coroutine;
    using Brarozo.Shell.App;
    using Brarozo.Shell.Infrastructure.Utilities;
    using Brarozo.Shell.Services.Licensing;
    using VF = LicenseInfoHandler;

    internal class LicenseValidator
    {
        private readonly ILicensingService licenseService;
        private readonly IViewModelFactory viewModelFactory;
        /// <summary>
        /// Starts as a shared no-op handler, and Delegate.Remove can only take away subscribers
        /// added on top of it.
        /// </summary>
        private VF licenseValidated;
        /// <summary>
        /// Set by ShowActivation and never cleared in this class, so once true Validate no longer
        /// opens the product activation dialog.
        /// </summary>
        private bool activationShown;
        private bool forceActivation;
        private UF validationStatus;
        private static VF emptyHandler;

        public event VF LicenseValidated
        {
            add
            {
                // Lock-free subscribe: combine with the value read, swap only if the field still
                // holds it, and retry with the newly seen value if another thread changed it in
                // between.
                VF handler = this.licenseValidated;
                VF previous;
                do
                {
                    previous = handler;
                    VF combined = (VF) System.Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<VF>(ref this.licenseValidated, combined, previous);
                } while (!ReferenceEquals(handler, previous));
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not
                // subscribed leaves the field unchanged.
                VF handler = this.licenseValidated;
                VF previous;
                do
                {
                    previous = handler;
                    VF reduced = (VF) System.Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<VF>(ref this.licenseValidated, reduced, previous);
                } while (!ReferenceEquals(handler, previous));
            }
        }

        public LicenseValidator(ILicensingService licenseService, IViewModelFactory viewModelFactory)
        {
            // The shared no-op handler is created on first construction and reused by every later
            // instance.
            if (emptyHandler == null)
            {
                emptyHandler = new VF(LicenseValidator.IgnoreLicense);
            }

            this.licenseValidated = emptyHandler;
            this.licenseService = licenseService;
            this.viewModelFactory = viewModelFactory;
        }

        public void Validate()
        {
            // UF.A marks the check as running until UF.B is set after the switch.
            this.ValidationStatus = UF.A;
            LicenseValidationResult licenseInfo = this.licenseService.ValidateLicense();

            switch (licenseInfo.Status)
            {
                // SF.F shows the reminder only while the setting allows it; choosing not to
                // display again clears the setting, so later checks skip it.
                case SF.F:
                    if (Global.AppSettings.DisplayLicenseExpirationReminder)
                    {
                        solreVan.Core.Coroutine.Executor.OnUIThread(delegate
                                                                      {
                                                                          ExpirationReminderViewModel reminderViewModel = this.viewModelFactory.Resolve<ExpirationReminderViewModel>();
                                                                          // The dialog shows LicenseInfo.DaysToExpiration, so
                                                                          // a license expiring later today shows 1 rather than
                                                                          // 0.
                                                                          reminderViewModel.DaysToBeExpired = licenseInfo.LicenseInfo.DaysToExpiration;
                                                                          WindowUtils.ShowDialog(reminderViewModel);

                                                                          if (reminderViewModel.DoNotDisplayAgain)
                                                                          {
                                                                              Global.AppSettings.DisplayLicenseExpirationReminder = false;
                                                                          }

                                                                          this.viewModelFactory.Release(reminderViewModel);
                                                                      });
                    }
                    break;
                case SF.A:
                case SF.G:
                case SF.H:
                case SF.I:
                case SF.J:
                case SF.K:
                case SF.L:
                case SF.O:
                case SF.P:
                    // SF.P alone shows an extra message first; all nine statuses in this group
                    // then force activation.
                    if (licenseInfo.Status == SF.P)
                    {
                        MessageBoxResult answer = WindowUtils.ShowMessage(DM.A(17997));
                    }

                    // ForceActivation stays true until the activation dialog closes, and is not
                    // cleared here when ShowActivation has already been used.
                    this.ForceActivation = true;
                    if (!this.activationShown)
                    {
                        solreVan.Core.Coroutine.Executor.OnUIThread(delegate
                                                                      {
                                                                          ProductActivationViewModel activationViewModel = this.viewModelFactory.Resolve<ProductActivationViewModel>();
                                                                          System.Nullable<bool> dialogResult = WindowUtils.ShowDialog(activationViewModel);
                                                                          // Only an explicit false closes the application; a
                                                                          // true or null result just clears ForceActivation.
                                                                          if (dialogResult == false)
                                                                          {
                                                                              Global.ShouldShutdown = true;
                                                                              Global.Shutdown();
                                                                          }
                                                                          this.ForceActivation = false;
                                                                      });
                    }
                    break;
                // SF.C, SF.D and SF.E take no action and go straight to raising the event.
                case SF.C:
                    break;
                case SF.D:
                    break;
                case SF.E:
                    break;
                // Any status not named above shows the service's message and shuts down;
                // Dispatcher.Invoke runs this synchronously on the dispatcher thread before
                // Validate continues.
                default:
                    object result = Global.Dispatcher.Invoke((System.Delegate)new System.Action(delegate
                                                                                   {
                                                                                       MessageBoxResult answer = WindowUtils.ShowMessage(licenseInfo.Message);
                                                                                       Global.ShouldShutdown = true;
                                                                                       Global.Shutdown();
                                                                                   }));
                    break;
            }

            this.ValidationStatus = UF.B;
            // Subscribers receive the license fetched again from the service, not the LicenseInfo
            // from this result.
            this.RaiseLicenseValidated();
        }

        public bool ForceActivation
        {
            get { return this.forceActivation; }
            private set { this.forceActivation = value; }
        }

        public UF ValidationStatus
        {
            get { return this.validationStatus; }
            private set { this.validationStatus = value; }
        }

        public AccountLicense DeactivatedLicenseInfo { get; set; }

        /// <summary>
        /// Shows the general activation window with the tutorial link and back navigation disabled;
        /// owner is applied only when given, and the dialog's true, false or null result is
        /// returned as is.
        /// </summary>
        public System.Nullable<bool> ShowActivation(bool isProActivation, System.Windows.Window owner = null)
        {
            ActivationViewModel viewModel = Global.ViewModelFactory.Resolve<ActivationViewModel>();
            viewModel.ShowTutorialLink = false;
            viewModel.CanGoBack = false;

            if (owner != null)
            {
                viewModel.Owner = owner;
            }

            viewModel.IsProActivation = isProActivation;

            try
            {
                // Set before showing, so later Validate calls skip their own activation dialog.
                this.activationShown = true;
                return WindowUtils.ShowDialog(viewModel);
            }
            finally
            {
                // Resolved and released through Global.ViewModelFactory, not the injected factory,
                // and released even if the dialog throws.
                Global.ViewModelFactory.Release(viewModel);
            }
        }

        private void RaiseLicenseValidated()
        {
            // Copying the field first keeps a concurrent unsubscribe from changing the delegate
            // between the null check and the call.
            VF handler = this.licenseValidated;
            if (handler != null)
            {
                handler(this.licenseService.GetCurrentLicense());
            }
        }

        /// <summary>
        /// No-op target of the shared default handler.
        /// </summary>
        private static void IgnoreLicense(AccountLicense license)
        {
        }
    }
}
