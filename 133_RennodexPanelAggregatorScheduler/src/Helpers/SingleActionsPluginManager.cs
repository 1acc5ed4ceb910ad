/*
 * Singleton plugin manager for scheduler single actions, created on first access to Instance.
 * Files qualify only if their name contains "Scheduler", ignoring case, and errors are logged with
 * the message the base manager supplies.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Plugin.Common;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public class SingleActionsPluginManager : PluginManager<SchedulerSingleAction>
  {
    protected override string SubFolder => string.Empty;

    private static SingleActionsPluginManager? _instance = null;

    public static SingleActionsPluginManager Instance => _instance ?? (_instance = new SingleActionsPluginManager());


    /// <summary>
    /// IndexOf returns -1 when absent, so names containing the text pass; null names are rejected.
    /// </summary>
    protected override bool FileFilter(string? fileName)
    {
      return fileName != null && !(fileName.IndexOf("Scheduler", StringComparison.InvariantCultureIgnoreCase) < 0);
    }

    protected override void OnError(Exception? e, string? message)
    {
      EventsLogger.Error(this, e, message);
    }

    protected override void OnDebug(string message)
    {
      EventsLogger.Debug(this, message);
    }
  }
}
