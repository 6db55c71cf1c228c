/*
 * Drives the product activation window: it collects an email, a password and an optional
 * activation code, sends them to the licensing service, and routes each result code to a follow-up
 * dialog, an inline error flag or a message box. ActivateProduct picks one of two coroutines based
 * on whether the trimmed activation code is empty. Each coroutine shows a wait cursor, calls the
 * service inside an ActionResult and then handles the result on the UI thread. Follow-up view
 * models come from the factory, are shown modally and released afterwards. Their answers can set
 * StartqTraceFirstTime and close this window with a true result.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Caliburn.PresentationFramework.Filters;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Services.Licensing;
using solreVan.Core.Coroutine;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Views;

namespace Brarozo.Shell.ViewModels
{
	class ActivationViewModel : BaseWindowViewModel<ActivationView>
	{
		readonly ILicensingService _licensingService;
		readonly IViewModelFactory _viewModelFactory;

		/// <summary>
		/// The text fields start as empty strings rather than null, so CanActivateProduct can call
		/// Trim on them before the user types anything.
		/// </summary>
		string
			_activationCode = string.Empty,
			_email = string.Empty,
			_password = string.Empty,
			_descriptionText;

		bool
			_invalidEmail, _invalidPassword,
			_canGoBack, _canCancel, _showTutorialLink, _firstTimeUse, _isProduct, _startqTraceFirstTime;

		/// <summary>
		/// Seeded in the constructor from the current license and exposed through LicenseType,
		/// which raises change notification.
		/// </summary>
		global::A.JF _licenseType;

		public ActivationViewModel(IViewModelFactory viewModelFactory, ILicensingService licensingService)
		{
			// This title is provisional; OnInitialize replaces it once IsProActivation is known.
			DisplayName = solreVan.Core.Localization.Language.Instance.GetString ("ProductActivation");

			_viewModelFactory = viewModelFactory;
			_licensingService = licensingService;

			var license = _licensingService.GetCurrentLicense();
			// When the service reports no current license, the type falls back to JF.A.
			_licenseType = license != null ? license.License : global::A.JF.A;
			IsFirstTimeUse = _licensingService.IsFirstTimeUse;

			ShowTutorialLink = true;
			CanGoBack = true;		
		}

		protected override void OnInitialize ()
		{
			base.OnInitialize ();

			// Because IsProActivation has no change notification, it must be set before
			// initialization for the title to match.
			DisplayName = IsProActivation ? solreVan.Core.Localization.Language.Instance.GetString("MyProAccount") : solreVan.Core.Localization.Language.Instance.GetString("MyqTraceAccount");
			// The first-time text is appended only when IsFirstTimeUse is true; otherwise the base
			// message stands alone.
			DescriptionText = solreVan.Core.Localization.Language.Instance.GetString("ActivationMessage")  + (IsFirstTimeUse ? solreVan.Core.Localization.Language.Instance.GetString("ActivationFirertimeMessage") : string.Empty);

			// The constructor sets CanGoBack to true, so Cancel stays hidden unless a caller sets
			// CanGoBack to false before the window initializes.
			CanCancel = !CanGoBack;
		}

		protected override void OnViewLoaded (object view)
		{
			base.OnViewLoaded (view);
			// The matching call in OnClosed restores the minimize button, so the change is scoped
			// to this window's lifetime.
			WindowUtils.SetMinimizeButtonVisibility (View as Window, false);
		}

		/// <summary>
		/// These plain properties raise no change notification, so callers set them before the
		/// window is shown.
		/// </summary>
		public bool CanGoBack { get { return _canGoBack; } set { _canGoBack = value; } }

		public bool CanCancel { get { return _canCancel; } set { _canCancel = value; } }

		public bool ShowTutorialLink { get { return _showTutorialLink; } set { _showTutorialLink = value; } }

		public string DescriptionText { get { return _descriptionText; } set { _descriptionText = value; } }

		public bool IsFirstTimeUse { get { return _firstTimeUse; } set { _firstTimeUse = value; } }

		public bool IsProActivation { get { return _isProduct; } set { _isProduct = value; } }

		public global::A.JF LicenseType { get { return _licenseType; } set { _licenseType = value; NotifyOfPropertyChange(() => LicenseType); } }

		public string ActivationCode { get { return _activationCode; } set { _activationCode = value; NotifyOfPropertyChange(() => ActivationCode); } }

		/// <summary>
		/// This can only be set from inside this class, after a follow-up dialog leads to a
		/// successful close; the caller reads it after the window closes.
		/// </summary>
		public bool StartqTraceFirstTime { get { return _startqTraceFirstTime; } private set { _startqTraceFirstTime = value; } }

		public string Email { get { return _email; } set { _email = value; NotifyOfPropertyChange(() => Email);} }

		public string Password { get { return _password; } set { _password = value; NotifyOfPropertyChange(() => Password); } }

		public bool InvalidEmail { get { return _invalidEmail; } set { _invalidEmail = value; NotifyOfPropertyChange(() => InvalidEmail); } }

		public bool InvalidPassword { get { return _invalidPassword; } set { _invalidPassword = value; NotifyOfPropertyChange(() => InvalidPassword); } }

	   	public bool CanActivateProduct
		{
			get 
			{ 
				// For example, an Email of "  " trims to empty and disables the action. The
				// activation code is required only when IsProActivation is true, and it is checked
				// untrimmed.
				return !string.IsNullOrEmpty(Email.Trim ()) 
					&& !string.IsNullOrEmpty(Password.Trim ()) 
					&& (IsProActivation ? !string.IsNullOrEmpty(ActivationCode) : true);
			}
		}

		/// <summary>
		/// Caliburn's filter ties the availability of this action to CanActivateProduct and
		/// re-checks it when bound properties change.
		/// </summary>
		[AutoCheckAvailability]
		public void ActivateProduct()
		{
			// Clearing both flags first means a retry shows only the errors from the new result.
			InvalidEmail = InvalidPassword = false;

			var activationCode = ActivationCode != null ? ActivationCode.Trim() : string.Empty;

			// An all-whitespace code such as "   " trims to empty and takes the free path, even on
			// the pro screen.
			Executor.Execute(string.IsNullOrEmpty(activationCode) ? ActivateFreeLicenseCoroutine() : ActivateProLicenseCoroutine());
		}

		public IEnumerable<IResult> ActivateFreeLicenseCoroutine()
		{
			// The wait cursor is reset by ResetMouseCursorToDefault in every result branch.
			yield return WindowUtils.WaitCursorResult(View as Window, solreVan.Core.Localization.Language.WaitForActivate);

			yield return new ActionResult(ctx =>
			{
				// The service call runs inside the ActionResult, and its result is captured for
				// the UI-thread handler below.
				var activationResult = _licensingService.ActivateFreeLicense(Email, Password);

				// All dialog work and bound-property changes happen inside this UI-thread
				// callback.
				Executor.OnUIThread(() =>
				{
					#region ==Handle Login Result

					WindowUtils.ResetMouseCursorToDefault(View);

					switch (activationResult.Code)
					{
						case ResultCode.Success:
							var activationSuccessVm = _viewModelFactory.Resolve<ProductActivationSuccessViewModel>();

							activationSuccessVm.ShowTutorialLink = ShowTutorialLink;
							activationSuccessVm.IsFirstTimeUse = IsFirstTimeUse;
							activationSuccessVm.IsProEdition = false;

							// The success dialog is modal, so the view model is released and this
							// window closed only after the user dismisses it.
							WindowUtils.ShowDialog(activationSuccessVm);

							_viewModelFactory.Release(activationSuccessVm);

							TryClose(true);

							break;
						case ResultCode.PasswordNotMatched:
							var restorePasswordVm = _viewModelFactory.Resolve<ForgotPasswordViewModel>();
							restorePasswordVm.ShowTutorialLink = ShowTutorialLink;
							restorePasswordVm.IsFreeActivation = true;
							restorePasswordVm.Email = Email;

							// Here the window closes only when the dialog returns true and reports
							// StartqTraceFirstTime; this window's own flag is left unchanged.
							if (WindowUtils.ShowDialog(restorePasswordVm) == true)
							{
								if (restorePasswordVm.StartqTraceFirstTime)
									TryClose(true);
							}

							_viewModelFactory.Release(restorePasswordVm);

							break;
						case ResultCode.Registration_ErrorInvalidEmail:
							InvalidEmail = true;
							break;
						case ResultCode.Registration_ErrorInvalidPassword:
							InvalidPassword = true;
							break;
						case ResultCode.Registration_SucceededRegisteringNewAccount:

							var successResgisterVm = _viewModelFactory.Resolve<RegisterSuccessViewModel>();

							successResgisterVm.IsFreeActivation = true;
							successResgisterVm.Email = Email;

							// Registering a new account counts as ready to start, so a true dialog
							// result sets the flag and closes.
							if (WindowUtils.ShowDialog(successResgisterVm) == true)
							{
								StartqTraceFirstTime = true;
								TryClose(true);
							}

							_viewModelFactory.Release(successResgisterVm);

							break;
						case ResultCode.Registration_ErrorRegisteredButNotActivated:
						case ResultCode.AccountNotFound:

							// The first-time check is read live from the service, not from the
							// IsFirstTimeUse value captured at construction.
							if (_licensingService.IsFirstTimeUse)
							{
								var notActivatedVm = _viewModelFactory.Resolve<AccountNotActivatedAtFirstTimeUseViewModel>();

								notActivatedVm.Email = Email;
								notActivatedVm.IsFreeActivation = true;

								if (WindowUtils.ShowDialog(notActivatedVm) == true
									&& notActivatedVm.StartqTraceFirstTime)
								{
									StartqTraceFirstTime = true;
									TryClose(true);
								}

								_viewModelFactory.Release(notActivatedVm);
							}
							else
							{
								var accIssueVm = _viewModelFactory.Resolve<AccountIssueViewModel>();

								accIssueVm.ShowTutorialLink = ShowTutorialLink;
								accIssueVm.Email = Email;
								accIssueVm.IsFreeActivation = true;
								// Both merged cases share the dialog, and this flag tells them
								// apart: true for registered-but-not-activated, false for
								// account-not-found.
								accIssueVm.AccountNotActivated = activationResult.Code == ResultCode.Registration_ErrorRegisteredButNotActivated;

								if (WindowUtils.ShowDialog(accIssueVm) == true
									&& accIssueVm.StartqTraceFirstTime)
								{
									StartqTraceFirstTime = true;
									TryClose(true);
								}

								_viewModelFactory.Release(accIssueVm);
							}

							break;
						case ResultCode.CannotConnectToLicensingServer:
							var connectionFailVm = _viewModelFactory.Resolve<GoLiteFailViewModel>();
							var tryAgain = WindowUtils.ShowDialog(connectionFailVm);

							// The dialog is released before any retry, and a retry starts a fresh
							// coroutine instance through the Executor.
							_viewModelFactory.Release(connectionFailVm);

							if (tryAgain == true)
							{
								Executor.Execute(ActivateFreeLicenseCoroutine());
							}

							break;
						// An existing user is deliberately ignored, so the window stays open with
						// no feedback.
						case ResultCode.Registration_ErrorUserExists:
							break;
						case ResultCode.ServerError:
							var errDesc = activationResult.Message;

							// The server's message is inserted into the localized error template.
							WindowUtils.ShowMessage(string.Format(solreVan.Core.Localization.Language.ErrorWasOccurred, errDesc));
							break;
					}

					#endregion
				});

				return null;
			}, true);
		}

		public IEnumerable<IResult> ActivateProLicenseCoroutine()
		{
			yield return WindowUtils.WaitCursorResult(View as Window, solreVan.Core.Localization.Language.WaitForActivate);

			yield return new ActionResult(ctx =>
			{
				var activationResult = _licensingService.ActivateProLicense(ActivationCode, Email, Password, false);

				// Dispatcher.Invoke blocks the coroutine's action until the handling below
				// finishes on the UI thread.
				App.Global.Dispatcher.Invoke(new Action(() =>
				{
					#region ==Handle Activation Result

					WindowUtils.ResetMouseCursorToDefault(View);

					switch (activationResult.Code)
					{
						case ResultCode.Success:

							// The current PC is activated before the success dialog, but its
							// status is only examined after the dialog closes.
							var result = _licensingService.ActivateCurrentPCWithProLicense(ActivationCode, false);

							var successActivation = _viewModelFactory.Resolve<ProductActivationSuccessViewModel>();

							successActivation.ShowTutorialLink = ShowTutorialLink;
							successActivation.IsFirstTimeUse = IsFirstTimeUse;
							successActivation.IsProEdition = true;
							// This reads the license again after activation, so it reflects the
							// newly applied expiration date.
							successActivation.ExpirationDate = _licensingService.GetCurrentLicense().ExpirationDate;

							WindowUtils.ShowDialog(successActivation);

							_viewModelFactory.Release(successActivation);

							// Only statuses D and F lead to the expiration reminder; any other
							// status goes straight to closing.
							if (result.Status == global::A.SF.D
								|| result.Status == global::A.SF.F)
							{
								// The reminder setting is switched on and saved before the dialog,
								// then switched off and saved again if the user opts out.
								App.Global.AppSettings.DisplayLicenseExpirationReminder = true;
								App.Global.SettingService.Save();

								var expirationReminderVm = _viewModelFactory.Resolve<ExpirationReminderViewModel>();

								expirationReminderVm.DaysToBeExpired = result.LicenseInfo.DaysToExpiration;

								WindowUtils.ShowDialog(expirationReminderVm);

								if (expirationReminderVm.DoNotDisplayAgain)
								{
									App.Global.AppSettings.DisplayLicenseExpirationReminder = false;
									App.Global.SettingService.Save();
								}

								_viewModelFactory.Release(expirationReminderVm);
							}

							// Success always closes with true, whether or not the reminder was
							// shown.
							TryClose(true);

							break;
						case ResultCode.Registration_ErrorInvalidEmail:
							InvalidEmail = true;
							break;
						case ResultCode.Registration_ErrorInvalidPassword:
							InvalidPassword = true;
							break;
						case ResultCode.PasswordNotMatched:
							var restorePasswordVm = _viewModelFactory.Resolve<ForgotPasswordViewModel>();

							restorePasswordVm.ShowTutorialLink = ShowTutorialLink;
							restorePasswordVm.IsFreeActivation = false;
							restorePasswordVm.Email = Email;

							// Unlike the free flow, this also sets this window's
							// StartqTraceFirstTime before closing.
							if (WindowUtils.ShowDialog(restorePasswordVm) == true
								&& restorePasswordVm.StartqTraceFirstTime)
							{
								StartqTraceFirstTime = true;
								TryClose(true);
							}

							_viewModelFactory.Release(restorePasswordVm);

							break;
						case ResultCode.Registration_SucceededRegisteringNewAccount:

							var successRegisterVm = _viewModelFactory.Resolve<RegisterSuccessViewModel>();

							successRegisterVm.IsFreeActivation = true;
							successRegisterVm.Email = Email;

							if (WindowUtils.ShowDialog(successRegisterVm) == true)
							{
								StartqTraceFirstTime = true;
								TryClose(true);
							}

							_viewModelFactory.Release(successRegisterVm);

							break;
						case ResultCode.Registration_ErrorRegisteredButNotActivated:
						case ResultCode.AccountNotFound:
							if (_licensingService.IsFirstTimeUse)
							{
								var notActivatedVm = _viewModelFactory.Resolve<AccountNotActivatedAtFirstTimeUseViewModel>();
								notActivatedVm.Email = Email;
								notActivatedVm.IsFreeActivation = true;

								if (WindowUtils.ShowDialog(notActivatedVm) == true
									&& notActivatedVm.StartqTraceFirstTime)
								{
									StartqTraceFirstTime = true;
									TryClose(true);
								}
								_viewModelFactory.Release(notActivatedVm);
							}
							else
							{
								var accIssueVm = _viewModelFactory.Resolve<AccountIssueViewModel>();

								accIssueVm.ShowTutorialLink = ShowTutorialLink;
								accIssueVm.Email = Email;
								accIssueVm.IsFreeActivation = false;
								accIssueVm.AccountNotActivated = activationResult.Code == ResultCode.Registration_ErrorRegisteredButNotActivated;

								// In the non-first-time pro case, the dialog's result is not used
								// and the window stays open.
								WindowUtils.ShowDialog(accIssueVm);

								_viewModelFactory.Release(accIssueVm);
							}

							break;
						case ResultCode.ActivationCodeNotFound:
							// The next four codes end in a message box, and the window stays open
							// for correction.
							WindowUtils.ShowMessage(solreVan.Core.Localization.Language.ActivationSerialNotFound);
							break;
						case ResultCode.LicenseExpired:
							var msgBoxResult = WindowUtils.ShowMessage(solreVan.Core.Localization.Language.LicenseExpired);    
							break;
						case ResultCode.ExceedsInstallationLimit:
							var r = WindowUtils.ShowMessage(solreVan.Core.Localization.Language.ExceedActivationLimit);
							break;
						case ResultCode.ActivationCodeHasBeenAssociatedWithAnotherAccount:
							var msgResult = WindowUtils.ShowMessage(activationResult.Message);
							break;
						case ResultCode.NeedAccountRegistrationToInstallAnotherCopy:
							var msgboxResult = WindowUtils.ShowMessage(solreVan.Core.Localization.Language.NeedAccountRegistrationToInstallAnotherCopy);
							break;
						// A connection failure offers a retry dialog that carries the entered
						// email and code; accepting it re-runs this coroutine from the wait cursor
						// onward.
						case ResultCode.CannotConnectToLicensingServer:
							var connectionFailVm = _viewModelFactory.Resolve<ProductActivationFailViewModel>();

							connectionFailVm.Email = Email;
							connectionFailVm.ActivationCode = ActivationCode;

							var tryAgain = WindowUtils.ShowDialog(connectionFailVm);

							_viewModelFactory.Release(connectionFailVm);

							if (tryAgain == true)
							{
								Executor.Execute(ActivateProLicenseCoroutine());
							}

							break;
						// These result codes are accepted without any feedback; the cursor has
						// already been reset, and the window stays open.
						case ResultCode.TrialLicenseExpired:
							break;
						case ResultCode.MissingComputerID:
							break;
						case ResultCode.MissingActivationCode:
							break;
						case ResultCode.ProductNotFound:
							break;
						case ResultCode.AccountExists:
							break;
						case ResultCode.ProductActivationNotFound:
							break;
						case ResultCode.MissingAccountInformationWhenActivatingOnAnotherMachine:
							break;
						case ResultCode.Deactivated:
							break;
						case ResultCode.LicenseValid:
							break;
						case ResultCode.Registration_ErrorUserExists:
							break;
						case ResultCode.ServerError:
							WindowUtils.ShowMessage(activationResult.Message);
							break;
					}

					#endregion
				}));

				return null;
			}, true);
		}

		/// <summary>
		/// The view passes its PasswordBox because WPF does not allow binding to
		/// PasswordBox.Password.
		/// </summary>
		public void PasswordChanged(PasswordBox pb)
		{
			Password = pb.Password;
		}

		/// <summary>
		/// Going back is treated as cancelling, so the caller receives a false result.
		/// </summary>
		public void Back()
		{
			Cancel();
		}

		public void Cancel()
		{
			TryClose(false);
		}

		protected override void OnClosing(object sender, CancelEventArgs e)
		{
			// Closing is refused while the view is disabled, so the window cannot be closed while
			// it is disabled.
			e.Cancel = !View.IsEnabled;
		}

		protected override void OnClosed(object sender, EventArgs e)
		{
            // This restores the minimize button hidden in OnViewLoaded before the base close
            // handling runs.
            WindowUtils.SetMinimizeButtonVisibility(View as Window, true);
			base.OnClosed(sender, e);
		}
	}
}
