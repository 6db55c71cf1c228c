using System;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// A coroutine step that runs a function, in the background or on the UI thread, and keeps
  /// what it returned in Output. A thrown exception completes the step with that error. It
  /// completes on the UI thread.
  /// </summary>
  public class ActionResult : IResult
  {
    private readonly Func<ResultExecutionContext, object> _action;
    private readonly bool _background;

    public ActionResult(Func<ResultExecutionContext, object> action, bool background)
    {
      _action = action;
      _background = background;
    }

    public object Output { get; private set; }

    public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

    public void Execute(ResultExecutionContext context)
    {
      System.Action run = () =>
      {
        Exception error = null;
        try
        {
          Output = _action(context);
        }
        catch (Exception ex)
        {
          error = ex;
        }
        Executor.OnUIThread(() => Completed(this, new ResultCompletionEventArgs { Error = error }));
      };
      if (_background)
        Executor.OnBackgroundThread(run);
      else
        Executor.OnUIThread(run);
    }
  }
}
