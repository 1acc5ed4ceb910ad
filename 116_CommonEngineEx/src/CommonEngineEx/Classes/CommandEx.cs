/*
 * Adapts a pair of delegates into a WPF ICommand with display text, hint and icons. A missing hint
 * falls back to the text, and a missing predicate becomes one that always allows execution.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so a call to
 * CommandManager.InvalidateRequerySuggested makes bound controls query CanExecute again.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace CommonEngineEx.Classes
{
  public class CommandEx : ICommandEx, ICommand
  {
    public CommandEx(string text, Action<object> executed, Predicate<object> canExecute = null, string hint = null)
    {
      Text = text;
      Hint = string.IsNullOrEmpty(hint) ? text : hint;
      ExecuteHandler = executed;
      CanExecuteHandler = canExecute == null ? a => true : canExecute;
    }
    public void Execute(object parameter)
    {
      if (ExecuteHandler != null)
      {
        ExecuteHandler(parameter);
      }
    }

    public bool CanExecute(object parameter)
    {
      return CanExecuteHandler != null && CanExecuteHandler(parameter);
    }

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    public string Text { get; private set; }
    public string Hint { get; set; }
    public Brush Icon { get; set; }
    public Brush DisabledIcon { get; set; }
    /// <summary>
    /// Handlers are write-only from outside; setting ExecuteHandler to null turns Execute into a
    /// no-op, and setting CanExecuteHandler to null makes CanExecute return false.
    /// </summary>
    public Predicate<object> CanExecuteHandler { private get; set; }
    public Action<object> ExecuteHandler { private get; set; }
  }
}
