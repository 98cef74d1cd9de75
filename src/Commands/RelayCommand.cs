using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ObleVex.Commands
{
  /// <summary>
  /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. 
  /// The default return value for the CanExecute method is 'true'.
  /// http://msdn.microsoft.com/en-us/library/ms752308.aspx
  /// </summary>
  public sealed class RelayCommand : ICommand
  {
    readonly Action execute;
    readonly Func<bool> canExecute;

    public RelayCommand(Action execute)
      : this(execute, null)
    {}

    public RelayCommand(Action execute, Func<bool> canExecute)
    {
      // Execute is required; only canExecute may be null, and then the command can always run.
      if(execute == null)
        throw new ArgumentNullException("execute");

      this.execute = execute;
      this.canExecute = canExecute;
    }

    [DebuggerStepThrough]
    public bool CanExecute(object parameter)
    {
      return canExecute == null ? true : canExecute();
    }

    public event EventHandler CanExecuteChanged
    {
      // Handlers are attached to CommandManager.RequerySuggested, so WPF decides when CanExecute
      // gets re-queried.
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter)
    {
      execute();
    }
  }

  /// <summary>
  /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. 
  /// The default return value for the CanExecute method is 'true'. 
  /// This class allows you to accept command parameters in the Execute and CanExecute callback methods.
  /// http://msdn.microsoft.com/en-us/library/ms752308.aspx
  /// </summary>
  public sealed class RelayCommand<T> : ICommand
  {
    readonly Action<T> execute;
    readonly Func<T, bool> canExecute;

    public RelayCommand(Action<T> execute)
      :this(execute, null)
    {}

    public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
    {
      if(execute == null)
        throw new ArgumentNullException("execute");
      
      this.execute = execute;
      this.canExecute = canExecute;
    }

    [DebuggerStepThrough]
    public bool CanExecute(object parameter)
    {
      // The parameter is cast to T directly, so a parameter of the wrong type throws
      // InvalidCastException.
      return canExecute == null ? true : canExecute((T)parameter);
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public void Execute(object parameter)
    {
      execute((T)parameter);
    }
  }
}
