using System;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// Runs another result off the UI thread and completes when it does.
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
      _inner.Completed += (sender, e) => Completed(this, e);
      Executor.OnBackgroundThread(() =>
      {
        try
        {
          _inner.Execute(context);
        }
        catch (Exception ex)
        {
          Completed(this, new ResultCompletionEventArgs { Error = ex });
        }
      });
    }
  }
}
