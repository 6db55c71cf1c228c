using System;
using System.Threading;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// Runs another result off the UI thread and completes, on the UI thread, when it does.
  /// </summary>
  public class AsyncResult : IResult
  {
    private readonly IResult _inner;

    public AsyncResult(IResult inner)
    {
      _inner = inner;
    }

    public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

    public void Execute(ResultExecutionContext context)
    {
      // Completes once, on the UI thread: a handler's exception that comes back through the inner
      // result as its error doesn't complete it again.
      var completed = 0;
      EventHandler<ResultCompletionEventArgs> complete = (sender, e) =>
      {
        if (Interlocked.Exchange(ref completed, 1) == 0) Executor.OnUIThread(() => Completed(this, e));
      };
      _inner.Completed += complete;
      Executor.OnBackgroundThread(() =>
      {
        try
        {
          _inner.Execute(context);
        }
        catch (Exception ex)
        {
          complete(_inner, new ResultCompletionEventArgs { Error = ex });
        }
      });
    }
  }
}
