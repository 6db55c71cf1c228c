/*
 * Two window view models for an account that still needs activation. Both pick their title from
 * IsFreeActivation when initialized, open web pages, close the window, and resend the activation
 * email through a coroutine. The coroutine shows a wait cursor, calls the licensing service with
 * Email, then returns to the UI thread to restore the cursor and show a message chosen by the
 * result code. The second model adds Start, which closes with true, and Back, whose flag makes
 * closing revert the licence to the free tier. IsFreeActivation and Email must be set before
 * initialization and before sending.
 */
using System.ComponentModel;
using System.Windows;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Licensing;
using Brarozo.Shell.Views;
using solreVan.Core.Coroutine;

namespace Brarozo.Shell.ViewModels
{
  internal class AccountIssueViewModel : BaseWindowViewModel<AccountIssueView>
  {
    private readonly IViewModelFactory viewModelFactory;
    private bool showTutorialLink;
    private string email;
    private ILicensingService _licensingService;
    private bool _startqTraceFirstTime;
    private bool _accountNotActivated;
    private bool _isFreeActivation;

    public AccountIssueViewModel(
       IViewModelFactory viewModelFactory, ILicensingService licensingService)
    {
      this._licensingService = licensingService;
      this.viewModelFactory = viewModelFactory;
    }

    protected override void OnInitialize()
    {
      base.OnInitialize();

      // The title is chosen once here, so changing IsFreeActivation after initialization does not
      // update it.
      DisplayName = IsFreeActivation == true ? solrevan.Get("2285185AF49F484492C5C788ABBFE99A") : solrevan.Get("bvs936u7kf4541ck09374");
    }

    /// <summary>
    /// The value always comes from the licensing service; the setter ignores its argument and only
    /// raises change notification so bindings re-read the service.
    /// </summary>
    public bool IsFirstTimeUse
    {
      get { return _licensingService.IsFirstTimeUse; }
      set
      {
        NotifyOfPropertyChange(() => IsFirstTimeUse);
      }
    }


    public bool ShowTutorialLink
    {
      get { return showTutorialLink; }
      set { showTutorialLink = value; }
    }

    public string Email
    {
      get { return email; }
      set { email = value; }
    }

    public bool AccountNotActivated
    {
      get { return this._accountNotActivated; }
      set { this._accountNotActivated = value; }
    }

    public bool IsFreeActivation
    {
      get { return this._isFreeActivation; }
      set { this._isFreeActivation = value; }
    }

    public void NavigateToHome()
    {
      WindowUtils.ShowOnBrowser(OnlineUrl.WebsiteHomePage);
    }

    /// <summary>
    /// Closing with false lets the caller tell this apart from a positive outcome.
    /// </summary>
    public void Back()
    {
      TryClose(false);
    }

    public bool StartqTraceFirstTime
    {
      get { return _startqTraceFirstTime; }
      private set { _startqTraceFirstTime = value; }
    }

    public void SendActivationEmail()
    {
      // Executor runs the coroutine's results one after another, so the wait cursor is shown
      // before the service call starts.
      Executor.Execute(SendActivationEmailCoroutine());
    }

    public System.Collections.Generic.IEnumerable<IResult> SendActivationEmailCoroutine()
    {
      // The cursor set here is reset only inside the UI-thread callback below, after the service
      // has answered.
      yield return WindowUtils.WaitCursorResult((Window)this.View, solrevan.Get("1ef4873ab3c84f0e9f64f0f1af5b190d"));

      yield return new ActionResult(context => {
        // Uses whatever Email holds when this step runs, not when the command was invoked.
        var result = _licensingService.SendActivationEmailAsync(Email);

        // The cursor and message boxes belong to the window, so this work is marshalled to the UI
        // thread.
        Executor.OnUIThread(() => {
          WindowUtils.ResetMouseCursorToDefault((Window)View);

          // Success and AccountNotFound get their own messages; a sending failure and any other
          // code share the last one. Each message places Email between two localized fragments.
          switch (result)
          {
            case ResultCode.Success:
              MessageBoxResult msgResult = WindowUtils.ShowMessage(solrevan.Get("9052d415b0ab480e80b25ebb507eedc5") + Email + solrevan.Get("3c14bc42c9f841d18216f7effc74ac7e"));
              break;
            case ResultCode.AccountNotFound:
              WindowUtils.ShowMessage(solrevan.Get("8081673e3ce84189948980a1f81b86f2") + Email + solrevan.Get("cdf2fa20ea0c45b0b25a1919dce962b0"));
              break;

            case ResultCode.ResendingEmail_ErrorSendingFailed:
            default:
              MessageBoxResult _result = WindowUtils.ShowMessage(solrevan.Get("7464754bec4f485a87017e81843b593f") + Email + solrevan.Get("6517a6bb29c44667b812ad447289597e"));
              break;
          }
        });
        return null;
      }, true);
    }

    public void ViewTutorial()
    {
      WindowUtils.ShowOnBrowser(OnlineUrl.ActivationRequiredLearnMorePage);
    }
  }

  internal class AccountNotActivatedAtFirstTimeUseViewModel : BaseWindowViewModel<AccountNotActivatedAtFirstTimeUseView>
  {
    private ILicensingService licensingService;
    /// <summary>
    /// Set only by Back and read when the view closes, so closing the window any other way leaves
    /// it false.
    /// </summary>
    private bool backButtonClicked;
    private string email;
    private bool _startqTraceFirstTime;
    private bool _isFreeActivation;

    public AccountNotActivatedAtFirstTimeUseViewModel(ILicensingService licensingService)
    {
      this.licensingService = licensingService;
    }

    protected override void OnInitialize()
    {
      base.OnInitialize();

      DisplayName = IsFreeActivation == true ? solrevan.Get("2285185AF49F484492C5C788ABBFE99A") : solrevan.Get("bvs936u7kf4541ck09374");
    }

    protected override void OnViewClosing(object sender, CancelEventArgs e)
    {
      base.OnViewClosing(sender, e);

      // Only a close started by Back reverts to the free tier; Start, or closing the window
      // directly, keeps the current licence state.
      if (backButtonClicked)
        licensingService.RevertToTheFree();
    }

    public string Email
    {
      get { return email; }
      set { email = value; }
    }

    public bool IsFreeActivation
    {
      get { return this._isFreeActivation; }
      set { this._isFreeActivation = value; }
    }

    public void NavigateToHome()
    {
      WindowUtils.ShowOnBrowser(OnlineUrl.WebsiteHomePage);
    }

    public void Back()
    {
      // The flag is set before TryClose because closing runs OnViewClosing, which reads it.
      backButtonClicked = true;
      TryClose(false);
    }

    public void Start()
    {
      // Set before closing so a caller reading it after the dialog returns true sees it; within
      // this class only Start sets it.
      StartqTraceFirstTime = true;

      TryClose(true);
    }

    public bool StartqTraceFirstTime
    {
      get { return _startqTraceFirstTime; }
      private set { _startqTraceFirstTime = value; }
    }

    public void SendActivationEmail()
    {
      Executor.Execute(SendActivationEmailCoroutine());
    }

    public System.Collections.Generic.IEnumerable<IResult> SendActivationEmailCoroutine()
    {
      // Same flow as the first class: wait cursor, service call, then a UI-thread message chosen
      // by the result code.
      yield return WindowUtils.WaitCursorResult((Window)this.View, solrevan.Get("1ef4873ab3c84f0e9f64f0f1af5b190d"));

      yield return new ActionResult(context => {
        var result = licensingService.SendActivationEmailAsync(Email);

        Executor.OnUIThread(() => {
          WindowUtils.ResetMouseCursorToDefault((Window)View);

          switch (result)
          {
            case ResultCode.Success:
              WindowUtils.ShowMessage(solrevan.Get("9052d415b0ab480e80b25ebb507eedc5") + Email + solrevan.Get("3c14bc42c9f841d18216f7effc74ac7e"));
              break;
            case ResultCode.AccountNotFound:
              WindowUtils.ShowMessage(solrevan.Get("8081673e3ce84189948980a1f81b86f2") + Email + solrevan.Get("cdf2fa20ea0c45b0b25a1919dce962b0"));
              break;

            // The sending-failure case falls into default, so any unrecognized code shows the
            // failure message.
            case ResultCode.ResendingEmail_ErrorSendingFailed:
            default:
              MessageBoxResult _result = WindowUtils.ShowMessage(solrevan.Get("7464754bec4f485a87017e81843b593f") + Email + solrevan.Get("6517a6bb29c44667b812ad447289597e"));
              break;
          }
        });
        return null;
      }, true);
    }

    public void ViewTutorial()
    {
      WindowUtils.ShowOnBrowser(OnlineUrl.ActivationRequiredLearnMorePage);
    }
  }
}
