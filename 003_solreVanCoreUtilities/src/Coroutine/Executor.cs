using System;
using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// Runs coroutines: each result starts when the one before it completed, so a later step can
  /// read an earlier step's Output. The callbacks run on the thread the last step finished on.
  /// </summary>
  public static class Executor
  {
    public static void Execute(IEnumerable<IResult> results, Action<Exception> onError = null, System.Action onComplete = null, System.Action onCancelled = null)
    {
      var sequence = new SequentialResult(results);
      sequence.Completed += (sender, e) =>
      {
        if (e.Error != null)
        {
          if (onError != null) onError(e.Error);
        }
        else if (e.WasCancelled)
        {
          if (onCancelled != null) onCancelled();
        }
        else if (onComplete != null)
        {
          onComplete();
        }
      };
      sequence.Execute(new ResultExecutionContext(null, null, null));
    }

    /// <summary>
    /// Returns only after the action has run on the UI thread.
    /// </summary>
    public static void OnUIThread(System.Action action)
    {
      Caliburn.PresentationFramework.Invocation.Execute.OnUIThread(action);
    }

    public static void OnBackgroundThread(System.Action action)
    {
      Caliburn.PresentationFramework.Invocation.Execute.OnBackgroundThread(action);
    }

    /// <summary>
    /// The callbacks are raised on the thread that called this, as BackgroundWorker does.
    /// </summary>
    public static void OnBackgroundThread(System.Action action, RunWorkerCompletedEventHandler uiCallback, ProgressChangedEventHandler progressChanged)
    {
      var worker = new BackgroundWorker { WorkerReportsProgress = progressChanged != null };
      worker.DoWork += (sender, e) => action();
      if (uiCallback != null) worker.RunWorkerCompleted += uiCallback;
      if (progressChanged != null) worker.ProgressChanged += progressChanged;
      worker.RunWorkerAsync();
    }
  }
}
