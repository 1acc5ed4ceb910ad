/*
 * Holds the application's commands as static instances created in the static constructor. Every
 * command's availability goes through CanExecute, which returns false whenever BlockAllCommand is
 * set, as it is during a calculation. The constructor also binds F9 to ExecuteCalc on the main
 * window, so that window must exist when this class is first touched.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommonEngineEx.Properties;

namespace CommonEngineEx.Classes
{
  public static class Commands
  {
    public static bool BlockAllCommand { get; private set; }

    public static CommandEx ExecuteCalc { get; private set; }

    /// <summary>
    /// Requerying right after the flag changes makes buttons and key bindings disable or re-enable
    /// at once instead of waiting for the next input event.
    /// </summary>
    public static void BlockAllCommands(bool flg)
    {
      BlockAllCommand = flg;
      CommandManager.InvalidateRequerySuggested();
    }

    public static CommandEx About { get; private set; }
    public static CommandEx Help { get; private set; }
    static Commands()
    {
      ExecuteCalc = new CommandEx(Resources.Commands_Commands_Выполнить_расчёт, Calc.Execute, a => CanExecute(a, Calc.CanExecute));

      About = new CommandEx(Resources.Commands_Commands_О_программе___, a => Common.ShowAboutDialogEx(), CanExecute);
      Help = new CommandEx(Resources.Commands_Commands_Справка, a => Common.ShowHelp(), a => CanExecute(a, Common.ShowHelpCanExecute));

      //Key
      Application.Current.MainWindow.InputBindings.Add(new InputBinding(ExecuteCalc, new KeyGesture(Key.F9)));
    }
 
    private static bool CanExecute(object param)
    {
      return CanExecute(param, null);
    }
    /// <summary>
    /// The global block takes precedence over the per-command predicate; a null predicate means
    /// allowed when not blocked.
    /// </summary>
    private static bool CanExecute(object param, Predicate<object> canExecute)
    {
      if(BlockAllCommand)
      {
        return false;
      }
      if(canExecute == null)
      {
        return true;
      }
      return canExecute(param);
    }
  }
}
