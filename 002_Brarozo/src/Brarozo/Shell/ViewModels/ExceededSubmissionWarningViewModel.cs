/*
 * Drives a dialog where the user types an activation code to activate a license, and reacts to
 * each result code the licensing service returns. ActivateProduct runs as a coroutine: it first
 * shows a wait cursor, then does the activation inside an ActionResult and sends all UI feedback
 * through the application dispatcher. On success it also activates the current PC, shows the
 * expiration date, may show an expiration reminder, raises OnLicenseActivated and closes with
 * true. On a connection failure it offers a retry dialog that restarts the same coroutine, and
 * otherwise closes with false.
 */
using System;
using System.Collections.Generic;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.Filters;
using log4net;
using solreVan.Core;
using solreVan.Core.Coroutine;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Services.Licensing;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views;
using System.Windows;

namespace Brarozo.Shell.ViewModels
{
    internal class ExceededSubmissionWarningViewModel : BaseWindowViewModel<ExceededSubmissionWarningView>
    {
        /// <summary>
        /// NavigatePurchase opens this address in the browser.
        /// </summary>
        private const string    BLPurchase          = "http://www.vendor.example/solrevan/controller.html?action=pricing";

        /// <summary>
        /// It starts as an empty delegate, so raising it works with no subscriber; it is raised
        /// only after a Success result.
        /// </summary>
        public event EventHandler OnLicenseActivated = delegate { };

        private readonly ILicensingService  licensingService;
        private readonly global::A.LicenseValidator licensingAgent;
        private readonly IViewModelFactory  viewModelFactory;

        private string      mActivationCode;

        public ExceededSubmissionWarningViewModel(IViewModelFactory viewModelFactory, ILicensingService licensingService, global::A.LicenseValidator licensingAgent)
        {
            DisplayName = Strings.ProductActivationView_DisplayName;

            this.licensingService    = licensingService;
            this.viewModelFactory   = viewModelFactory;
            this.licensingAgent     = licensingAgent;
        }

        public string ActivationCode
        {
            get { return mActivationCode; }
            set
            {
                // Change notification is raised only when the value differs, so setting the same
                // code again does not refresh bindings.
                if (mActivationCode != value)
                {
                    mActivationCode = value;
                    NotifyOfPropertyChange(() => ActivationCode);
                }
            }
        }

        public bool CanActivateProduct
        {
            // A null or whitespace-only code disables activation: "   " trims to empty and gives
            // false, while " ab " gives true.
            get { return !string.IsNullOrEmpty( (ActivationCode ?? string.Empty).Trim() ); }
        }

        /// <summary>
        /// The attribute ties whether this action can run to the CanActivateProduct guard.
        /// </summary>
        [AutoCheckAvailability]
        public IEnumerable<IResult> ActivateProduct()
        {
            // The wait cursor goes up before the blocking service calls below, so the user sees
            // progress; it is reset inside the dispatcher block once a result is known.
            var msgBox = WindowUtils.WaitCursorResult(View, Strings.ProductActivationMessage);
            yield return msgBox;
            
            // The licensing service calls run here, while every dialog and window change below
            // goes through Dispatcher.Invoke.
            yield return new ActionResult(context =>
            {
                var            normalLicense = licensingService.GetCurrentLicense();
                // With no current license, the email comes from licensingAgent's
                // DeactivatedLicenseInfo instead.
                string         email        = ( ( normalLicense == null ) ? licensingAgent.DeactivatedLicenseInfo.Email : normalLicense.Email );
                global::A.ActivationResult actResult = licensingService.ActivateProLicense(ActivationCode, email, string.Empty, true);

                // Invoke runs this block synchronously on the UI thread, so the work here waits
                // until every dialog it opens has closed.
                App.Global.Dispatcher.Invoke(new Action(() =>
                {
                    WindowUtils.ResetMouseCursorToDefault(View);

                    switch (actResult.Code)
                    {
                        case ResultCode.Success:
                        {
                            // A successful code activation is followed by a second call that
                            // activates this PC; its result supplies the expiration date and days
                            // left shown next.
                            global::A.LicenseValidationResult response = licensingService.ActivateCurrentPCWithProLicense(ActivationCode, false);
                            MessageBoxResult        boolResultExt   = WindowUtils.ShowMessage(View, String.Format(Strings.Message_Expire_Date_Text, response.LicenseInfo.ExpirationDate));

                            //Display the expirationreminder screen
                            if (response.Status == global::A.SF.D 
                                || response.Status == global::A.SF.F)
                            {
                                // The reminder setting is turned on and saved before the dialog
                                // opens. It is turned off and saved again only if the user ticks
                                // DoNotDisplayAgain.
                                App.Global.AppSettings.DisplayLicenseExpirationReminder = true;
                                App.Global.SettingService.Save();

                                var xviewModel = viewModelFactory.Resolve<ExpirationReminderViewModel>();
                                xviewModel.DaysToBeExpired = response.LicenseInfo.DaysToExpiration;
                                WindowUtils.ShowDialog(xviewModel);

                                if ( xviewModel.DoNotDisplayAgain )
                                {
                                    App.Global.AppSettings.DisplayLicenseExpirationReminder = false;
                                    App.Global.SettingService.Save();
                                }

                                // The resolved dialog goes back to the factory after use, as the
                                // retry dialog below does.
                                viewModelFactory.Release(xviewModel);
                            }

                            if (OnLicenseActivated != null)
                            {
                                OnLicenseActivated(this, null);
                            }

                            break;
                        }

                        case ResultCode.ServerError:
                        {
                            // The service's own message is placed between two fixed strings.
                            MessageBoxResult    boolResultExt   = WindowUtils.ShowError(Strings.Connection_Server_Error + actResult.Message + Strings.Error_Content);

                            break;
                        }

                        case ResultCode.ActivationCodeNotFound:
                        {
                            MessageBoxResult    boolResultExt   = WindowUtils.ShowError(Strings.Register_Activation_Error_Code_Not_Found_Text);

                            break;
                        }

                        case ResultCode.LicenseExpired:
                        {
                            MessageBoxResult    boolResultExt   = WindowUtils.ShowError(Strings.Register_Activation_Error_Code_Expired_Text);

                            break;
                        }

                        case ResultCode.ExceedsInstallationLimit:
                        {
                            MessageBoxResult    boolResultExt   = WindowUtils.ShowError(Strings.Register_Activation_MaxInstall_Fail_Text);

                            break;
                        }

                        case ResultCode.NeedAccountRegistrationToInstallAnotherCopy:
                        {
                            WindowUtils.ShowError(Strings.Register_Activation_Already_Used_Text);

                            break;
                        }

                        // Check registration state
                        case ResultCode.AccountExists:
                        // These three codes show the message text returned by the service as it
                        // is.
                        case ResultCode.AccountNotFound:
                        case ResultCode.ActivationCodeHasBeenAssociatedWithAnotherAccount:
                        {
                            WindowUtils.ShowError(actResult.Message);

                            break;
                        }

                        case ResultCode.CannotConnectToLicensingServer:
                        {
                            // The retry dialog comes pre-filled with the email and code. A true
                            // result runs ActivateProduct again as a new coroutine, and false or
                            // null closes this dialog with false.
                            ProductActivationFailViewModel  vm          = viewModelFactory.Resolve<ProductActivationFailViewModel>();
                            vm.Email                                    = email;
                            vm.ActivationCode                           = ActivationCode;

                            bool?   boolResult  = WindowUtils.ShowDialog(vm);
                            viewModelFactory.Release(vm);

                            if ( ( boolResult != null ) && boolResult.Value )
                            {
                                Executor.Execute(ActivateProduct());
                            }
                            else
                            {
                                TryClose(false);
                            }
                            
                            break;
                        }
                    }

                    // Closing comes after the switch, so on success the reminder dialog and the
                    // event handlers have already run. The other codes, except the connection
                    // case, leave the dialog open for another try.
                    if (actResult.Code == ResultCode.Success)
                    {
                        TryClose(true);
                    }
                }));

                return null;
            }, true);
        }

        /// <summary>
        /// The dialog stays open while the purchase page opens in the browser.
        /// </summary>
        public void NavigatePurchase()
        {
            WindowUtils.ShowOnBrowser(BLPurchase);
        }

        
    }
}
