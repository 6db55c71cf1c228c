using System;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// A coroutine step that stops the coroutine: the steps after it do not run.
  /// </summary>
  public class CancelResult : IResult
  {
    public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

    public void Execute(ResultExecutionContext context)
    {
      Completed(this, new ResultCompletionEventArgs { WasCancelled = true });
    }
  }
}
