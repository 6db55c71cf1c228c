/*
 * Asks the licensing service to send a new password to Email as a coroutine. A wait cursor goes up
 * first, the request runs inside an action result, and the outcome is shown back on the UI thread.
 */
using System.Collections.Generic;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Licensing;
using solreVan.Core.Coroutine;

namespace Brarozo.Shell.ViewModels
{
    /// <summary>
    /// The password did not match the account's: offers to send the account a new password.
    /// </summary>
    internal class ForgotPasswordViewModel : Screen
    {
        private readonly ILicensingService licensingService;

        public ForgotPasswordViewModel(ILicensingService licensingService)
        {
            this.licensingService = licensingService;
            DisplayName = Strings.ForgotPasswordView_DisplayName;
        }

        public bool ShowTutorialLink { get; set; }

        public bool IsFreeActivation { get; set; }

        public string Email { get; set; }

        public bool StartqTraceFirstTime { get; private set; }

        public void ResetPassword()
        {
            // Executor runs the yielded results in order, so the wait cursor is set before the
            // request starts.
            Executor.Execute(ResetPasswordCoroutine());
        }

        public IEnumerable<IResult> ResetPasswordCoroutine()
        {
            yield return WindowUtils.WaitCursorResult(GetView(null), Strings.PleaseWait);

            yield return new ActionResult(context =>
            {
                ResultCode result;
                // Any exception from the service, not only a network failure, is reported as
                // CannotConnectToLicensingServer.
                try
                {
                    result = licensingService.ResetPassword(Email);
                }
                catch (System.Exception)
                {
                    result = ResultCode.CannotConnectToLicensingServer;
                }

                // The outcome is handed to the UI thread because resetting the cursor, showing
                // messages and closing all touch the view.
                Executor.OnUIThread(() =>
                {
                    WindowUtils.ResetMouseCursorToDefault(GetView(null));
                    switch (result)
                    {
                        case ResultCode.Success:
                            WindowUtils.ShowMessage(string.Format(Strings.PasswordSent, Email));
                            // Only success closes the dialog; an unknown account leaves it open so
                            // the address can be changed and sent again.
                            TryClose(false);
                            break;
                        case ResultCode.AccountNotFound:
                            WindowUtils.ShowMessage(string.Format(Strings.AccountNotFound, Email));
                            break;
                        default:
                            // Any other code is shown by its enum name between the two error
                            // strings, e.g. CannotConnectToLicensingServer after a thrown call.
                            WindowUtils.ShowMessage(Strings.Connection_Server_Error + result + Strings.Error_Content);
                            break;
                    }
                });
                return null;
            }, true);
        }

        public void Back()
        {
            TryClose(false);
        }
    }
}
