using System;
using System.Diagnostics;
using Caliburn.PresentationFramework.RoutedMessaging;

namespace solreVan.Core.Coroutine
{
  /// <summary>
  /// A coroutine step that opens a file in the program registered for it, or a folder in the file
  /// browser, in the background.
  /// </summary>
  public class FileOpenerResult : IResult
  {
    private readonly string _path;

    public FileOpenerResult(string path)
    {
      _path = path;
    }

    public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

    public void Execute(ResultExecutionContext context)
    {
      Executor.OnBackgroundThread(() =>
      {
        Exception error = null;
        try
        {
          Process.Start(_path);
        }
        catch (Exception ex)
        {
          error = ex;
        }
        Completed(this, new ResultCompletionEventArgs { Error = error });
      });
    }
  }
}
