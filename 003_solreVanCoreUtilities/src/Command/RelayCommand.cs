using System;
using System.Windows.Input;

namespace solreVan.Core.Command
{
  /// <summary>
  /// A command made of delegates. With an error handler, an exception from the action goes to the
  /// handler instead of the caller.
  /// </summary>
  public class RelayCommand : ICommand
  {
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;
    private readonly Action<Exception> _onError;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute = null, Action<Exception> onError = null)
    {
      _execute = execute;
      _canExecute = canExecute;
      _onError = onError;
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter)
    {
      return _canExecute == null || _canExecute(parameter);
    }

    public void Execute(object parameter)
    {
      try
      {
        _execute(parameter);
      }
      catch (Exception ex)
      {
        if (_onError == null) throw;
        _onError(ex);
      }
    }
  }
}
